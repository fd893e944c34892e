// Stand-in for the BEPUphysics engine's collidables: static groups, meshes, terrain and convex
// collidables, each able to answer a ray cast against its shape in world space.
using System;
using System.Collections.Generic;
using BEPUphysics.CollisionShapes;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUutilities;

namespace BEPUphysics.BroadPhaseEntries
{
    public abstract class BroadPhaseEntry
    {
        public object Tag { get; set; }
    }

    public abstract class Collidable : BroadPhaseEntry
    {
        public CollisionShape Shape { get; protected set; }

        /// <summary>
        /// Casts against this collidable if filter lets it through; on a hit nearer than maxT,
        /// fills hit, lowers maxT to its T and returns true.
        /// </summary>
        internal virtual bool RayCast(ref Ray ray, Func<BroadPhaseEntry, bool> filter, ref float maxT, ref RayHit hit)
        {
            if (filter != null && !filter(this)) return false;
            RayHit local;
            if (!RayTest(ref ray, maxT, out local)) return false;
            hit = local;
            maxT = local.T;
            return true;
        }

        internal abstract bool RayTest(ref Ray ray, float maxT, out RayHit hit);

        /// <summary>Nearest hit on the triangles (a, b, c), both sides counted.</summary>
        internal static bool RayTestTriangles(ref Ray ray, float maxT, Vector3[] vertices, IList<int> indices, out RayHit hit)
        {
            hit = new RayHit();
            var found = false;
            for (int i = 0; i + 2 < indices.Count; i += 3)
            {
                Vector3 a = vertices[indices[i]], ab = vertices[indices[i + 1]] - a, ac = vertices[indices[i + 2]] - a;
                var p = Vector3.Cross(ray.Direction, ac);
                var det = Vector3.Dot(ab, p);
                if (Math.Abs(det) < 1e-12f) continue;
                var s = ray.Position - a;
                var u = Vector3.Dot(s, p) / det;
                if (u < 0 || u > 1) continue;
                var q = Vector3.Cross(s, ab);
                var v = Vector3.Dot(ray.Direction, q) / det;
                if (v < 0 || u + v > 1) continue;
                var t = Vector3.Dot(ac, q) / det;
                if (t < 0 || t > maxT) continue;
                var normal = Vector3.Normalize(Vector3.Cross(ab, ac));
                if (Vector3.Dot(normal, ray.Direction) > 0) normal = -normal;
                hit = new RayHit { T = t, Location = ray.Position + ray.Direction * t, Normal = normal };
                maxT = t;
                found = true;
            }
            return found;
        }
    }

    public abstract class StaticCollidable : Collidable
    {
        public BEPUphysics.Materials.Material Material { get; set; }
    }

    public class StaticGroup : StaticCollidable, ISpaceObject
    {
        private readonly List<Collidable> collidables;

        public StaticGroup(IList<Collidable> collidables)
        {
            this.collidables = new List<Collidable>(collidables);
        }

        // The filter is asked about each member of the group.
        internal override bool RayCast(ref Ray ray, Func<BroadPhaseEntry, bool> filter, ref float maxT, ref RayHit hit)
        {
            var found = false;
            foreach (var collidable in collidables)
                found |= collidable.RayCast(ref ray, filter, ref maxT, ref hit);
            return found;
        }

        internal override bool RayTest(ref Ray ray, float maxT, out RayHit hit)
        {
            hit = new RayHit();
            return RayCast(ref ray, null, ref maxT, ref hit);
        }
    }

    public class StaticMesh : StaticCollidable, ISpaceObject
    {
        private readonly Vector3[] worldVertices;

        public AffineTransform WorldTransform { get; }

        public StaticMesh(Vector3[] vertices, int[] indices, AffineTransform worldTransform)
        {
            WorldTransform = worldTransform;
            Shape = new StaticMeshShape(vertices, indices);
            worldVertices = new Vector3[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
                AffineTransform.Transform(ref vertices[i], ref worldTransform, out worldVertices[i]);
        }

        internal override bool RayTest(ref Ray ray, float maxT, out RayHit hit)
        {
            return RayTestTriangles(ref ray, maxT, worldVertices, ((StaticMeshShape)Shape).TriangleMeshData.Indices, out hit);
        }
    }

    /// <summary>Height field: grid point (i, j) lies at (i, heights[i, j], j) through WorldTransform.</summary>
    public class Terrain : StaticCollidable, ISpaceObject
    {
        private readonly Vector3[] worldVertices;
        private readonly List<int> indices = new List<int>();

        public AffineTransform WorldTransform { get; }

        public new TerrainShape Shape => (TerrainShape)base.Shape;

        public Terrain(TerrainShape shape, AffineTransform worldTransform)
        {
            base.Shape = shape;
            WorldTransform = worldTransform;
            var heights = shape.Heights;
            int width = heights.GetLength(0), length = heights.GetLength(1);
            worldVertices = new Vector3[width * length];
            for (int i = 0; i < width; i++)
                for (int j = 0; j < length; j++)
                {
                    var local = new Vector3(i, heights[i, j], j);
                    AffineTransform.Transform(ref local, ref worldTransform, out worldVertices[i * length + j]);
                    if (i + 1 < width && j + 1 < length)
                    {
                        int v = i * length + j;
                        // Each grid quad is cut into two triangles along the fixed diagonal from
                        // point (i + 1, j) to point (i, j + 1), the two vertices both triangles
                        // share. The BEPUphysics TerrainShape can instead be set to split its
                        // quads along the other diagonal.
                        indices.AddRange(new[] { v, v + length, v + 1, v + 1, v + length, v + length + 1 });
                    }
                }
        }

        internal override bool RayTest(ref Ray ray, float maxT, out RayHit hit)
        {
            return RayTestTriangles(ref ray, maxT, worldVertices, indices, out hit);
        }
    }
}

namespace BEPUphysics.BroadPhaseEntries.MobileCollidables
{
    public abstract class EntityCollidable : Collidable
    {
        public RigidTransform WorldTransform { get; set; }

        /// <summary>Offset of the shape from its entity's position; always zero here.</summary>
        public Vector3 LocalPosition => Vector3.Zero;
    }

    public abstract class ConvexCollidable : EntityCollidable
    {
        // The ray is taken into the shape's frame and the hit brought back out.
        internal override bool RayTest(ref Ray ray, float maxT, out RayHit hit)
        {
            hit = new RayHit();
            var transform = WorldTransform;
            var inverse = Quaternion.Conjugate(transform.Orientation);
            var position = Quaternion.Transform(ray.Position - transform.Position, inverse);
            var direction = Quaternion.Transform(ray.Direction, inverse);
            float t;
            Vector3 normal;
            if (!((ConvexShape)Shape).LocalRayTest(position, direction, maxT, out t, out normal)) return false;
            hit.T = t;
            hit.Location = ray.Position + ray.Direction * t;
            hit.Normal = Quaternion.Transform(normal, transform.Orientation);
            return true;
        }
    }

    public class ConvexCollidable<T> : ConvexCollidable where T : ConvexShape
    {
        public ConvexCollidable(T shape)
        {
            Shape = shape;
            WorldTransform = new RigidTransform(Vector3.Zero, Quaternion.Identity);
        }
    }
}
