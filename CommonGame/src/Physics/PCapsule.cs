/*
 * Holds a capsule's radius and half height, plus a ten-plane brush that stands in for its shape.
 * The brush is an axis-aligned box with four extra vertical planes at 45 degrees, which gives an
 * octagonal cross-section around the circle of the given radius. The constructor builds this brush
 * around the origin. RefreshBoxBrush shifts it to a world position by rewriting only the plane
 * distances and the AABB. GetSweptBoundingBox gives the broad-phase box that PhyScene checks
 * before tracing.
 */
using BEPUutilities;

namespace Common.Game.Physics
{
    public class PCapsule
    {
        private float radius;
        private float halfHeight;

        public Brush brush;

        public float HalfHeight
        {
            get
            {
                return halfHeight;
            }
            set
            {
                halfHeight = value;
            }
        }

        public float Height
        {
            get
            {
                return halfHeight * 2;
            }
        }

        public float Radius
        {
            get
            {
                return radius;
            }
            set
            {
                radius = value;
            }
        }

        public Vector3 Extents
        {
            get;
            private set;
        }

        public PCapsule(float capsuleHalfHeight, float radius)
        {
            HalfHeight = capsuleHalfHeight;
            Radius = radius;

            InitBoxBrush();
        }

        /// <summary>
        /// Grows the capsule's box at position by margin on every side, then stretches each axis
        /// only on the side the sweep points to. Example: X at 0, radius 0.5, margin 0.002 and
        /// sweep.X -3 give Min.X -3.502 and Max.X 0.502. A zero component goes to the else branch
        /// and adds nothing.
        /// </summary>
        public void GetSweptBoundingBox(ref Vector3 position, ref Vector3 sweep, float margin, out BoundingBox bbox)
        {
            bbox.Min.X = position.X - radius - margin;
            bbox.Min.Y = position.Y - halfHeight - margin;
            bbox.Min.Z = position.Z - radius - margin;

            bbox.Max.X = position.X + radius + margin;
            bbox.Max.Y = position.Y + halfHeight + margin;
            bbox.Max.Z = position.Z + radius + margin;

            if (sweep.X > 0)
            {
                bbox.Max.X += sweep.X;
            }
            else
            {
                bbox.Min.X += sweep.X;
            }

            if (sweep.Y > 0)
            {
                bbox.Max.Y += sweep.Y;
            }
            else
            {
                bbox.Min.Y += sweep.Y;
            }

            if (sweep.Z > 0)
            {
                bbox.Max.Z += sweep.Z;
            }
            else
            {
                bbox.Min.Z += sweep.Z;
            }
        }

        /// <summary>
        /// Must be called whenever the capsule moves, and after Radius or HalfHeight changes,
        /// because the setters leave the brush as it was. Other casts trace against whatever
        /// distances were last written here. Normals are never changed, so the brush stays upright
        /// and unrotated.
        /// </summary>
        public void RefreshBoxBrush(ref Vector3 position)
        {
            brush.aabb.Min.X = position.X - radius;
            brush.aabb.Min.Y = position.Y - halfHeight;
            brush.aabb.Min.Z = position.Z - radius;
            brush.aabb.Max.X = position.X + radius;
            brush.aabb.Max.Y = position.Y + halfHeight;
            brush.aabb.Max.Z = position.Z + radius;

            // Each dist is the origin offset plus the position projected onto the plane's normal.
            // Plane 0 has normal -X, so its dist is radius + dot(position, -X) = radius -
            // position.X.
            brush.planes[0].dist = radius - position.X;
            brush.planes[1].dist = radius + position.X;
            brush.planes[2].dist = radius + halfHeight - position.Y;
            brush.planes[3].dist = radius + halfHeight + position.Y;
            brush.planes[4].dist = radius - position.Z;
            brush.planes[5].dist = radius + position.Z;

            // The diagonal normals have unit length, so the same formula keeps each 45-degree
            // plane at distance radius from the center.
            brush.planes[6].dist = radius + Vector3.Dot(position, brush.planes[6].normal);
            brush.planes[7].dist = radius + Vector3.Dot(position, brush.planes[7].normal);
            brush.planes[8].dist = radius + Vector3.Dot(position, brush.planes[8].normal);
            brush.planes[9].dist = radius + Vector3.Dot(position, brush.planes[9].normal);
        }

        private void InitBoxBrush()
        {
            brush = new Brush();

            brush.planes = new Plane[10];
            var normal = Vector3.Zero;
            BoundingBox bbox = new BoundingBox();
            bbox.Min = new Vector3(-radius, -halfHeight, -radius);
            bbox.Max = new Vector3(radius, halfHeight, radius);

            normal.Clear();
            normal.X = -1f;

            brush.planes[0].normal = normal;
            brush.planes[0].dist = radius;

            normal.Clear();
            normal.X = 1f;

            brush.planes[1].normal = normal;
            brush.planes[1].dist = radius;

            normal.Clear();
            normal.Y = -1f;

            brush.planes[2].normal = normal;
            brush.planes[2].dist = radius + halfHeight;

            normal.Clear();
            normal.Y = 1f;

            brush.planes[3].normal = normal;
            brush.planes[3].dist = radius + halfHeight;

            normal.Clear();
            normal.Z = -1f;

            brush.planes[4].normal = normal;
            brush.planes[4].dist = radius;

            normal.Clear();
            normal.Z = 1f;

            brush.planes[5].normal = normal;
            brush.planes[5].dist = radius;

            // 0.7071068 is the X and Z part of a unit vector at 45 degrees. Planes 6 to 9
            // therefore also lie radius from the center and cut the box's corners into an octagon.
            normal.Clear();
            normal.X = 0.7071068f;
            normal.Z = 0.7071068f;

            brush.planes[6].normal = normal;
            brush.planes[6].dist = radius;

            normal.Clear();
            normal.X = -0.7071068f;
            normal.Z = 0.7071068f;

            brush.planes[7].normal = normal;
            brush.planes[7].dist = radius;

            normal.Clear();
            normal.X = -0.7071068f;
            normal.Z = -0.7071068f;

            brush.planes[8].normal = normal;
            brush.planes[8].dist = radius;

            normal.Clear();
            normal.X = 0.7071068f;
            normal.Z = -0.7071068f;

            brush.planes[9].normal = normal;
            brush.planes[9].dist = radius;

            brush.aabb = bbox;
        }
    }
}
