using BEPUutilities;

namespace Common.Game.Physics
{
	/// <summary>
	/// Plane of points p with dot(p, normal) == dist; the inside of a brush is where it is less.
	/// </summary>
	public struct Plane
	{
		public Vector3 normal;
		public float dist;
	}

	/// <summary>
	/// Convex solid bounded by planes, with its bounding box.
	/// </summary>
	public struct Brush
	{
		public Plane[] planes;
		public BoundingBox aabb;
	}

	/// <summary>
	/// Result of one sweep through a brush.
	/// </summary>
	public struct Trace
	{
		public float fraction;
		public Vector3 endPos;
		public Vector3 normal;
		public bool allsolid;
		public bool startsolid;
	}
}
