/*
 * Moves its GameObject along a chain of CameraPathPoint objects, stepping toward the current point
 * each frame and following nextPoint links to the end. Awake saves the starting pose and the first
 * point so Init can rewind to them, measure the route and start the PerformanceCounter on the same
 * GameObject. Update stops that counter when the chain ends, and calls Init again if loop is set.
 */
using UnityEngine;

using System;

using PerformanceCounter;

namespace EditorCameraAnimator {
    public class CameraMover : MonoBehaviour {
        public CameraPathPoint pathPoint;

        readonly Color gizmoPathLineColor = new Color(0f, 0f, 1f, 1f);

        /// <summary>
        /// Kept so Init can rewind pathPoint, which Update advances as each point is reached.
        /// </summary>
        private  CameraPathPoint startPathPoint;
        public  float moveSpeed;
        public  float rotationSpeed;
        public  bool loop;

        private Vector3 startPosition;
        private Quaternion startRotation;

        private double pathDistance;
        double completedDistance = 0;

        private void Awake() {
            startPosition = transform.position;
            startRotation = transform.rotation;
            startPathPoint = this.pathPoint;

            Init();

        }

        private void Init() {
            completedDistance = 0;

            // Pose and pathPoint must be restored before GetPathDistance, which measures from the
            // current position to the first point.
            transform.position = startPosition;
            transform.rotation = startRotation;
            pathPoint= startPathPoint;
            pathDistance = GetPathDistance();
            PerformanceCounter.PerformanceCounter counter = GetComponent<PerformanceCounter.PerformanceCounter>();
            counter.StartCounter();
        }

        private void Update() {
            // If path not present
            if (pathPoint == null) {
                return;
            }
            // moveSpeed is a distance per frame, not scaled by frame time; MoveTowards lands
            // exactly on the target once it is within one step.
            Vector3 nextPosition = Vector3.MoveTowards(transform.position, pathPoint.transform.position, moveSpeed);
            completedDistance += Vector3.Distance(transform.position , nextPosition);
            transform.position = nextPosition;

            transform.rotation = Quaternion.RotateTowards(transform.rotation, pathPoint.transform.rotation, rotationSpeed);

            // Advancing depends only on position, so the rotation may still be short of the
            // point's rotation when the next point is taken.
            if (transform.position.Equals(pathPoint.transform.position)) {
                pathPoint = pathPoint.nextPoint;

                if (pathPoint == null) {
                    PerformanceCounter.PerformanceCounter counter = GetComponent<PerformanceCounter.PerformanceCounter>();
                    counter.StopCounter();
                    if (loop) {
                        Init();
                    }
                }

            }
        }

        private float GetPathDistance() {
            return Vector3.Distance(transform.position, this.pathPoint.transform.position) + this.pathPoint.GetPathDistance();
        }

        void OnDrawGizmos() {
            if (pathPoint == null) {
                return;
            }


            Color initColor = Gizmos.color;
            Gizmos.color = gizmoPathLineColor;


            Gizmos.DrawLine(this.transform.TransformPoint(0.3f, 0, 0), pathPoint.transform.position);
            Gizmos.DrawLine(this.transform.TransformPoint(-0.3f, 0, 0), pathPoint.transform.position);
            Gizmos.DrawLine(this.transform.TransformPoint(0, 0.3f, 0), pathPoint.transform.position);
            Gizmos.DrawLine(this.transform.TransformPoint(0, -0.3f, 0), pathPoint.transform.position);

            Gizmos.color = initColor;
        }

        void OnGUI() {
            // Progress is completed distance over the measured route, truncated: 37.5 of a
            // 150-unit route gives 25%.
            GUI.Box(new Rect(10, 10, 200, 30), "Path Percent: " + (int)((completedDistance / pathDistance) *100) + "%");
        }

    }
}
