// Stand-in for the BEPUphysics engine's collision shapes: the shapes the project builds or
// inspects, with ray tests in the shape's own frame for the convex ones.
using System;
using System.Collections.Generic;
using BEPUutilities;

namespace BEPUphysics.CollisionShapes
{
    public abstract class CollisionShape
    {
    }

    public abstract class EntityShape : CollisionShape
    {
    }

    public class CompoundShape : EntityShape
    {
        public List<CompoundShapeEntry> Shapes { get; } = new List<CompoundShapeEntry>();
    }

    public struct CompoundShapeEntry
    {
        public EntityShape Shape;
        public RigidTransform LocalTransform;
    }

    public class MeshData
    {
        public Vector3[] Vertices;
        public int[] Indices;
    }

    public class StaticMeshShape : CollisionShape
    {
        public MeshData TriangleMeshData { get; }

        public StaticMeshShape(Vector3[] vertices, int[] indices)
        {
            TriangleMeshData = new MeshData { Vertices = vertices, Indices = indices };
        }
    }

    public class TerrainShape : CollisionShape
    {
        public float[,] Heights { get; }

        public TerrainShape(float[,] heights) { Heights = heights; }
    }
}

namespace BEPUphysics.CollisionShapes.ConvexShapes
{
    public abstract class ConvexShape : EntityShape
    {
        /// <summary>Ray p + t d against the shape centred at the origin; a start inside hits at t = 0.</summary>
        internal abstract bool LocalRayTest(Vector3 p, Vector3 d, float maxT, out float t, out Vector3 normal);

        /// <summary>How far the shape reaches from its centre along the unit direction.</summary>
        internal abstract float Reach(Vector3 direction);

        // Nearest t >= 0 where p + t d meets the sphere of radius r at the origin; 0 if p is inside.
        internal static bool SphereTest(Vector3 p, Vector3 d, float r, out float t)
        {
            t = 0;
            float c = p.LengthSquared() - r * r;
            if (c <= 0) return true;
            float a = d.LengthSquared(), b = Vector3.Dot(p, d), disc = b * b - a * c;
            if (a == 0 || b >= 0 || disc < 0) return false;
            t = (-b - (float)Math.Sqrt(disc)) / a;
            return true;
        }
    }

    /// <summary>Box of full sizes Width (X), Height (Y), Length (Z).</summary>
    public class BoxShape : ConvexShape
    {
        public float Width { get; }
        public float Height { get; }
        public float Length { get; }

        public BoxShape(float width, float height, float length) { Width = width; Height = height; Length = length; }

        /// <summary>Prepares the box for the given world transform; the stand-in tests the box through
        /// its collidable's transform, so there is nothing to prepare.</summary>
        public void InitBoxHull(RigidTransform worldTransform, bool isStatic)
        {
        }

        internal override float Reach(Vector3 d) => (Math.Abs(d.X) * Width + Math.Abs(d.Y) * Height + Math.Abs(d.Z) * Length) * 0.5f;

        internal override bool LocalRayTest(Vector3 p, Vector3 d, float maxT, out float t, out Vector3 normal)
        {
            var half = new Vector3(Width, Height, Length) * 0.5f;
            float tMin = 0, tMax = maxT;
            int axis = -1;
            float[] ps = { p.X, p.Y, p.Z }, ds = { d.X, d.Y, d.Z }, hs = { half.X, half.Y, half.Z };
            for (int i = 0; i < 3; i++)
            {
                if (ds[i] == 0)
                {
                    if (Math.Abs(ps[i]) > hs[i]) { t = 0; normal = Vector3.Zero; return false; }
                    continue;
                }
                float t1 = (-hs[i] - ps[i]) / ds[i], t2 = (hs[i] - ps[i]) / ds[i];
                if (t1 > t2) { var s = t1; t1 = t2; t2 = s; }
                if (t1 > tMin) { tMin = t1; axis = i; }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) { t = 0; normal = Vector3.Zero; return false; }
            }
            t = tMin;
            normal = Vector3.Zero;
            if (axis < 0) normal = -d;
            else if (axis == 0) normal.X = -Math.Sign(d.X);
            else if (axis == 1) normal.Y = -Math.Sign(d.Y);
            else normal.Z = -Math.Sign(d.Z);
            return true;
        }
    }

    public class SphereShape : ConvexShape
    {
        public float Radius { get; }

        public SphereShape(float radius) { Radius = radius; }

        internal override float Reach(Vector3 d) => Radius;

        internal override bool LocalRayTest(Vector3 p, Vector3 d, float maxT, out float t, out Vector3 normal)
        {
            normal = Vector3.Zero;
            if (!SphereTest(p, d, Radius, out t) || t > maxT) return false;
            normal = t > 0 ? Vector3.Normalize(p + d * t) : -d;
            return true;
        }
    }

    /// <summary>Capsule along Y: a segment of Length between the centres of its end spheres.</summary>
    public class CapsuleShape : ConvexShape
    {
        public float Length { get; }
        public float Radius { get; }

        public CapsuleShape(float length, float radius) { Length = length; Radius = radius; }

        internal override float Reach(Vector3 d) => Radius + Math.Abs(d.Y) * Length * 0.5f;

        internal override bool LocalRayTest(Vector3 p, Vector3 d, float maxT, out float t, out Vector3 normal)
        {
            float half = Length * 0.5f, best = float.MaxValue, ts;
            var axisPoint = Vector3.Zero;
            // Side wall: the infinite cylinder, kept where it lies between the end spheres.
            float a = d.X * d.X + d.Z * d.Z, b = p.X * d.X + p.Z * d.Z, c = p.X * p.X + p.Z * p.Z - Radius * Radius;
            if (a > 0 && b * b - a * c >= 0)
            {
                ts = Math.Max(0f, (-b - (float)Math.Sqrt(b * b - a * c)) / a);
                var y = p.Y + d.Y * ts;
                if (Math.Abs(y) <= half && (c > 0 ? b < 0 : true)) { best = ts; axisPoint.Y = y; }
            }
            for (int end = -1; end <= 1; end += 2)
            {
                var centre = new Vector3(0, end * half, 0);
                if (SphereTest(p - centre, d, Radius, out ts) && ts < best) { best = ts; axisPoint = centre; }
            }
            t = best;
            normal = Vector3.Zero;
            if (best > maxT) return false;
            normal = best > 0 ? Vector3.Normalize(p + d * best - axisPoint) : -d;
            return true;
        }
    }

    public class CylinderShape : EntityShape
    {
        public float Radius { get; }
        public float Height { get; }
    }
}
