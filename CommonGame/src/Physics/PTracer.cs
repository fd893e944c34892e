/*
 * Sweeps a vertical capsule through one convex brush. The capsule is given as a segment half
 * length along Y and a radius. The move is clipped against each plane after that plane is pushed
 * outward by the capsule's reach along its normal. TraceCapsuleThroughBrush stores start, end and
 * size in fields and resets the trace state before TraceBrush reads them, so the two must run in
 * that order and one instance serves one sweep at a time.
 */
using System;

using BEPUutilities;

namespace Common.Game.Physics
{
    public class PTracer
    {
        /// <summary>
        /// Entry fractions are pulled back and exit fractions pushed forward by this distance, so a
        /// hit stops slightly short of touching.
        /// </summary>
        private const float DIST_EPSILON = 0.001f;
        private const float DIST_EPSILON_SMALL = 0.0001f;

        private Trace trace = new Trace();
        private bool isHull;
        public Vector3 height = new Vector3();
        public float radius;

        private Vector3 start = Vector3.Zero;
        private Vector3 end = Vector3.Zero;
        private Vector3 normal = Vector3.Zero;

        /// <summary>
        /// Returns true when the sweep enters the brush before reaching its end. hit.T is the entry
        /// fraction, and a sweep that starts embedded and never leaves reports 0 at the start.
        /// </summary>
        public bool TraceCapsuleThroughBrush(ref Brush brush, float height, float radius, ref Vector3 startPos, ref Vector3 sweep, out RayHit hit)
        {
            hit = new RayHit();

            this.start = startPos;

            this.end.X = this.start.X + sweep.X;
            this.end.Y = this.start.Y + sweep.Y;
            this.end.Z = this.start.Z + sweep.Z;

            // Only the Y part of height is ever set or read, because the capsule's segment is
            // always vertical.
            this.height.Y = height;
            this.radius = radius;

            trace.fraction = 1f;
            trace.endPos = this.end;

            trace.allsolid = false;
            trace.startsolid = false;

            TraceBrush(ref brush);

            if (trace.allsolid)
            {
                trace.fraction = 0f;
                trace.endPos = this.start;
            }

            hit.Location = trace.endPos;
            hit.Normal = trace.normal;
            hit.T = trace.fraction;

            return trace.fraction < 1f;
        }

        public void TraceBrush(ref Brush brush)
        {
            int i, numPlanes, bestplane;
            float ofs;
            float enterFraction = -1;
            float leaveFraction = 1;

            numPlanes = brush.planes.Length;
            bestplane = -1;

            Vector3 planeNormal;

            for (i = 0; i < numPlanes; i++)
            {
                float d1, d2, d, f;

                planeNormal = brush.planes[i].normal;
                d = planeNormal.Y * this.height.Y;

                // A vertical segment of half length h reaches |n.Y| * h along normal n, and the
                // radius adds the same distance in every direction. So ofs is where the capsule's
                // center sits when it just touches the plane.
                ofs = brush.planes[i].dist + Math.Abs(d) + this.radius;

                d = this.start.X * planeNormal.X + this.start.Y * planeNormal.Y + this.start.Z * planeNormal.Z;
                d1 = d - ofs;

                d = this.end.X * planeNormal.X + this.end.Y * planeNormal.Y + this.end.Z * planeNormal.Z;
                d2 = d - ofs;

                // If both ends are outside one plane of a convex brush, the whole move misses the
                // brush and the trace keeps fraction 1.
                if (d1 >= 0 && d2 >= 0)
                {
                    return;
                }

                if (d1 < 0 && d2 < 0)
                {
                    continue;
                }

                // d1 > d2 means the move goes inward through this plane. Example: ofs 0.5, start X
                // 2 and end X 0 along normal +X give d1 1.5, d2 -0.5 and f = 1.499 / 2 = 0.7495,
                // just before contact at 0.75. The latest entry across all planes is the real
                // entry point.
                if (d1 > d2)
                {
                    f = (d1 - DIST_EPSILON) / (d1 - d2);

                    if (f < 0)
                        f = 0;

                    if (f > enterFraction)
                    {
                        enterFraction = f;
                        bestplane = i;
                    }
                }
                else
                {
                    // Here the start is inside this plane and the end outside it, so the earliest
                    // exit is kept.
                    f = (d1 + DIST_EPSILON) / (d1 - d2);

                    if (f > 1)
                        f = 1;

                    if (f < leaveFraction)
                    {
                        leaveFraction = f;
                    }
                }
            }

            // No plane was entered, so the start is inside. Only when no plane was left either is
            // the capsule embedded for the whole move; a move that leaves the brush is free.
            if (bestplane == -1)
            {
                if (leaveFraction == 1)
                {
                    trace.allsolid = true;
                    trace.fraction = 0.0f;
                }
                return;
            }

            // If the move enters one plane only after leaving another, the path passes beside the
            // brush.
            if (enterFraction >= leaveFraction)
            {
                return;
            }

            if (enterFraction < 0)
            {
                enterFraction = 0f;
            }

            trace.fraction = enterFraction;
            trace.normal = brush.planes[bestplane].normal;

            // These three steps compute endPos = start + (end - start) * enterFraction.
            Vector3.Subtract(ref this.end, ref this.start, out trace.endPos);
            Vector3.Multiply(ref trace.endPos, enterFraction, out trace.endPos);
            Vector3.Add(ref trace.endPos, ref this.start, out trace.endPos);
        }
    }
}
