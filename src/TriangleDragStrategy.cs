/*
 * Holds three snap policies behind one interface that a Triangle calls from its drag, release,
 * zoom and drawer events. The drag policy re-fits the piece to target size once it leaves the
 * drawer. It places the piece as soon as a moved drag brings its first vertex within a threshold
 * of the target's first vertex, measured in canvas units. The improved variant instead needs the
 * piece to stay within that threshold for a short unscaled time, or to be released within a wider
 * one. The drop policy does nothing during a drag; on release it places the piece if any vertex of
 * either triangle lies inside the other.
 */
using DG.Tweening;
using UnityEngine;

namespace CalleRio {
    public class TriangleDragImprovedStrategy : TriangleDragStrategy {
        /// <summary>
        /// Release floor in canvas units; Release uses the larger of this and one fifth of the
        /// piece size, looser than the drag threshold.
        /// </summary>
        protected const float MinimumReleaseSnapDistance = 20.0f;
        private const float HoldTimeBeforeDrop = 0.2f;

        /// <summary>
        /// Unscaled seconds spent continuously within snap distance; reset to 0 as soon as the
        /// piece leaves it.
        /// </summary>
        private float theTimeInsideSnapDistance = 0.0f;
        
        public TriangleDragImprovedStrategy(Triangle triangle) : base(triangle) {}

        public override void Release() {
            float dist = GetDistanceToTarget();
            // Example: a piece 150 units across gives max(20, 30) = 30, so releasing within 30
            // units places it.
            float minDist = Mathf.Max(MinimumReleaseSnapDistance, GetTriangleSize() / 5);

            if (!theTriangle.IsDropped && dist <= minDist) {
                theTriangle.Drop();
            }
        }

        public override void DidDragInsideViewport(bool hasMoved) {
            if (!theTriangle.IsDropped) {
                if (CanDropTriangle()) {
                    // Unscaled time keeps the 0.2 s hold independent of Time.timeScale. hasMoved
                    // is ignored, so holding still also counts.
                    theTimeInsideSnapDistance += Time.unscaledDeltaTime;
                } else {
                    theTimeInsideSnapDistance = 0.0f;
                }

                if (theTimeInsideSnapDistance >= HoldTimeBeforeDrop) {
                    theTriangle.Drop();
                }
            }
        }
    }

    public class TriangleDragStrategy : ITriangleStrategy {
        /// <summary>
        /// Floor of the drag snap threshold; CanDropTriangle uses max(10, size / 8), e.g. size 160
        /// gives 20.
        /// </summary>
        protected const float MinimumSnapDistance = 10.0f;

        protected readonly Triangle theTriangle;

        public TriangleDragStrategy(Triangle triangle) {
            theTriangle = triangle;
        }
        
        public void OnFOVChange() {
            // Re-fits without animation, and only while the piece is held outside the drawer, so
            // it tracks the zoom at once.
            if (theTriangle.IsDragging && theTriangle.DraggedOutsideDrawer) {
                theTriangle.ScaleToTarget(false);
            }
        }

        public void SetDragOutsideDrawer() {
            theTriangle.ScaleToTarget(true);
        }

        public virtual void Release() {
            // empty
        }
        
        protected float GetDistanceToTarget() {
            float canvasWidth = theTriangle.GameCanvasScaler.CanvasWidth();
            // Only the first vertex of each mesh is compared.
            Vector3 i = theTriangle.VertexToScreenPoint(theTriangle.Mesh.vertices[0]);
            Vector3 p = theTriangle.GameCamera.WorldToScreenPoint(theTriangle.TargetMesh.vertices[0]);
            
            // Convert from screen points to canvas points. We cannot use resolution because it might be
            // rendered at a different resolution.
            i.x = (i.x / Screen.width) * canvasWidth;
            // x is scaled by the canvas width and y by the reference height, giving distances in
            // canvas units that do not depend on screen resolution.
            i.y = (i.y / Screen.height) * theTriangle.GameCanvasScaler.referenceResolution.y;
            p.x = (p.x / Screen.width) * canvasWidth;
            p.y = (p.y / Screen.height) * theTriangle.GameCanvasScaler.referenceResolution.y;

            return Vector2.Distance(i, p);
        }
        
        protected float GetTriangleSize() {
            float canvasWidth = theTriangle.GameCanvasScaler.CanvasWidth();
            // The component-wise min and max of the vertices give the bounding box corners; the
            // size is the larger of its width and height in canvas units.
            Vector3 p1 = Vector3.Min(Vector3.Min(theTriangle.Mesh.vertices[0], theTriangle.Mesh.vertices[1]), theTriangle.Mesh.vertices[2]);
            Vector3 p2 = Vector3.Max(Vector3.Max(theTriangle.Mesh.vertices[0], theTriangle.Mesh.vertices[1]), theTriangle.Mesh.vertices[2]);
            Vector3 screen1 = theTriangle.VertexToScreenPoint(p1);
            Vector3 screen2 = theTriangle.VertexToScreenPoint(p2);
            float dx = (screen2.x - screen1.x) * canvasWidth / Screen.width;
            float dy = (screen2.y - screen1.y) * theTriangle.GameCanvasScaler.referenceResolution.y / Screen.height;

            return Mathf.Max(dx, dy);
        }

        public bool CanDropTriangle() {
            float dist = GetDistanceToTarget();
            float minDist = Mathf.Max(MinimumSnapDistance, GetTriangleSize() / 8);
            
            if (dist <= minDist) {
                return true;
            }

            return false;
        }

        public virtual void DidDragInsideViewport(bool hasMoved) {
            // Only frames where the piece moved can snap in this policy.
            if (hasMoved && !theTriangle.IsDropped) {
                if (CanDropTriangle()) {
                    theTriangle.Drop();
                }
            }
        }
    }

    public class TriangleDropStrategy : ITriangleStrategy {
        private readonly Triangle theTriangle;

        public TriangleDropStrategy(Triangle triangle) {
            theTriangle = triangle;
        }
        
        public void OnFOVChange() {
            // empty
        }

        public void SetDragOutsideDrawer() {
            // empty
        }
        
        public void Release() {
            if (!theTriangle.IsDropped && CanDropTriangle()) {
                theTriangle.Drop();
            }
        }
        
        public bool CanDropTriangle() {
            // Refreshes world coordinates, since the overlap tests read Vertices.
            theTriangle.PrepareWorldCoords();

            for (int i = 0; i < theTriangle.Vertices.Length; ++i) {
                // Target vertices are passed in the order 0, 2, 1 for the clockwise test.
                if (Math.IsPointInClockwiseTriangle(theTriangle.Vertices[i], theTriangle.TargetMesh.vertices[0], theTriangle.TargetMesh.vertices[2], theTriangle.TargetMesh.vertices[1])) {
                    return true;
                }
            }

            for (int i = 0; i < theTriangle.TargetMesh.vertices.Length; ++i) {
                // The second pass catches a piece that covers the target without any piece vertex
                // inside it. Triangles that overlap only by crossing edges, with no vertex inside
                // the other, return false.
                if (Math.IsPointInClockwiseTriangle(theTriangle.TargetMesh.vertices[i], theTriangle.Vertices[0], theTriangle.Vertices[2], theTriangle.Vertices[1])) {
                    return true;
                }
            }

            return false;
        }

        public void DidDragInsideViewport(bool hasMoved) {
            // empty
        }
    }

    public interface ITriangleStrategy {
        void OnFOVChange();
        void SetDragOutsideDrawer();
        void Release();
        bool CanDropTriangle();
        void DidDragInsideViewport(bool hasMoved);
    }
}
