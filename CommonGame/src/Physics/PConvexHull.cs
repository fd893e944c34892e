/*
 * Builds a convex brush by extruding a 2D footprint polygon upward by a height. The footprint's
 * X/Y coordinates map to world X/Z, and each point is rotated and moved by the transform. Every
 * polygon edge becomes a vertical side plane. Six axis-aligned planes from the footprint bounds
 * and the height then cap the brush. Planes are stored as dot(normal, p) = dist.
 */
using BEPUutilities;

namespace Common.Game.Physics
{
	public static class PConvexHull
	{
		public static Brush CreateBrushFromBox(float height, ref Vector2[] edgePositions, ref RigidTransform transform)
		{
			var brush = new Brush();

			// Side planes fill slots 0 to n-1, and the box planes fill slots n to n+5.
			int planeCount = 6 + edgePositions.Length;
			brush.planes = new Plane[planeCount];

			Vector3 p1 = new Vector3();
			Vector3 p2 = new Vector3();

			float minX = float.MaxValue;
			float maxX = float.MinValue;
			float minZ = float.MaxValue;
			float maxZ = float.MinValue;

			for (int i = 0; i < edgePositions.Length; i++)
			{
				// Wraps the last vertex to the first so the polygon closes.
				int nextIndex = i + 1;
				if (nextIndex >= edgePositions.Length)
					nextIndex -= edgePositions.Length;

				p1.X = edgePositions[i].X;
				p1.Y = 0.0f;
				p1.Z = edgePositions[i].Y;

				p2.X = edgePositions[nextIndex].X;
				p2.Y = 0.0f;
				p2.Z = edgePositions[nextIndex].Y;

				Quaternion.Transform(ref p1, ref transform.Orientation, out p1);
				Quaternion.Transform(ref p2, ref transform.Orientation, out p2);

				Vector3.Add(ref p1, ref transform.Position, out p1);
				Vector3.Add(ref p2, ref transform.Position, out p2);

				// Y is zeroed after the transform so side planes stay vertical; the height range
				// comes from transform.Position.Y instead.
				p1.Y = 0.0f;
				p2.Y = 0.0f;

				// Only p1 is tracked, but every vertex becomes p1 once, so the bounds cover all of
				// them.
				if (p1.X < minX)
					minX = p1.X;

				if (p1.Z < minZ)
					minZ = p1.Z;

				if (p1.X > maxX)
					maxX = p1.X;

				if (p1.Z > maxZ)
					maxZ = p1.Z;

				var dif = p2 - p1;

				// This rotates the edge 90 degrees in XZ. For corners (0,0),(1,0),(1,1),(0,1), the
				// first edge gives dif (1,0,0), normal (0,0,1) and dist 0.
				brush.planes[i].normal.X = -dif.Z;
				brush.planes[i].normal.Y = 0;
				brush.planes[i].normal.Z = dif.X;
				brush.planes[i].normal.Normalize();

				brush.planes[i].dist = Vector3.Dot(brush.planes[i].normal, p1);
			}

			// With zero edges the bounds stay at float.MaxValue/MinValue and only the six box
			// planes exist.
			var positions = new Vector3[8];
			positions[0] = new Vector3(minX, transform.Position.Y, minZ);
			positions[1] = new Vector3(minX, transform.Position.Y, maxZ);
			positions[2] = new Vector3(maxX, transform.Position.Y, minZ);
			positions[3] = new Vector3(maxX, transform.Position.Y, maxZ);

			positions[4] = new Vector3(minX, transform.Position.Y + height, minZ);
			positions[5] = new Vector3(minX, transform.Position.Y + height, maxZ);
			positions[6] = new Vector3(maxX, transform.Position.Y + height, minZ);
			positions[7] = new Vector3(maxX, transform.Position.Y + height, maxZ);

			var aabb = new BoundingBox();
			aabb.Min = positions[0];
			aabb.Max = positions[0];
			// Recomputing min and max keeps Min.Y below Max.Y even when height is negative.
			for (int i = 1; i < 8; i++)
			{
				aabb.Min.X = System.Math.Min(aabb.Min.X, positions[i].X);
				aabb.Min.Y = System.Math.Min(aabb.Min.Y, positions[i].Y);
				aabb.Min.Z = System.Math.Min(aabb.Min.Z, positions[i].Z);
				aabb.Max.X = System.Math.Max(aabb.Max.X, positions[i].X);
				aabb.Max.Y = System.Math.Max(aabb.Max.Y, positions[i].Y);
				aabb.Max.Z = System.Math.Max(aabb.Max.Z, positions[i].Z);
			}

			var normal = new Vector3();
			normal.Clear();
			normal.X = -1;
			// The normal (-1,0,0) with dist -minX describes the plane x = minX under dot(normal,
			// p) = dist.
			AddPlane(ref brush, edgePositions.Length, ref normal, -aabb.Min.X);
			normal.Clear();
			normal.X = 1;
			AddPlane(ref brush, edgePositions.Length + 1, ref normal, aabb.Max.X);
			normal.Clear();
			normal.Y = -1;
			AddPlane(ref brush, edgePositions.Length + 2, ref normal, -aabb.Min.Y);
			normal.Clear();
			normal.Y = 1;
			AddPlane(ref brush, edgePositions.Length + 3, ref normal, aabb.Max.Y);
			normal.Clear();
			normal.Z = -1;
			AddPlane(ref brush, edgePositions.Length + 4, ref normal, -aabb.Min.Z);
			normal.Clear();
			normal.Z = 1;
			AddPlane(ref brush, edgePositions.Length + 5, ref normal, aabb.Max.Z);

			brush.aabb = aabb;

			return brush;
		}

		/// <summary>
		/// Writes one preallocated slot, so index must be below planes.Length.
		/// </summary>
		static void AddPlane(ref Brush brush, int index, ref Vector3 normal, float dist)
		{
			brush.planes[index].normal = normal;
			brush.planes[index].dist = dist;
		}
	}
}
