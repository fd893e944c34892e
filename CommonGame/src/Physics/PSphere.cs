/*
 * Models a sphere of set radius and computes the axis-aligned box that covers it over a linear
 * sweep. GetSweptBoundingBox uses the position passed to it, not the field that RefreshBoxBrush
 * stores.
 */
using Bepu = BEPUutilities;
using BEPUphysics.BroadPhaseEntries.MobileCollidables;
using BEPUphysics.CollisionShapes.ConvexShapes;

namespace Common.Game.Physics {
    public class PSphere {
        float radius;
        Bepu.Vector3 position;
        public float Radius {
            set {
                radius=value;
            }
            get {
                return radius;
            }
        }
    
        public PSphere(float radius){
            this.radius = radius;
        }

        public void GetSweptBoundingBox(
            ref Bepu.Vector3 position,
            ref Bepu.Vector3 sweep,
            float margin,
            out Bepu.BoundingBox bbox) {
            // The box is grown by radius plus margin on every side, then each axis is extended on
            // the side the sweep points to. For example, position (0,0,0), radius 1, margin 0.1
            // and sweep (2,-1,0) give min (-1.1,-2.1,-1.1) and max (3.1,1.1,1.1).
            bbox.Min.X = position.X - radius - margin;
            bbox.Min.Y = position.Y - radius - margin;
            bbox.Min.Z = position.Z - radius - margin;
            
            bbox.Max.X = position.X + radius + margin;
            bbox.Max.Y = position.Y + radius + margin;
            bbox.Max.Z = position.Z + radius + margin;

            // A zero sweep component falls to the else branch and adds nothing.
            if (sweep.X > 0) {
                bbox.Max.X += sweep.X;
            } else {
                bbox.Min.X += sweep.X;
            }
            if (sweep.Y > 0) {
                bbox.Max.Y += sweep.Y;
            } else {
                bbox.Min.Y += sweep.Y;
            }
            if (sweep.Z > 0) {
                bbox.Max.Z += sweep.Z;
            } else {
                bbox.Min.Z += sweep.Z;
            }
        }
        
        public void RefreshBoxBrush(ref Bepu.Vector3 position) {
            this.position = position;
        }    
    }
}
