// Stand-in for the BEPUutilities maths library: 2, 3 and 4 component vectors (the members the
// project calls, plus Vector3.Clear which the project adds). Fields only, exactly X,Y(,Z(,W)).
using System;

namespace BEPUutilities
{
    public struct Vector2 : IEquatable<Vector2>
    {
        public float X, Y;

        public Vector2(float x, float y) { X = x; Y = y; }

        public static Vector2 Zero => new Vector2();

        public float LengthSquared() => X * X + Y * Y;

        public void Normalize() { this = Normalize(this); }

        public static Vector2 Normalize(Vector2 v)
        {
            var inv = 1f / (float)Math.Sqrt(v.LengthSquared());
            return new Vector2(v.X * inv, v.Y * inv);
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
        public static Vector2 operator -(Vector2 v) => new Vector2(-v.X, -v.Y);
        public static Vector2 operator *(Vector2 v, float f) => new Vector2(v.X * f, v.Y * f);
        public static bool operator ==(Vector2 a, Vector2 b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

        public bool Equals(Vector2 o) => this == o;
        public override bool Equals(object o) => o is Vector2 v && this == v;
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => "{X:" + X + " Y:" + Y + "}";
    }

    public struct Vector3 : IEquatable<Vector3>
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 Zero => new Vector3();
        public static Vector3 Up => new Vector3(0, 1, 0);
        public static Vector3 Down => new Vector3(0, -1, 0);
        /// <summary>(0,0,1): the game's forward.</summary>
        public static Vector3 Backward => new Vector3(0, 0, 1);

        public float LengthSquared() => X * X + Y * Y + Z * Z;
        public float Length() => (float)Math.Sqrt(LengthSquared());

        public void Normalize() { this = Normalize(this); }

        /// <summary>Sets all components to zero.</summary>
        public void Clear() { X = 0; Y = 0; Z = 0; }

        public static Vector3 Normalize(Vector3 v) => v * (1f / v.Length());

        public static float Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static void Cross(ref Vector3 a, ref Vector3 b, out Vector3 result) { result = Cross(a, b); }
        public static void Add(ref Vector3 a, ref Vector3 b, out Vector3 result) { result = a + b; }
        public static void Subtract(ref Vector3 a, ref Vector3 b, out Vector3 result) { result = a - b; }
        public static void Multiply(ref Vector3 v, float f, out Vector3 result) { result = v * f; }

        public static float DistanceSquared(Vector3 a, Vector3 b) => (a - b).LengthSquared();
        public static float Distance(Vector3 a, Vector3 b) => (a - b).Length();

        public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
        public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator -(Vector3 v) => new Vector3(-v.X, -v.Y, -v.Z);
        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.X * f, v.Y * f, v.Z * f);
        /// <summary>Component-wise product.</summary>
        public static Vector3 operator *(Vector3 a, Vector3 b) => new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
        public static Vector3 operator /(Vector3 v, float f) => new Vector3(v.X / f, v.Y / f, v.Z / f);
        public static bool operator ==(Vector3 a, Vector3 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public bool Equals(Vector3 o) => this == o;
        public override bool Equals(object o) => o is Vector3 v && this == v;
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => "{X:" + X + " Y:" + Y + " Z:" + Z + "}";
    }

    public struct Vector4
    {
        public float X, Y, Z, W;

        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
    }
}
