/*
 * Builds a collision brush for an oriented box. The first six planes are the box faces, taken from
 * the box's rotated local axes; the last six are world-axis planes cut from the box's world-space
 * bounding box, which is also stored on the brush. A point counts as outside a plane when its dot
 * with the normal exceeds dist, which is the test PTracer applies. Slots 0 to 5 hold the +X, -X,
 * +Y, -Y, +Z and -Z faces, and slots 6 to 11 hold the -X, +X, -Y, +Y, -Z and +Z bounding planes.
 */
using System;

using BEPUutilities;

namespace Common.Game.Physics
{
    public static class PBox
    {
        /// <summary>
        /// Half sizes are measured along the box's local axes before rotation, and transform gives
        /// both the rotation and the center. Example: with no rotation, center (10,0,0) and
        /// halfWidth 2, plane 0 gets normal (1,0,0) and dist 12, and plane 1 gets normal (-1,0,0)
        /// and dist -8; together they bound x to 8..12.
        /// </summary>
        public static Brush CreateBrushFromBox(float halfWidth, float halfHeight, float halfLength, ref RigidTransform transform)
        {
            var brush = new Brush();

            brush.planes = new Plane[12];

            brush.planes[0].normal.Clear();
            brush.planes[0].normal.X = 1f;

            Quaternion.Transform(ref brush.planes[0].normal, ref transform.Orientation, out brush.planes[0].normal);
            // A rotated face normal whose Y part is under 0.1 in size is snapped to exactly
            // horizontal and renormalized, so a slightly tilted box presents true vertical walls.
            // The dist below is computed from the snapped normal.
            if (Math.Abs(brush.planes[0].normal.Y) < 0.1f)
            {
                brush.planes[0].normal.Y = 0f;
                brush.planes[0].normal.Normalize();
            }

            // dist puts the face half an extent beyond the center along its normal. The other five
            // faces repeat this pattern with their own axis and half size.
            brush.planes[0].dist = Vector3.Dot(transform.Position, brush.planes[0].normal) + halfWidth;

            brush.planes[1].normal.Clear();
            brush.planes[1].normal.X = -1f;

            Quaternion.Transform(ref brush.planes[1].normal, ref transform.Orientation, out brush.planes[1].normal);
            if (Math.Abs(brush.planes[1].normal.Y) < 0.1f)
            {
                brush.planes[1].normal.Y = 0f;
                brush.planes[1].normal.Normalize();
            }

            brush.planes[1].dist = Vector3.Dot(transform.Position, brush.planes[1].normal) + halfWidth;

            brush.planes[2].normal.Clear();
            brush.planes[2].normal.Y = 1f;

            Quaternion.Transform(ref brush.planes[2].normal, ref transform.Orientation, out brush.planes[2].normal);
            if (Math.Abs(brush.planes[2].normal.Y) < 0.1f)
            {
                brush.planes[2].normal.Y = 0f;
                brush.planes[2].normal.Normalize();
            }

            brush.planes[2].dist = Vector3.Dot(transform.Position, brush.planes[2].normal) + halfHeight;

            brush.planes[3].normal.Clear();
            brush.planes[3].normal.Y = -1f;

            Quaternion.Transform(ref brush.planes[3].normal, ref transform.Orientation, out brush.planes[3].normal);
            if (Math.Abs(brush.planes[3].normal.Y) < 0.1f)
            {
                brush.planes[3].normal.Y = 0f;
                brush.planes[3].normal.Normalize();
            }

            brush.planes[3].dist = Vector3.Dot(transform.Position, brush.planes[3].normal) + halfHeight;

            brush.planes[4].normal.Clear();
            brush.planes[4].normal.Z = 1f;

            Quaternion.Transform(ref brush.planes[4].normal, ref transform.Orientation, out brush.planes[4].normal);
            if (Math.Abs(brush.planes[4].normal.Y) < 0.1f)
            {
                brush.planes[4].normal.Y = 0f;
                brush.planes[4].normal.Normalize();
            }

            brush.planes[4].dist = Vector3.Dot(transform.Position, brush.planes[4].normal) + halfLength;

            brush.planes[5].normal.Clear();
            brush.planes[5].normal.Z = -1f;

            Quaternion.Transform(ref brush.planes[5].normal, ref transform.Orientation, out brush.planes[5].normal);
            if (Math.Abs(brush.planes[5].normal.Y) < 0.1f)
            {
                brush.planes[5].normal.Y = 0f;
                brush.planes[5].normal.Normalize();
            }

            brush.planes[5].dist = Vector3.Dot(transform.Position, brush.planes[5].normal) + halfLength;

            // The eight local corners are rotated and moved to the world center; they are used
            // only to find the world-space bounding box.
            Vector3[] vecs = new Vector3[8];

            vecs[0] = new Vector3(-halfWidth, -halfHeight, -halfLength);
            vecs[1] = new Vector3(-halfWidth, -halfHeight, halfLength);
            vecs[2] = new Vector3(halfWidth, -halfHeight, -halfLength);
            vecs[3] = new Vector3(halfWidth, -halfHeight, halfLength);
            vecs[4] = new Vector3(-halfWidth, halfHeight, -halfLength);
            vecs[5] = new Vector3(-halfWidth, halfHeight, halfLength);
            vecs[6] = new Vector3(halfWidth, halfHeight, -halfLength);
            vecs[7] = new Vector3(halfWidth, halfHeight, halfLength);

            for (int i = 0; i < 8; i++)
            {
                Quaternion.Transform(ref vecs[i], ref transform.Orientation, out vecs[i]);
                Vector3.Add(ref vecs[i], ref transform.Position, out vecs[i]);
            }            

            BoundingBox aabb = new BoundingBox();

            // Min and Max are seeded with the first corner rather than with zero, so a box far
            // from the origin is not stretched to include the origin.
            aabb.Min = vecs[0];
            aabb.Max = vecs[0];
            for (int i = 1; i < 8; i++)
            {
                aabb.Min.X = Math.Min(aabb.Min.X, vecs[i].X);
                aabb.Min.Y = Math.Min(aabb.Min.Y, vecs[i].Y);
                aabb.Min.Z = Math.Min(aabb.Min.Z, vecs[i].Z);
                aabb.Max.X = Math.Max(aabb.Max.X, vecs[i].X);
                aabb.Max.Y = Math.Max(aabb.Max.Y, vecs[i].Y);
                aabb.Max.Z = Math.Max(aabb.Max.Z, vecs[i].Z);
            }

            // Each bounding plane stores its bound projected onto its normal, so the -X plane gets
            // -Min.X. The inside test -p.X <= -Min.X is the same as p.X >= Min.X.
            Vector3 v = new Vector3();
            v.Clear();
            v.X = -1f;

            AddPlane(ref brush, 6, ref v, -aabb.Min.X);

            v.Clear();
            v.X = 1f;

            AddPlane(ref brush, 7, ref v, aabb.Max.X);

            v.Clear();
            v.Y = -1f;

            AddPlane(ref brush, 8, ref v, -aabb.Min.Y);

            v.Clear();
            v.Y = 1f;

            AddPlane(ref brush, 9, ref v, aabb.Max.Y);

            v.Clear();
            v.Z = -1f;

            AddPlane(ref brush, 10, ref v, -aabb.Min.Z);

            v.Clear();
            v.Z = 1f;

            AddPlane(ref brush, 11, ref v, aabb.Max.Z);

            brush.aabb = aabb;

            return brush;
        }

        /// <summary>
        /// Overwrites one preallocated slot, so index must be below the array length of 12 set
        /// above.
        /// </summary>
        private static void AddPlane(ref Brush brush, int index, ref Vector3 normal, float dist)
        {
            brush.planes[index].normal = normal;
            brush.planes[index].dist = dist;
        }
    }
}
