/*
 * Turns a height grid into collision brushes and sweeps a capsule against the brushes near its
 * start. The constructor builds a grid-to-world transform and its inverse from the descriptor's
 * scale, orientation and position. It then makes two triangle prisms per grid cell and stores them
 * in world space. TraceCapsule maps the start back into grid space only to choose which cells to
 * test, then traces each chosen brush in world space with a shared PTracer and appends every hit.
 */
using System;
using System.Collections.Generic;

using BEPUutilities;

namespace Common.Game.Physics
{
    public class PTerrain
    {
        private BoundingBox traceBox = new BoundingBox();
        private Vector3 traceExtents = new Vector3();

        private Brush[, ,] terrainBrushes;

        private AffineTransform worldTransform = new AffineTransform();
        private AffineTransform invTransform = new AffineTransform();
        private Vector3 scaleTransform = new Vector3();

        private PTracer tracer = new PTracer();

        public PTerrain(PhyBepuDesc terrainDesc)
        {
            // The reciprocal scale converts the world-space trace size into grid cells along X and
            // Z in TraceCapsule.
            scaleTransform = new Vector3(1f / terrainDesc.scale.X, 1f / terrainDesc.scale.Y, 1f / terrainDesc.scale.Z);
            worldTransform = new AffineTransform(terrainDesc.scale, terrainDesc.orientation, terrainDesc.position);
            AffineTransform.Invert(ref worldTransform, out invTransform);

            // heights is indexed [column, row]: its first dimension runs along grid X and its
            // second along grid Z.
            MakeTerrainIntoBrushes(terrainDesc.heights.GetLength(0), terrainDesc.heights.GetLength(1), ref terrainDesc.heights);
        }

        public bool TraceCapsule(float height, float width, ref Vector3 sweep, ref Vector3 startingPosition, IList<RayHit> outputCastResults)
        {
            Vector3 startPos = startingPosition;

            // startPos is in grid units, where one cell is one unit, and is used only to pick
            // cells. The brushes themselves are traced with the untransformed startingPosition.
            AffineTransform.Transform(ref startingPosition, ref invTransform, out startPos);

            int indx, indz, indc;
            RayHit hit;

            // The search half size is height plus width, scaled into cells. Only X and Z are set;
            // Y keeps its initial zero. The range is taken around the start point alone and is not
            // widened by sweep.
            float traceSize = height + width;
            traceExtents.X = traceSize * scaleTransform.X;
            traceExtents.Z = traceSize * scaleTransform.Z;

            traceBox.Reset(ref startPos, ref traceExtents);

            // Indices truncate toward zero after small pads. Example: Min.X 3.4 and Max.X 5.2 give
            // (int)3.39 = 3 and (int)5.71 = 5, so cells 3 to 5 are tested. Max indices are held to
            // length - 2, the last cell whose brushes are filled in.
            int minIndx = Math.Min(Math.Max((int)(traceBox.Min.X - 0.01f), 0), terrainBrushes.GetLength(0));
            int maxIndx = Math.Min(Math.Max((int)(traceBox.Max.X + 0.51f), 0), terrainBrushes.GetLength(0) - 2);
            int minIndz = Math.Min(Math.Max((int)(traceBox.Min.Z - 0.01f), 0), terrainBrushes.GetLength(1));
            int maxIndz = Math.Min(Math.Max((int)(traceBox.Max.Z + 0.51f), 0), terrainBrushes.GetLength(1) - 2);

            bool hitBrush = false;
            for (indx = minIndx; indx <= maxIndx; indx++)
            {
                for (indz = minIndz; indz <= maxIndz; indz++)
                {
                    for (indc = 0; indc < 2; indc++)
                    {
                        if (tracer.TraceCapsuleThroughBrush(ref terrainBrushes[indx, indz, indc], height, width, ref startingPosition, ref sweep, out hit))
                        {
                            outputCastResults.Add(hit);
                            hitBrush = true;
                        }
                    }
                }
            }

            return hitBrush;
        }

        private void MakeTerrainIntoBrushes(int width, int height, ref float[,] heights)
        {
            // The array has one slot per vertex, but only indices up to width - 2 and height - 2
            // are filled, because each cell also uses its +1 neighbours.
            terrainBrushes = new Brush[width, height, 2];

            Vector3 v1, v2, v3;

            for (int indz = 0; indz < height - 1; indz++)
            {
                for (int indx = 0; indx < width - 1; indx++)
                {
                    // The first triangle uses the corner, its +X neighbour and its +Z neighbour.
                    // The second uses +Z, +X and the far corner, so the two triangles split the
                    // cell along its diagonal.
                    GetPosition(indx, indz, heights[indx, indz], out v1);
                    GetPosition(indx + 1, indz, heights[indx + 1, indz], out v2);
                    GetPosition(indx, indz + 1, heights[indx, indz + 1], out v3);

                    terrainBrushes[indx, indz, 0] = MakeBrushFromTriangle(ref v1, ref v2, ref v3);

                    GetPosition(indx, indz + 1, heights[indx, indz + 1], out v1);
                    GetPosition(indx + 1, indz, heights[indx + 1, indz], out v2);
                    GetPosition(indx + 1, indz + 1, heights[indx + 1, indz + 1], out v3);

                    terrainBrushes[indx, indz, 1] = MakeBrushFromTriangle(ref v1, ref v2, ref v3);
                }
            }
        }

        private Brush MakeBrushFromTriangle(ref Vector3 v1, ref Vector3 v2, ref Vector3 v3)
        {

            // A point straight below each vertex at Y -100 lets each side plane stand vertical
            // through a triangle edge.
            Vector3 v1flat = new Vector3(v1.X, -100, v1.Z);
            Vector3 v2flat = new Vector3(v2.X, -100, v2.Z);
            Vector3 v3flat = new Vector3(v3.X, -100, v3.Z);

            Brush brush = new Brush();
            brush.planes = new Plane[9];
            // Slot 1 is the triangle surface and slots 6 to 8 are the walls through its edges.
            // Slots 0 and 2 to 5 are the top, X and Z faces of the triangle's bounding box. No
            // plane closes the prism from below.
            brush.planes[1] = MapPlaneFromPoints(v1, v2, v3);
            brush.planes[6] = MapPlaneFromPoints(v1, v1flat, v2);
            brush.planes[7] = MapPlaneFromPoints(v2, v2flat, v3);
            brush.planes[8] = MapPlaneFromPoints(v3, v3flat, v1);

            BoundingBox aabb = new BoundingBox(v1, v1);
            aabb.AddPoint(ref v2);
            aabb.AddPoint(ref v3);

            brush.planes[0] = new Plane { normal = new Vector3(0, 1, 0), dist = aabb.Max.Y };
            brush.planes[2] = new Plane { normal = new Vector3(1, 0, 0), dist = aabb.Max.X };
            brush.planes[3] = new Plane { normal = new Vector3(-1, 0, 0), dist = -aabb.Min.X };
            brush.planes[4] = new Plane { normal = new Vector3(0, 0, 1), dist = aabb.Max.Z };
            brush.planes[5] = new Plane { normal = new Vector3(0, 0, -1), dist = -aabb.Min.Z };
            brush.aabb = aabb;

            return brush;
        }

        private Plane MapPlaneFromPoints(Vector3 v1, Vector3 v2, Vector3 v3)
        {
            Vector3 v12, v23;
            // The normal is (v1 - v2) x (v3 - v2). Example with an identity transform and flat
            // height h: v1 (0,h,0), v2 (1,h,0) and v3 (0,h,1) give (-1,0,0) x (-1,0,1) = (0,1,0)
            // and dist h, so points above the surface count as outside.
            Vector3.Subtract(ref v1, ref v2, out v12);
            Vector3.Subtract(ref v3, ref v2, out v23);

            Vector3 normal;
            Vector3.Cross(ref v12, ref v23, out normal);
            normal.Normalize();

            float dist = Vector3.Dot(v1, normal);

            return new Plane { normal = normal, dist = dist };
        }

        /// <summary>
        /// Maps a grid column, a height value and a row to world space. The column becomes X and
        /// the row becomes Z before the transform is applied.
        /// </summary>
        public void GetPosition(int columnIndex, int rowIndex, float height, out Vector3 position)
        {
            Vector3 centerPosition;
            centerPosition.X = columnIndex;
            centerPosition.Y = height;
            centerPosition.Z = rowIndex;

            AffineTransform.Transform(ref centerPosition, ref worldTransform, out position);
        }
    }
}
