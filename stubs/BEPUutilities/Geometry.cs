// Stand-in for the BEPUutilities maths library: bounding boxes (plus Reset and AddPoint, which
// the project adds), rays and ray hits; the members the project calls.
namespace BEPUutilities
{
    public struct BoundingBox
    {
        public Vector3 Min, Max;

        public BoundingBox(Vector3 min, Vector3 max) { Min = min; Max = max; }

        public static void CreateMerged(ref BoundingBox a, ref BoundingBox b, out BoundingBox merged)
        {
            merged = new BoundingBox(Vector3.Min(a.Min, b.Min), Vector3.Max(a.Max, b.Max));
        }

        public bool Intersects(BoundingBox o) =>
            Min.X <= o.Max.X && Max.X >= o.Min.X && Min.Y <= o.Max.Y && Max.Y >= o.Min.Y && Min.Z <= o.Max.Z && Max.Z >= o.Min.Z;

        public void Intersects(ref BoundingBox o, out bool intersects) { intersects = Intersects(o); }

        /// <summary>The box centre - extents .. centre + extents.</summary>
        public void Reset(ref Vector3 center, ref Vector3 extents)
        {
            Min = center - extents;
            Max = center + extents;
        }

        /// <summary>Grows the box to contain point.</summary>
        public void AddPoint(ref Vector3 point)
        {
            Min = Vector3.Min(Min, point);
            Max = Vector3.Max(Max, point);
        }
    }

    public struct Ray
    {
        public Vector3 Position, Direction;

        public Ray(Vector3 position, Vector3 direction) { Position = position; Direction = direction; }
    }

    public struct RayHit
    {
        public Vector3 Location, Normal;
        /// <summary>Hit position along the ray, in multiples of its direction.</summary>
        public float T;
    }
}
