/*
 * Collects static boxes, one optional terrain, and lists of moving capsules and spheres, then
 * sweeps a capsule or sphere against all of them. Boxes become brushes held in a binary tree of
 * bounding boxes. Each new leaf is inserted beside the sibling whose box would grow least. Each
 * ConvexCast first writes the swept bounding box into a shared field, which TraceNode then reads
 * to prune the tree. It then tests terrain, tree and capsules in that order and appends every hit,
 * unsorted, to the caller's list. One PTracer is reused for every brush test.
 */
using System;
using System.Collections.Generic;

using BEPUutilities;

namespace Common.Game.Physics
{
    /// <summary>
    /// Index-based tree node: a leaf has left set to -1.
    /// </summary>
    public struct PhyNode
    {
        public int parent;
        public int left;
        public int right;
        public BoundingBox aabb;
        public int shape;

        public bool IsLeaf()
        {
            return left == -1;
        }
    }

    public class PhyScene
    {
        private const float DIST_EPSILON = 0.002f;

        class PNode
        {
            public PNode parent;
            public PNode left;
            public PNode right;

            public BoundingBox aabb;
            /// <summary>
            /// Height of the subtree below this node, 1 for a leaf. UpdateAABB sets it to the
            /// taller child's height plus one.
            /// </summary>
            public int height = 1;

            public Brush brush;

            public bool IsLeaf()
            {
                return left == null;
            }

            /// <summary>
            /// Links both children back to this node. The caller still has to call UpdateAABB so
            /// that aabb and height match the new children.
            /// </summary>
            public void SetBranch(PNode n0, PNode n1)
            {
                n0.parent = this;
                n1.parent = this;

                left = n0;
                right = n1;
            }

            public void UpdateAABB()
            {
                // A leaf keeps the box it was created with; only inner nodes recompute their box
                // from their children.
                if (!IsLeaf())
                {
                    BoundingBox.CreateMerged(ref left.aabb, ref right.aabb, out aabb);

                    height = Math.Max(left.height, right.height) + 1;
                }
                else
                {
                    height = 1;
                }
            }
        }

        private BoundingBox cachedBoundingBox = new BoundingBox();

        private PNode root;
        private PTerrain terrain;

        private List<PCapsule> capsules = new List<PCapsule>(64);
        private List<PSphere> spheres = new List<PSphere>(64);

        private int count;

        private PTracer tracer = new PTracer();

        public void Add(PhyBepuDesc[] descList)
        {
            foreach (var desc in descList)
            {
                switch (desc.type)
                {
                    // A second terrain entry replaces the first.
                    case BepuEntityType.Terrain:
                    {
                        terrain = new PTerrain(desc);
                        break;
                    }
                    case BepuEntityType.Box:
                    {
                        RigidTransform rigidTransform = new RigidTransform(desc.position, desc.orientation);
                        // Box sizes in the descriptor are full lengths, so they are halved here
                        // for the brush builder.
                        Brush brush = PBox.CreateBrushFromBox(desc.width * 0.5f, desc.height * 0.5f, desc.length * 0.5f, ref rigidTransform);
                        PNode node = new PNode { aabb = brush.aabb, brush = brush };

                        if (root == null)
                        {
                            root = node;
                        }
                        else
                        {
                            // InsertNode may replace root with a new inner node, which is why root
                            // is passed by ref.
                            InsertNode(node, ref root);
                        }
                        ++count;
                        break;
                    }
                    // Any other type ends the whole call, so descriptors after it in the array are
                    // not added.
                    default:
                        return;
                }
            }
        }

        public void AddCapsule(PCapsule capsule)
        {
            capsules.Add(capsule);
        }

        public void RemoveCapsule(PCapsule capsule)
        {
            capsules.Remove(capsule);
        }

        public void AddSphere(PSphere sphere)
        {
            spheres.Add(sphere);
        }

        public void RemoveSphere(PSphere sphere)
        {
            spheres.Remove(sphere);
        }

        public bool ConvexCast(PCapsule capsule, ref Vector3 startingPosition, ref Vector3 sweep, IList<RayHit> outputCastResults)
        {
            // cachedBoundingBox must be filled before TraceNode runs, because the tree walk reads
            // it for pruning. It is widened on every side by DIST_EPSILON.
            capsule.GetSweptBoundingBox(ref startingPosition, ref sweep, DIST_EPSILON, out cachedBoundingBox);

            bool hitShape = false;

            RayHit hit;
            bool hitBounds;

            // The tracer takes the half length of the inner segment. Example: HalfHeight 1 and
            // Radius 0.3 give 0.7, and 0.7 + 0.3 reaches back to 1 along Y.
            float capsuleHeight = capsule.HalfHeight - capsule.Radius;
            float capsuleWidth = capsule.Radius;

            if (terrain != null)
            {
                // Terrain is not checked against the swept box here; it picks its own cells near
                // the start.
                hitShape |= terrain.TraceCapsule(capsuleHeight, capsuleWidth, ref sweep, ref startingPosition, outputCastResults);
            }

            if (root != null && root.aabb.Intersects(cachedBoundingBox))
            {
                hitShape |= TraceNode(root, capsuleHeight, capsuleWidth, ref sweep, ref startingPosition, outputCastResults);
            }

            for (int i = 0; i < capsules.Count; i++)
            {
                // The caster itself is skipped by reference. Other capsules are tested at the
                // position set by their last RefreshBoxBrush call.
                capsules[i].brush.aabb.Intersects(ref cachedBoundingBox, out hitBounds);
                if (capsule != capsules[i] && hitBounds)
                {
                    if (tracer.TraceCapsuleThroughBrush(ref capsules[i].brush, capsuleHeight, capsuleWidth, ref startingPosition, ref sweep, out hit))
                    {
                        outputCastResults.Add(hit);
                        hitShape = true;
                    }
                }
            }

            return hitShape;
        }

        public bool ConvexCast(PSphere sphere, ref Vector3 startingPosition, ref Vector3 sweep, IList<RayHit> outputCastResults)
        {
            sphere.GetSweptBoundingBox(ref startingPosition, ref sweep, DIST_EPSILON, out cachedBoundingBox);

            bool hitShape = false;

            RayHit hit;
            bool hitBounds;

            float capsuleWidth = sphere.Radius;

            if (terrain != null)
            {
                // For terrain and boxes, a sphere is traced as a capsule with a zero-length
                // segment.
                hitShape |= terrain.TraceCapsule(0f, capsuleWidth, ref sweep, ref startingPosition, outputCastResults);
            }

            if (root != null && root.aabb.Intersects(cachedBoundingBox))
            {
                hitShape |= TraceNode(root, 0f, capsuleWidth, ref sweep, ref startingPosition, outputCastResults);
            }

            for (int i = 0; i < capsules.Count; i++)
            {
                capsules[i].brush.aabb.Intersects(ref cachedBoundingBox, out hitBounds);
                if (hitBounds)
                {
                    if (tracer.TraceCapsuleThroughBrush(ref capsules[i].brush, capsuleWidth, capsuleWidth, ref startingPosition, ref sweep, out hit))
                    {
                        outputCastResults.Add(hit);
                        hitShape = true;
                    }
                }
            }

            return hitShape;
        }

        private bool TraceNode(PNode node, float height, float width, ref Vector3 sweep, ref Vector3 startingPosition, IList<RayHit> outputCastResults)
        {
            // A leaf's brush is traced directly, because the caller has already checked the leaf's
            // box against cachedBoundingBox.
            if (node.IsLeaf())
            {
                RayHit hit;
                if (tracer.TraceCapsuleThroughBrush(ref node.brush, height, width, ref startingPosition, ref sweep, out hit))
                {
                    outputCastResults.Add(hit);
                    return true;
                }
            }
            else
            {
                bool hitShape = false;

                // Both children are visited when both overlap, so every intersecting brush is
                // tested, not only the nearest.
                if (node.left.aabb.Intersects(cachedBoundingBox))
                {
                    hitShape |= TraceNode(node.left, height, width, ref sweep, ref startingPosition, outputCastResults);
                }

                if (node.right.aabb.Intersects(cachedBoundingBox))
                {
                    hitShape |= TraceNode(node.right, height, width, ref sweep, ref startingPosition, outputCastResults);
                }

                return hitShape;
            }

            return false;
        }

        private void InsertNode(PNode node, ref PNode parent)
        {
            // A new inner node takes the leaf's place through the ref. It holds the new node on
            // the left and the old leaf on the right.
            if (parent.IsLeaf())
            {
                var newLeafParent = new PNode { parent = parent.parent };

                newLeafParent.SetBranch(node, parent);
                parent = newLeafParent;
            }
            else
            {
                var left = parent.left.aabb;
                var right = parent.right.aabb;

                var leftDiff = GetVolumeDiff(left, node.aabb);
                var rightDiff = GetVolumeDiff(right, node.aabb);

                // Ties go to the right child.
                if (leftDiff < rightDiff)
                {
                    InsertNode(node, ref parent.left);
                }
                else
                {
                    InsertNode(node, ref parent.right);
                }
            }

            // Runs after the recursion returns, so boxes and heights are refreshed from the
            // inserted leaf back up to the node first passed in.
            parent.UpdateAABB();
        }

        /// <summary>
        /// Returns how much aabb0 grows in volume if it must also enclose aabb1, which is 0 when
        /// aabb1 fits inside it. Example: a unit cube merged with a unit cube next to it along X
        /// becomes 2x1x1, a difference of 1.
        /// </summary>
        private float GetVolumeDiff(BoundingBox aabb0, BoundingBox aabb1)
        {
            BoundingBox merged = new BoundingBox();
            BoundingBox.CreateMerged(ref aabb0, ref aabb1, out merged);

            float vc = GetVolume(merged);
            float v0 = GetVolume(aabb0);

            return vc - v0;
        }

        private float GetVolume(BoundingBox aabb)
        {
            return (aabb.Max.X - aabb.Min.X) * (aabb.Max.Y - aabb.Min.Y) * (aabb.Max.Z - aabb.Min.Z);
        }
    }
}
