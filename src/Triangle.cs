/*
 * Models one draggable triangle piece that is lifted out of a drawer, resized and moved while
 * dragged, and placed on its target. Snap decisions go to one strategy object, picked in Awake
 * from the play settings. Drag callbacks pass through to the game and run a millisecond timer,
 * advanced in Update, that asks the game for a hint once per long drag. Mesh vertices are mapped
 * from the piece's canvas space to screen points through its rect transforms and the canvas
 * camera, then to world points through the game camera, so strategies can compare them with the
 * target mesh. SetMesh must run before the outline, scaling or coordinate methods, which read Mesh
 * and TargetMesh.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Vectrosity;

namespace CalleRio
{
    public class Triangle : Dragable, IDragable, IViewport
    {
        /// <summary>
        /// Pixels the piece is raised above the finger; Awake applies it only when dragging above
        /// the finger is enabled in the play settings.
        /// </summary>
        protected static readonly float DRAG_OFFSET = 100.0f;

        protected static readonly Color OUTLINE_COLOR = Util.HexToColor(0xd9d9d9);
        protected static readonly float OUTLINE_WIDTH = 0.03f;
        /// <summary>
        /// Milliseconds one drag must last before the game is asked for a hint.
        /// </summary>
        protected static readonly int HINT_TRIGGER_THRESHOLD = 4000;

        public bool DraggedOutsideDrawer { get; private set; }
        private ITriangleStrategy theStrategy;
        private RectTransform theRectTransform;
        private RectTransform theParentRectTransform;
        private readonly GameObject[] theWorldPoints = new GameObject[3];
        private VectorLine theOutline;
        private Canvas theGameCanvas;
        private Viewport theViewport;
        /// <summary>
        /// Set by Drop and never cleared in this class, so a placed piece stays placed; strategies
        /// check IsDropped before dropping again.
        /// </summary>
        protected bool theDroppedFlag = false;
        /// <summary>
        /// Elapsed drag time in milliseconds. The value -1 means stopped: Update stops counting and
        /// no hint can fire.
        /// </summary>
        private int theHintTriggerTimerInMs;
        private bool theHintTriggerDidTrigger = false;

        public int Index { get; private set; }
        public bool IsDropped => theDroppedFlag;
        public IGame Game;
        public GameObject MeshObject;
        public TextMeshProUGUI Label;
        public Mesh Mesh { get; private set; }
        public Camera GameCamera;
        public Camera CanvasCamera;
        public Mesh TargetMesh { get; private set; }
        /// <summary>
        /// Filled by PrepareWorldCoords with the three mesh vertices in the game camera's world
        /// space; the values are stale until that runs.
        /// </summary>
        public Vector3[] Vertices = { Vector3.zero, Vector3.zero, Vector3.zero };
        public CanvasScaler GameCanvasScaler { get; private set; }

        public void OnDrag(bool hasMoved)
        {
            Game?.OnDragTriangle(this, hasMoved);
            
            // After firing, the timer is set to -1, so the hint comes at most once per drag until
            // OnDragStart resets it to 0.
            if (theHintTriggerTimerInMs > HINT_TRIGGER_THRESHOLD) {
                theHintTriggerTimerInMs = -1;
                Game.OnHintTriangle(this);
            }
        }

        public void OnDragStart()
        {
            // Zero, not -1, makes Update start counting for this drag.
            theHintTriggerTimerInMs = 0;
            this.DraggedOutsideDrawer = false;
            Game?.OnDragTriangleStart(this);
        }

        public void OnDragEnd()
        {
            // Stopping the timer on release keeps a piece that is no longer held from triggering a
            // hint.
            theHintTriggerTimerInMs = -1;
            this.DraggedOutsideDrawer = false;
            Game?.OnDragTriangleEnd(this);
        }

        public void OnFOVChange(Camera camera, float lowestFOV, float highestFOV) {
            // Passes zoom changes to the strategy, which may re-fit the piece to the target size.
            theStrategy.OnFOVChange();
        }

        protected override void Awake()
        {
            base.Awake();

            // The strategy decides when a piece snaps. Drag snaps while moving, DragImproved needs
            // a short hold or a near release, and any other setting falls back to Drop, which
            // places on release over its place.
            switch (PlaySettings.SnapStyle) {
                case PlaySettings.TriangleSnapStyle.Drag:
                    theStrategy = new TriangleDragStrategy(this);
                    break;
                
                case PlaySettings.TriangleSnapStyle.DragImproved:
                    theStrategy = new TriangleDragImprovedStrategy(this);
                    break;
                
                default:
                    theStrategy = new TriangleDropStrategy(this);
                    break;
            }

            // Relies on the hierarchy: the grandparent holds the Canvas and CanvasScaler, and that
            // object's parent holds the Viewport.
            GameObject gameObject = transform.parent.parent.gameObject;
            theGameCanvas = gameObject.GetComponent<Canvas>();
            GameCanvasScaler = gameObject.GetComponent<CanvasScaler>();
            theRectTransform = GetComponent<RectTransform>();
            theParentRectTransform = transform.parent.GetComponent<RectTransform>();
            theViewport = gameObject.transform.parent.GetComponent<Viewport>();
            GetComponent<Dragable>().DragableObject = this;
            // The piece joins the viewport's delegates here; Clear removes it again.
            theViewport.ViewportDelegates.Add(this);

            // Dragging the triangle above is more convenient 
            if (PlaySettings.DragTriangleAboveFinger) {
                VerticalDragOffset = DRAG_OFFSET;
            }
        }

        private void Update() {
            if (theHintTriggerTimerInMs > -1) {
                // Seconds become whole milliseconds each frame, so fractions are dropped, e.g. a
                // 16.7 ms frame adds 16.
                theHintTriggerTimerInMs += (int)(Time.deltaTime * 1000);
            }
        }

        /// <summary>
        /// Scales the given mesh's vertices in place before storing it, e.g. scale 2 turns (0.5, 1,
        /// 0) into (1, 2, 0), then recalculates bounds to fit. The label is one-based, so index 0
        /// shows "1".
        /// </summary>
        public void SetMesh(Mesh mesh, Mesh targetMesh, int index, float scale)
        {
            TargetMesh = targetMesh;
            Index = index;
            
            Vector3[] vertices = mesh.vertices;

            for (int i = 0; i < vertices.Length; i++) {
                vertices[i] = vertices[i] * scale;
            }

            mesh.vertices = vertices;
            mesh.RecalculateBounds();

            MeshObject.GetComponent<MeshFilter>().mesh = mesh;
            Mesh = mesh;
            Label.SetText((index + 1).ToString());
            
            // Runs after Mesh is assigned, because the outline reads its colors and vertices.
            DrawOutlineIfNeeded();
        }

        private void DrawOutlineIfNeeded()
        {
            bool nightMode = Singleton<Toolbox>.Shared.Preferences.NightMode;
            Color backgroundColor = nightMode ? Util.HexToColor(0x0d171f) : Util.HexToColor(0xf3fbfc);
            // Only the first vertex color is compared. An outline is drawn when that color is
            // within 0.15 of the background for the current night mode setting.
            bool shouldUseOutline = Util.IsSimilarColor(Mesh.colors32[0], backgroundColor, 0.15f);
            
            if (shouldUseOutline) {
                // The first vertex is repeated at the end so the continuous line closes the
                // triangle.
                List<Vector2> vectorLinePoints = new List<Vector2>() {
                    new Vector2(Mesh.vertices[0].x, Mesh.vertices[0].y),
                    new Vector2(Mesh.vertices[1].x, Mesh.vertices[1].y),
                    new Vector2(Mesh.vertices[2].x, Mesh.vertices[2].y),
                    new Vector2(Mesh.vertices[0].x, Mesh.vertices[0].y)
                };
            
                VectorLine.SetCanvasCamera(CanvasCamera);
                theOutline = new VectorLine("Line_" + base.name, vectorLinePoints, OUTLINE_WIDTH, LineType.Continuous, Joins.Weld);
                theOutline.SetCanvas(theGameCanvas, true);
                theOutline.color = OUTLINE_COLOR;
                // The line follows the mesh object's transform, which is why LateUpdate redraws it
                // every frame as the piece moves or scales.
                theOutline.drawTransform = MeshObject.GetComponent<RectTransform>();
                theOutline.Draw();
            }
        }

        public void LateUpdate()
        {
            // We do this after update to make sure this is always up to date with triangle
            theOutline?.Draw();
        }

        public void Show(bool useDelay = false)
        {
            // Starts at zero scale with a transparent label, so the tweens below pop the piece in
            // over 0.25 s.
            MeshObject.transform.localScale = Vector3.zero;
            Color color = Label.color;
            color.a = 0;
            Label.color = color;

            var tm1 = MeshObject.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack);
            var tm2 = Label.DOFade(1.0f, 0.25f);
            
            if (useDelay) {
                // One random delay of 0.2 to 0.6 s is shared by both tweens, so the mesh and label
                // appear together while separate pieces are staggered.
                float delay = UnityEngine.Random.Range(0.2f, 0.6f);
                tm1.SetDelay(delay);
                tm2.SetDelay(delay);
            }
        }

        public void Pickup()
        {
            Label.gameObject.SetActive(false);
            // Enlarged by 20% while held; Release tweens the scale back to 1 if the piece was not
            // placed.
            MeshObject.transform.localScale *= 1.2f;
            Singleton<Toolbox>.Shared.Audio.PlayRandomSound(new [] {"poly_select_01", "poly_select_02", "poly_select_03"});
        }

        public void DidDragInsideViewport(bool hasMoved) {
            theStrategy.DidDragInsideViewport(hasMoved);
        }

        public virtual void SetDragOutsideDrawer()
        {
            // Runs once per drag, because OnDragStart and OnDragEnd reset the flag; later calls
            // while still outside the drawer do nothing.
            if (DraggedOutsideDrawer == false) {
                DraggedOutsideDrawer = true;
                theStrategy.SetDragOutsideDrawer();

                // We want the end-user to be able to see the shape while dragging, so we move it up
                Vector3 pos = theRectTransform.anchoredPosition3D;
                // Uses VerticalDragOffset, which Awake sets to DRAG_OFFSET only when dragging
                // above the finger is enabled.
                pos.y += this.VerticalDragOffset;
                theRectTransform.anchoredPosition3D = pos;

                // We don't want to overdo the vibrations, for now we'll just vibrate the first time
                // it is dragged outside the drawer.
                Singleton<Toolbox>.Shared.Vibration.Vibrate(1);
            }
        }

        public void Release()
        {
            // The strategy may call Drop here, so IsDropped is read afterwards. Only a piece left
            // unplaced gets its label back and returns to normal size.
            theStrategy.Release();

            if (!IsDropped) {
                Label.gameObject.SetActive(true);
                MeshObject.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutExpo);
                Singleton<Toolbox>.Shared.Audio.PlayRandomSound(new [] {"poly_drop_01", "poly_drop_02", "poly_drop_03"});
            }
        }

        public void Drop()
        {
            // The flag is set before the game is told, so the game and any later strategy call
            // already see the piece as dropped.
            theDroppedFlag = true;
            Game?.DropTriangle(this);
        }

        public void Clear() {
            // Null checks make repeated Clear calls do nothing.
            if (theOutline != null) {
                VectorLine.Destroy(ref theOutline);
                theOutline = null;
            }

            if (theViewport != null) {
                theViewport.ViewportDelegates.Remove(this);
            }
        }
        
        public void Shine(bool withSound = true) {
            // A random 0.2 to 0.85 s delay, so pieces told to shine together do not flash in
            // unison.
            this.DelayedCall(UnityEngine.Random.Range(0.2f, 0.85f), () => {
                if (withSound) {
                    Singleton<Toolbox>.Shared.Audio.PlaySound("poly_shine");
                }
                MeshObject.GetComponent<Animator>().SetTrigger("Shine");
            });
        }

        public void ScaleToTarget(bool animated) {
            PrepareWorldCoords();
            
            // Edge 0–1 of the target is compared with the same edge of the piece in world space.
            // Because Vertices already include the current mesh scale, the ratio is multiplied by
            // it. Example: target edge 2, current edge 1 at scale 1.2 gives 2.4.
            float distToTarget = Vector3.Distance(TargetMesh.vertices[0], TargetMesh.vertices[1]);
            float distCurrent = Vector3.Distance(Vertices[0], Vertices[1]);
            float scale = distToTarget / distCurrent * MeshObject.transform.localScale.x;

            if (animated) {
                MeshObject.transform.DOScale(scale, 0.3f).SetEase(Ease.OutCubic);
            } else {
                MeshObject.transform.localScale = new Vector3(scale, scale, scale);
            }
        }
        
        public void PrepareWorldCoords()
        {
            // Callers must run this before reading Vertices.
            Vertices[0] = VertexToWorldPoint(Mesh.vertices[0]);
            Vertices[1] = VertexToWorldPoint(Mesh.vertices[1]);
            Vertices[2] = VertexToWorldPoint(Mesh.vertices[2]);
        }

        public Vector3 VertexToScreenPoint(Vector3 vertex)
        {
            Vector3 s = Vector3.zero;
            // localPosition is at the pivot, so adding (0.5 - pivot) times the size moves to the
            // rect's center, e.g. pivot.x 0 and width 100 add 50.
            s.x = theRectTransform.localPosition.x + (0.5f - theRectTransform.pivot.x) * theRectTransform.rect.width;
            s.y = theRectTransform.localPosition.y + (0.5f - theRectTransform.pivot.y) * theRectTransform.rect.height;
            // Only the x scales are used, so uniform scaling of this transform and the mesh object
            // is assumed.
            s += vertex * transform.localScale.x * MeshObject.transform.localScale.x;
            Vector3 p = theParentRectTransform.TransformPoint(s);

            return CanvasCamera.WorldToScreenPoint(p);
        }

        private Vector3 VertexToWorldPoint(Vector3 vertex)
        {
            Vector3 screenPos = VertexToScreenPoint(vertex);
            // The depth is the camera's local z negated, so a camera at z = -10 projects the point
            // 10 units ahead of it.
            screenPos.z = -(GameCamera.transform.localPosition.z);
            return GameCamera.ScreenToWorldPoint(screenPos);
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            // After destruction, the Game calls guarded with ?. become no-ops.
            Game = null;
        }
    }
}
