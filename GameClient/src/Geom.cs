using BEPUutilities;


/// <summary>
/// Provides functions to convert custom vectors matrices and quaternions to their bepu versions and vice versa.
/// </summary>
namespace GameClient {
    /// <summary>
    /// Converts between Unity and BEPU math types by copying fields one by one.
    /// </summary>
    public static class Geom {
        
        /// <summary>
        /// Converts an Unity Vector2 to a Bepu Vector2.
        /// </summary>
        public static Vector2 ToBepu(UnityEngine.Vector2 v) {
            return new Vector2(v.x, v.y);
        }
        
        /// <summary>
        /// Converts an Unity Vector2 to a Bepu Vector2.
        /// </summary>
        public static void ToBepu(UnityEngine.Vector2 v, out Vector2 result) {
            result.X = v.x;
            result.Y = v.y;
        }
        
        /// <summary>
        /// Converts an Unity Vector3 to a Bepu Vector3.
        /// </summary>
        public static Vector3 ToBepu(this UnityEngine.Vector3 v) {
            return new Vector3(v.x, v.y, v.z);
        }
        
        /// <summary>
        /// Converts an Unity Vector3 to a Bepu Vector3.
        /// </summary>
        public static void ToBepu(UnityEngine.Vector3 v, out Vector3 result) {
            result.X = v.x;
            result.Y = v.y;
            result.Z = v.z;
        }
        
        /// <summary>
        /// Converts an Unity Vector4 to a Bepu Vector4.
        /// </summary>
        public static Vector4 ToBepu(UnityEngine.Vector4 v) {
            return new Vector4(v.x, v.y, v.z, v.w);
        }
        
        /// <summary>
        /// Converts an Unity Vector4 to a Bepu Vector4.
        /// </summary>
        public static void ToBepu(UnityEngine.Vector4 v, ref Vector4 result) {
            result.X = v.x;
            result.Y = v.y;
            result.Z = v.z;
            result.W = v.w;
        }
        
        /// <summary>
        /// Converts an Unity Quaternion to a Bepu Quaternion.
        /// </summary>
        public static Quaternion ToBepu(this UnityEngine.Quaternion q) {
            return new Quaternion(q.x, q.y, q.z, q.w);
        }
        
        /// <summary>
        /// Converts an Unity Quaternion to a Bepu Quaternion.
        /// </summary>
        public static void ToBepu(UnityEngine.Quaternion q, out Quaternion result) {
            result.X = q.x;
            result.Y = q.y;
            result.Z = q.z;
            result.W = q.w;
        }
        
        /// <summary>
        /// Converts an Unity Matrix4x4 to a Bepu Matrix.
        /// </summary>
        public static Matrix ToBepu(UnityEngine.Matrix4x4 m) {
            // Unity mRC maps to BEPU M(C+1)(R+1), so m00 goes to M11 and m33 to M44; the
            // matrix is transposed from column vectors to row vectors.
            return new Matrix(m.m00, m.m10, m.m20, m.m30,
                              m.m01, m.m11, m.m21, m.m31,
                              m.m02, m.m12, m.m22, m.m32,
                              m.m03, m.m13, m.m23, m.m33);
        }
        
        /// <summary>
        /// Converts an Unity Matrix4x4 to a Bepu Matrix.
        /// </summary>
        public static void ToBepu(UnityEngine.Matrix4x4 m, out Matrix result) {
            // Same element mapping as the returning overload.
            result.M11 = m.m00;
            result.M12 = m.m10;
            result.M13 = m.m20;
            result.M14 = m.m30;
            result.M21 = m.m01;
            result.M22 = m.m11;
            result.M23 = m.m21;
            result.M24 = m.m31;
            result.M31 = m.m02;
            result.M32 = m.m12;
            result.M33 = m.m22;
            result.M34 = m.m32;
            result.M41 = m.m03;
            result.M42 = m.m13;
            result.M43 = m.m23;
            result.M44 = m.m33;
        }

        /// <summary>
        /// Converts an Bepu Vector2 to a UnityEngine Vector2.
        /// </summary>
        public static UnityEngine.Vector2 ToUnity(Vector2 v) {
            return new UnityEngine.Vector2(v.X, v.Y);
        }

        /// <summary>
        /// Converts an Bepu Vector2 to a UnityEngine Vector2.
        /// </summary>
        public static void ToUnity(Vector2 v, out UnityEngine.Vector2 result) {
            result.x = v.X;
            result.y = v.Y;
        }

        /// <summary>
        /// Converts an Bepu Vector3 to a UnityEngine Vector3.
        /// </summary>
        public static UnityEngine.Vector3 ToUnity(this Vector3 v) {
            return new UnityEngine.Vector3(v.X, v.Y, v.Z);
        }

        /// <summary>
        /// Converts an Bepu Vector3 to a UnityEngine Vector3.
        /// </summary>
        public static void ToUnity(Vector3 v, ref UnityEngine.Vector3 result) {
            result.x = v.X;
            result.y = v.Y;
            result.z = v.Z;
        }

        /// <summary>
        /// Converts an Bepu Vector4 to a UnityEngine Vector4.
        /// </summary>
        public static UnityEngine.Vector4 ToUnity(Vector4 v) {
            return new UnityEngine.Vector4(v.X, v.Y, v.Z, v.W);
        }

        /// <summary>
        /// Converts an Bepu Vector4 to a UnityEngine Vector4.
        /// </summary>
        public static void ToUnity(Vector4 v, out UnityEngine.Vector4 result) {
            result.x = v.X;
            result.y = v.Y;
            result.z = v.Z;
            result.w = v.W;
        }

        /// <summary>
        /// Converts an Bepu Quaternion to a UnityEngine Quaternion.
        /// </summary>
        public static UnityEngine.Quaternion ToUnity(this Quaternion q) {
            return new UnityEngine.Quaternion(q.X, q.Y, q.Z, q.W);
        }

        /// <summary>
        /// Converts an Bepu Quaternion to a UnityEngine Quaternion.
        /// </summary>
        public static void ToUnity(Quaternion q, out UnityEngine.Quaternion result) {
            result.x = q.X;
            result.y = q.Y;
            result.z = q.Z;
            result.w = q.W;
        }

        /// <summary>
        /// Converts an Bepu Matrix to a UnityEngine Matrix4x4.
        /// </summary>
        public static UnityEngine.Matrix4x4 ToUnity(Matrix m) {
            UnityEngine.Matrix4x4 result = new UnityEngine.Matrix4x4();
            ToUnity(m, out result);
            return result;
        }

        /// <summary>
        /// Converts an Bepu Matrix to a UnityEngine Matrix4x4.
        /// </summary>
        public static void ToUnity(Matrix m, out UnityEngine.Matrix4x4 result) {
            // Inverse of the ToBepu mapping: M11 to m00 through M44 to m33.
            result.m00 = m.M11;
            result.m01 = m.M21;
            result.m02 = m.M31;
            result.m03 = m.M41;
            result.m10 = m.M12;
            result.m11 = m.M22;
            result.m12 = m.M32;
            result.m13 = m.M42;
            result.m20 = m.M13;
            result.m21 = m.M23;
            result.m22 = m.M33;
            result.m23 = m.M43;
            result.m30 = m.M14;
            result.m31 = m.M24;
            result.m32 = m.M34;
            result.m33 = m.M44;
        }

    }
}
