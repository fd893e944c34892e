/*
 * Marks one node of a singly linked camera route, where nextPoint names the following node and
 * null ends the chain. Gizmos show the node's facing and its link, and GetPathDistance sums the
 * straight segments from this node to the last one.
 */
using UnityEngine;

namespace EditorCameraAnimator {
    public class CameraPathPoint : MonoBehaviour {
        readonly Color gizmoSphereColor = new Color(1f, 0f, 0f, 0.6f);
        readonly Color gizmoPathDirectionColor = new Color(1f, 0f, 0f, 1f);
        readonly Color gizmoPathLineColor = new Color(0f, 1f, 0f, 1f);


        public CameraPathPoint nextPoint;

        void OnDrawGizmos() {
            Color initColor = Gizmos.color;

            Gizmos.color = gizmoPathDirectionColor;
            // A shaft along local forward (z) with two strokes back to x = ±0.5 draws an arrowhead
            // showing which way the node faces.
            Gizmos.DrawLine(this.transform.position, this.transform.TransformPoint(0, 0, 1f));
            Gizmos.DrawLine(this.transform.TransformPoint(0, 0, 1f), this.transform.TransformPoint(-0.5f,0,0.5f));
            Gizmos.DrawLine(this.transform.TransformPoint(0, 0, 1f), this.transform.TransformPoint(0.5f, 0, 0.5f));


            Gizmos.color = gizmoSphereColor;
            Gizmos.DrawSphere(this.transform.position, 2);

            if (nextPoint != null) {
                Gizmos.color = gizmoPathLineColor;

                // A centre line plus four lines from points offset 0.3 along local x and y make
                // the link to the next node stand out.
                Gizmos.DrawLine(this.transform.position, nextPoint.transform.position);
                Gizmos.DrawLine(this.transform.TransformPoint(0.3f, 0, 0), nextPoint.transform.position);
                Gizmos.DrawLine(this.transform.TransformPoint(-0.3f,0,0), nextPoint.transform.position);
                Gizmos.DrawLine(this.transform.TransformPoint(0,0.3f,0), nextPoint.transform.position);
                Gizmos.DrawLine(this.transform.TransformPoint(0, -0.3f, 0), nextPoint.transform.position);
            }

            Gizmos.color = initColor;
        }

        public float GetPathDistance() {
            if (this.nextPoint == null) {
                return 0f;
            }

            // Starts with the first segment, then adds each later one until a node has no
            // nextPoint: points at (0,0,0), (3,4,0) and (3,4,12) give 5 + 12 = 17.
            CameraPathPoint current = this.nextPoint;
            float distance = Vector3.Distance(this.transform.position, this.nextPoint.transform.position);

            while(current != null && current.nextPoint != null) {
                distance += Vector3.Distance(current.transform.position, current.nextPoint.transform.position);
                current = current.nextPoint;
            }

            return distance;
        }

    }
}
