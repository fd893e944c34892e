// Stand-in for the BEPUutilities maths library: the quaternion (X,Y,Z,W), Hamilton product,
// plus the members the project adds (FromEuler, ToEuler, LookRotation, LookRotationZeroY,
// Forward, Right, Normalized). Conventions: forward is +Z, Euler angles are degrees with
// X = pitch, Y = yaw, Z = roll, applied roll, then pitch, then yaw.
using System;

namespace BEPUutilities
{
    public struct Quaternion
    {
        public float X, Y, Z, W;

        public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        public static Quaternion Identity => new Quaternion(0, 0, 0, 1);

        /// <summary>Hamilton product: rotating by a*b applies b first, then a.</summary>
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
            a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
            a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W,
            a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);

        public static void Multiply(ref Quaternion a, ref Quaternion b, out Quaternion result) { result = a * b; }

        /// <summary>Rotation by a followed by rotation by b.</summary>
        public static Quaternion Concatenate(Quaternion a, Quaternion b) => b * a;

        public static Quaternion Conjugate(Quaternion q) => new Quaternion(-q.X, -q.Y, -q.Z, q.W);

        public static Quaternion Inverse(Quaternion q)
        {
            var inv = 1f / (q.X * q.X + q.Y * q.Y + q.Z * q.Z + q.W * q.W);
            return new Quaternion(-q.X * inv, -q.Y * inv, -q.Z * inv, q.W * inv);
        }

        public Quaternion Normalized()
        {
            var inv = 1f / (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
            return new Quaternion(X * inv, Y * inv, Z * inv, W * inv);
        }

        public static Vector3 Transform(Vector3 v, Quaternion q)
        {
            // v + 2w(u x v) + 2u x (u x v), u = (X,Y,Z)
            var u = new Vector3(q.X, q.Y, q.Z);
            var t = Vector3.Cross(u, v) * 2f;
            return v + t * q.W + Vector3.Cross(u, t);
        }

        public static void Transform(ref Vector3 v, ref Quaternion q, out Vector3 result) { result = Transform(v, q); }

        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
        {
            var s = (float)Math.Sin(angle * 0.5);
            return new Quaternion(axis.X * s, axis.Y * s, axis.Z * s, (float)Math.Cos(angle * 0.5));
        }

        /// <summary>Radians; roll about Z, then pitch about X, then yaw about Y.</summary>
        public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll) =>
            CreateFromAxisAngle(new Vector3(0, 1, 0), yaw) * CreateFromAxisAngle(new Vector3(1, 0, 0), pitch) * CreateFromAxisAngle(new Vector3(0, 0, 1), roll);

        /// <summary>Degrees: X pitch, Y yaw, Z roll.</summary>
        public static Quaternion FromEuler(Vector3 degrees) =>
            CreateFromYawPitchRoll(MathHelper.ToRadians(degrees.Y), MathHelper.ToRadians(degrees.X), MathHelper.ToRadians(degrees.Z));

        /// <summary>Inverse of FromEuler, in degrees (pitch in [-90,90], yaw and roll in (-180,180]).</summary>
        public Vector3 ToEuler()
        {
            var f = Forward();
            var r = Right();
            var u = Transform(Vector3.Up, this);
            const double deg = 180.0 / Math.PI;
            var pitch = Math.Asin(Math.Max(-1f, Math.Min(1f, -f.Y)));
            double yaw, roll;
            if (Math.Abs(f.Y) > 0.9999f)
            {
                // Looking straight up or down: yaw and roll share an axis, so all of it goes to yaw.
                yaw = Math.Atan2(-r.Z, r.X);
                roll = 0;
            }
            else
            {
                yaw = Math.Atan2(f.X, f.Z);
                roll = Math.Atan2(r.Y, u.Y);
            }
            return new Vector3((float)(pitch * deg), (float)(yaw * deg), (float)(roll * deg));
        }

        /// <summary>The rotation whose Forward() is forward (normalized) and whose up leans to up.</summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 up)
        {
            var f = Vector3.Normalize(forward);
            var r = Vector3.Cross(up, f);
            if (r.LengthSquared() < 1e-12f)
                return FromEuler(new Vector3(f.Y > 0 ? -90 : 90, 0, 0));
            r.Normalize();
            var u = Vector3.Cross(f, r);
            // Rotation matrix with columns r, u, f.
            float m00 = r.X, m11 = u.Y, m22 = f.Z, trace = m00 + m11 + m22;
            if (trace > 0)
            {
                var s = (float)Math.Sqrt(trace + 1) * 2;
                return new Quaternion((u.Z - f.Y) / s, (f.X - r.Z) / s, (r.Y - u.X) / s, 0.25f * s);
            }
            if (m00 > m11 && m00 > m22)
            {
                var s = (float)Math.Sqrt(1 + m00 - m11 - m22) * 2;
                return new Quaternion(0.25f * s, (u.X + r.Y) / s, (f.X + r.Z) / s, (u.Z - f.Y) / s);
            }
            if (m11 > m22)
            {
                var s = (float)Math.Sqrt(1 + m11 - m00 - m22) * 2;
                return new Quaternion((u.X + r.Y) / s, 0.25f * s, (f.Y + u.Z) / s, (f.X - r.Z) / s);
            }
            var s2 = (float)Math.Sqrt(1 + m22 - m00 - m11) * 2;
            return new Quaternion((f.X + r.Z) / s2, (f.Y + u.Z) / s2, 0.25f * s2, (r.Y - u.X) / s2);
        }

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.Up);

        /// <summary>Yaw only: turns +Z toward direction, its Y ignored.</summary>
        public static Quaternion LookRotationZeroY(Vector3 direction) =>
            CreateFromAxisAngle(Vector3.Up, (float)Math.Atan2(direction.X, direction.Z));

        public Vector3 Forward() => Transform(Vector3.Backward, this);
        public Vector3 Right() => Transform(new Vector3(1, 0, 0), this);

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            var cos = a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;
            if (cos < 0) { cos = -cos; b = new Quaternion(-b.X, -b.Y, -b.Z, -b.W); }
            float wa, wb;
            if (cos > 0.9999f) { wa = 1 - t; wb = t; }
            else
            {
                var angle = Math.Acos(cos);
                var sin = Math.Sin(angle);
                wa = (float)(Math.Sin((1 - t) * angle) / sin);
                wb = (float)(Math.Sin(t * angle) / sin);
            }
            return new Quaternion(a.X * wa + b.X * wb, a.Y * wa + b.Y * wb, a.Z * wa + b.Z * wb, a.W * wa + b.W * wb);
        }

        public override string ToString() => "{X:" + X + " Y:" + Y + " Z:" + Z + " W:" + W + "}";
    }
}
