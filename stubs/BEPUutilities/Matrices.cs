// Stand-in for the BEPUutilities maths library: matrices (row-vector layout, v' = v * M),
// affine and rigid transforms, and MathHelper; the members the project calls.
using System;

namespace BEPUutilities
{
    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
                      float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14; M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34; M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        /// <summary>-(M31,M32,M33): the image of (0,0,-1).</summary>
        public Vector3 Forward => new Vector3(-M31, -M32, -M33);

        public static Matrix CreateFromQuaternion(Quaternion q)
        {
            var m3 = Matrix3x3.CreateFromQuaternion(q);
            Matrix result;
            Matrix3x3.ToMatrix4X4(ref m3, out result);
            return result;
        }
    }

    public struct Matrix3x3
    {
        public float M11, M12, M13, M21, M22, M23, M31, M32, M33;

        // Row i is the rotated unit axis i.
        internal static Matrix3x3 CreateFromQuaternion(Quaternion q)
        {
            var x = Quaternion.Transform(new Vector3(1, 0, 0), q);
            var y = Quaternion.Transform(new Vector3(0, 1, 0), q);
            var z = Quaternion.Transform(new Vector3(0, 0, 1), q);
            return new Matrix3x3 { M11 = x.X, M12 = x.Y, M13 = x.Z, M21 = y.X, M22 = y.Y, M23 = y.Z, M31 = z.X, M32 = z.Y, M33 = z.Z };
        }

        internal Vector3 Row(int i) => i == 0 ? new Vector3(M11, M12, M13) : i == 1 ? new Vector3(M21, M22, M23) : new Vector3(M31, M32, M33);

        public static void ToMatrix4X4(ref Matrix3x3 m, out Matrix result)
        {
            result = new Matrix(m.M11, m.M12, m.M13, 0, m.M21, m.M22, m.M23, 0, m.M31, m.M32, m.M33, 0, 0, 0, 0, 1);
        }
    }

    public struct AffineTransform
    {
        public Matrix3x3 LinearTransform;
        public Vector3 Translation;

        /// <summary>Scales, then rotates, then translates.</summary>
        public AffineTransform(Vector3 scaling, Quaternion orientation, Vector3 translation)
        {
            var r = Matrix3x3.CreateFromQuaternion(orientation);
            LinearTransform = new Matrix3x3
            {
                M11 = r.M11 * scaling.X, M12 = r.M12 * scaling.X, M13 = r.M13 * scaling.X,
                M21 = r.M21 * scaling.Y, M22 = r.M22 * scaling.Y, M23 = r.M23 * scaling.Y,
                M31 = r.M31 * scaling.Z, M32 = r.M32 * scaling.Z, M33 = r.M33 * scaling.Z,
            };
            Translation = translation;
        }

        public static void Transform(ref Vector3 v, ref AffineTransform t, out Vector3 result)
        {
            var m = t.LinearTransform;
            result = new Vector3(
                v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + t.Translation.X,
                v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + t.Translation.Y,
                v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + t.Translation.Z);
        }

        public static void Invert(ref AffineTransform t, out AffineTransform result)
        {
            // Inverse of the row matrix: columns are the cross products of its rows over the determinant.
            Vector3 a = t.LinearTransform.Row(0), b = t.LinearTransform.Row(1), c = t.LinearTransform.Row(2);
            Vector3 bc = Vector3.Cross(b, c), ca = Vector3.Cross(c, a), ab = Vector3.Cross(a, b);
            var inv = 1f / Vector3.Dot(a, bc);
            result.LinearTransform = new Matrix3x3
            {
                M11 = bc.X * inv, M12 = ca.X * inv, M13 = ab.X * inv,
                M21 = bc.Y * inv, M22 = ca.Y * inv, M23 = ab.Y * inv,
                M31 = bc.Z * inv, M32 = ca.Z * inv, M33 = ab.Z * inv,
            };
            result.Translation = Vector3.Zero;
            var minus = -t.Translation;
            Transform(ref minus, ref result, out result.Translation);
        }
    }

    public struct RigidTransform
    {
        public Vector3 Position;
        public Quaternion Orientation;

        public RigidTransform(Vector3 position, Quaternion orientation) { Position = position; Orientation = orientation; }
    }

    public static class MathHelper
    {
        public static float ToRadians(float degrees) => degrees * (float)(Math.PI / 180.0);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    }
}
