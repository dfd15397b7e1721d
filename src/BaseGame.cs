/*
 * Runs one puzzle round. Initialize must run before Unity calls Start, because Start reads the
 * PuzzleData that Initialize loads from the "Outline" child. Initialize builds a wireframe line of
 * the target mesh and, for an unfinished puzzle, slides the line and pieces in while viewport
 * touch is locked. Triangles in the Drawer call back into this game when dragged, hinted or
 * dropped. Each drop records progress, refills the drawer, checks milestone feedback and then
 * checks completion. A first-time completion plays confetti, fades the line and awards gems.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using Vectrosity;

namespace CalleRio
{
    public class BaseGame : MonoBehaviour, IGame, IViewport
    {
        /// <summary>
        /// Used by both slide-in tweens in Initialize, so the line and the pieces arrive together.
        /// </summary>
        protected static readonly float SLIDE_IN_ANIM_DURATION = 1.5f;
        protected static readonly float SLIDE_OUT_ANIM_DURATION = 0.95f;

        public Material LineMaterial;
        public Texture LineTexture;
        public GameObject Background;
        public Camera Camera;
        public GameDrawer Drawer;
        public CanvasScaler CanvasScaler;
        public GameObject DropTriangleEffect;
        public GameObject HintTriangleEffect;
        public GameObject ConfettiEffect;
        public GameObject EnvironmentContainer;
        public GameObject PrefabGroundEnvironment;
        public GameObject PrefabAirEnvironment;
        public GameObject PrefabWaterEnvironment;

		public Viewport Viewport;
		public GameObject GemReward;
		public GameObject FeedbackTitle;
		public GameObject ResultTitle;
		public GameObject SunContainer;
		public Material GlowMaterial;
		public Material GlowMaterialDark;
		public HintPointer HintPointer;
		/// <summary>
		/// At most one hint mesh exists at a time: OnHintTriangle ignores requests while this is
		/// set, and OnDragTriangleEnd clears it.
		/// </summary>
		private GameObject theHintTriangle;
		/// <summary>
		/// Percentage as of the previous check, so each milestone fires only on the drop that
		/// crosses it.
		/// </summary>
		private float thePreviousPercentageCompleted;

		protected int theDropCount;
		/// <summary>
		/// Captured in Initialize before any play, so reopening an already finished puzzle shows
		/// the end state without paying the reward again.
		/// </summary>
		protected bool theCompletedBefore;
        protected PuzzleData theData;
        protected VectorLine theLine;
        protected GameObject theEnvironment;
        /// <summary>
        /// These two values are captured once in Start and are the reference that OnFOVChange
        /// scales the background against.
        /// </summary>
        private float theInitCameraFOV;
        private Vector2 theInitBackgroundScale;

        private void Start()
        {
            this.theInitCameraFOV = this.Camera.fieldOfView;
            this.theInitBackgroundScale = new Vector2(this.Background.transform.localScale.x, this.Background.transform.localScale.y);

            this.Viewport.Initialize(this.theData.TargetMesh.bounds, MeshData.GetSmallestTriangleRect(this.theData.TargetMesh));
            this.Viewport.ViewportDelegates.Add(this);
            // At this point the camera still has its initial FOV, so the ratio is 1 and the
            // background keeps its original scale.
            this.OnFOVChange(this.Camera, 0f, 0f); // Invoke after initializing viewport.

            // Filling is deferred to the end of the frame. Pieces stay untouchable until
            // OnInitializeComplete enables them, which happens only after the slide-in of an
            // unfinished puzzle. For a finished puzzle, the completion check here shows the end
            // state straight away.
            this.EndOfFrame(() =>
            {
                FillDrawer(true);
                DrawerTrianglesTouchable(false);
                CheckCompletion();
            });
        }

		public bool Initialize(PuzzleProperties props)
		{
            GameObject dataHolder = this.gameObject.FindChildByName("Outline");
            this.theData = dataHolder.GetComponent<PuzzleData>();

			// On a failed load, no line, environment or tween is created and the caller gets
			// false.
			if (this.theData.Load(props))
			{
				VectorLine.SetCamera3D(this.Camera);
				// Line width scales with the screen: a 1080-pixel-wide screen gives 5.4.
				// MakeWireframe then fills the discrete line with the mesh edges.
				this.theLine = new VectorLine("Line", new List<Vector3>(), Screen.width / 200.0f, LineType.Discrete);
				this.theLine.MakeWireframe(this.theData.TargetMesh);
				this.theLine.material = this.LineMaterial;
				this.theLine.texture = this.LineTexture;
				this.theLine.layer = LayerMask.NameToLayer("Game");
				this.theLine.color = Singleton<Toolbox>.Shared.Preferences.NightMode ? Util.HexToColor(0x92ABBE) : Util.HexToColor(0xB4AEA1);

                this.theCompletedBefore = this.theData.IsCompleted;
				this.thePreviousPercentageCompleted = this.theData.PercentageCompleted;
				
				if (this.theData.IsCompleted == false)
				{
					this.Viewport.HasTouchLock = true;
					// The start offset is 1.5 times the mesh width, for example width 4 gives 6.
					// This places the puzzle off to the right, and both tweens bring X back to 0.
					float offsetX = this.theData.TargetMesh.bounds.size.x;
					offsetX += offsetX * 0.5f;
					this.theLine.rectTransform.localPosition = new Vector3(offsetX, this.theLine.rectTransform.localPosition.y, this.theLine.rectTransform.localPosition.z);
					this.theData.transform.localPosition = new Vector3(offsetX, this.theData.transform.localPosition.y, this.theData.transform.localPosition.z);

					Tweener lineTween = this.theLine.rectTransform.DOLocalMoveX(0.0f, BaseGame.SLIDE_IN_ANIM_DURATION).SetEase(Ease.InOutExpo);
					
					Tweener gameTween = this.theData.transform.DOLocalMoveX(0.0f, BaseGame.SLIDE_IN_ANIM_DURATION).SetEase(Ease.InOutExpo);
					// Only the pieces' tween reports completion. Its duration and ease match the
					// line's, so both end at the same time.
					gameTween.OnComplete(this.OnInitializeComplete);
				}

				// Auto drawing keeps redrawing the line, so it follows the slide-in tween.
				this.theLine.Draw3DAuto();
				this.CreateEnvironment();
				Singleton<GamePreview>.Shared.ClearDiskCache(props);
				return true;
			}
			return false;
		}

        /// <summary>
        /// Hook for subclasses; the base game adds no environment.
        /// </summary>
        protected virtual void CreateEnvironment()
        {
        }

        /// <summary>
        /// Runs when the slide-in ends. It undoes the touch lock and the untouchable drawer set up
        /// during Initialize and Start.
        /// </summary>
        protected virtual void OnInitializeComplete()
        {
            DrawerTrianglesTouchable(true);
            this.Viewport.HasTouchLock = false;
        }
        
		/// <summary>
		/// Milestones are tested in else-if order, so a drop shows at most one message. The 10%
		/// milestone needs at least 15 pieces; the 30%, 70% and 90% ones need at least 40. For
		/// example, with 10 pieces, going from 45% to 55% skips the first two branches and shows
		/// progress_3.
		/// </summary>
		private void CheckProgressFeedback()
		{
			if (this.theData.IsCompleted == false)
			{
				string titleKey = null, feedbackKey = null;
				if (this.theData.TotalPieces >= 15 && this.thePreviousPercentageCompleted < 10.0f && this.theData.PercentageCompleted >= 10.0f)
				{
					titleKey = "puzzle_progress_1"; feedbackKey = "feedback_progress_1";
				}
				else if (this.theData.TotalPieces >= 40 && this.thePreviousPercentageCompleted < 30.0f && this.theData.PercentageCompleted >= 30.0f)
				{
					titleKey = "puzzle_progress_2"; feedbackKey = "feedback_progress_2";
				}
				else if (this.thePreviousPercentageCompleted < 50.0f && this.theData.PercentageCompleted >= 50.0f)
				{
					titleKey = "puzzle_progress_3"; feedbackKey = "feedback_progress_3";
				}
				else if (this.theData.TotalPieces >= 40 && this.thePreviousPercentageCompleted < 70.0f && this.theData.PercentageCompleted >= 70.0f)
				{
					titleKey = "puzzle_progress_4"; feedbackKey = "feedback_progress_4";
				}
				else if (this.theData.TotalPieces >= 40 && this.thePreviousPercentageCompleted < 90.0f && this.theData.PercentageCompleted >= 90.0f)
				{
					titleKey = "puzzle_progress_5"; feedbackKey = "feedback_progress_5";
				}
				if (titleKey != null)
				{
					this.FeedbackTitle.SetTMPComponentText(titleKey.Localized());
					this.transform.Find("UI").gameObject.GetComponent<Animator>().Play("GameUIShowFeedback", -1, 0.0f);
					if (feedbackKey != null) Singleton<Toolbox>.Shared.Audio.PlaySound(feedbackKey);
				}
				// Fires once when progress first rises above zero.
				if (thePreviousPercentageCompleted == 0.0f && this.theData.PercentageCompleted > 0.0f)
				{
					Singleton<Toolbox>.Shared.FirebaseManager.Analytics.FirstPiecePlaced(this.theData.GameId);
				}
				// Updated after the checks, so the next drop compares against this drop's result.
				thePreviousPercentageCompleted = this.theData.PercentageCompleted;
			}
		}

		/// <summary>
		/// Called from Start and after every drop; it does nothing until the data reports
		/// completion.
		/// </summary>
		protected virtual void CheckCompletion()
		{
			if (this.theData.IsCompleted == true)
			{
				this.Viewport.ShowEndResult();

                if ( this.theCompletedBefore == false )
				{
                    this.ConfettiEffect.GetComponent<ParticleSystem>().Play();
					// Fades only the line's alpha to 0 over 2 seconds, keeping its colour.
					DOTween.To(() => this.theLine.color, x => this.theLine.color = x, new Color(this.theLine.color.r, this.theLine.color.g, this.theLine.color.b, 0.0f), 2.0f);

					string[] resultsTextKeys = { "game_finish_title_1", "game_finish_title_2", "game_finish_title_3", "game_finish_title_4", "game_finish_title_5" };
					this.ResultTitle.SetTMPComponentText(resultsTextKeys[Random.Range(0, resultsTextKeys.Length)].Localized());

					// A subscription doubles the reward: 10 gems becomes 20.
					int gemsWon = this.theData.GemRewardAmount * (Singleton<Toolbox>.Shared.User.hasSubscription ? 2 : 1);
					Singleton<Toolbox>.Shared.User.ReceiveGems(gemsWon, true);

                    Singleton<Toolbox>.Shared.Vibration.Vibrate(2);
                    
                    Singleton<Toolbox>.Shared.Audio.PlaySound("object_complete_sequence");
					// The gem popup appears at 95% of the confetti duration, for example after 1.9
					// s for a 2 s effect.
					this.DelayedCall(this.ConfettiEffect.GetComponent<ParticleSystem>().main.duration * 0.95f, () =>
					{
						this.GemReward.SetActive(true);
						this.GemReward.FindChildByName("Label").SetTMPComponentText("+" + gemsWon);
						Singleton<Toolbox>.Shared.Audio.PlaySound("gain_diamonds_sequence");
					}, true);

                    Singleton<Toolbox>.Shared.FirebaseManager.Analytics.PuzzleCompleted(this.theData.GameId);
				}

				// Adds four glow copies of the "Progress" child, read from the array as (x, y)
				// pairs: (-w,-w), (w,-w), (w,w) and (-w,w). With TargetFOV 50, w is 0.035. Each
				// copy sits 0.01 further along z.
				float progressWidth = this.Viewport.TargetFOV * 0.0007f;
				float[] offsetPerPart = { -progressWidth, -progressWidth, progressWidth, -progressWidth, progressWidth, progressWidth, -progressWidth, progressWidth };
				for (int i = 0; i < offsetPerPart.Length; i += 2)
				{
					GameObject newProgressPart = Instantiate(this.theData.transform.Find("Progress").gameObject, this.theData.transform);
					newProgressPart.transform.localPosition = newProgressPart.transform.localPosition + new Vector3(offsetPerPart[i], offsetPerPart[i + 1], 0.01f);
					newProgressPart.GetComponent<MeshRenderer>().material = Singleton<Toolbox>.Shared.Preferences.NightMode ? this.GlowMaterialDark : this.GlowMaterial;
				}

				this.SunContainer.transform.localPosition = this.theData.TargetMesh.bounds.center + new Vector3(0.0f, 0.0f, 0.2f);
				// The sun scales with zoom: TargetFOV 22 gives a sun scale of 2 and a rays scale
				// of 4.
				float scaleFactor = this.Viewport.TargetFOV / 11 * 1.0f;
				Vector3 newScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
				this.SunContainer.transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
				(this.SunContainer.FindChildByName("Rays").transform).localScale = newScale * 2;
			}
		}

		/// <summary>
		/// Progress is recorded and the piece leaves the drawer before FillDrawer runs, so the
		/// refill sees the free slot and the feedback check sees the new percentage.
		/// </summary>
		public virtual void DropTriangle(Triangle triangle)
		{
			theDropCount++;
			this.ShowDropEffect(triangle);
			this.theData.AddProgressTriangle(triangle.Index);
			this.Drawer.RemoveTriangle(triangle);

			this.FillDrawer();
			CheckProgressFeedback();
			this.CheckCompletion();

            Singleton<Toolbox>.Shared.Vibration.Vibrate(1);
			Singleton<Toolbox>.Shared.Audio.PlayRandomSound(new string[] { "poly_place_01", "poly_place_02", "poly_place_03", "poly_place_04", "poly_place_05" });
		}

		/// <summary>
		/// Until the touch enters the viewport, the piece is treated as still in the drawer. After
		/// that, each update forwards the movement and lets the viewport auto-scroll from the touch
		/// position.
		/// </summary>
		public virtual void OnDragTriangle(Triangle triangle, bool hasMoved)
		{
			if (triangle.DraggedOutsideDrawer == false)
			{
				if (this.Viewport.IsTouchWithinViewport(triangle.TouchPosition))
				{
					triangle.SetDragOutsideDrawer();
				}
			}
			else
			{
				triangle.DidDragInsideViewport(hasMoved);
				this.Viewport.AutoScroll(triangle.TouchPosition);
			}
		}

		public virtual void OnDragTriangleStart(Triangle triangle)
		{
			triangle.Pickup();
		}

		public virtual void OnDragTriangleEnd(Triangle triangle)
		{
            triangle.Release();
			// Releasing a piece clears both the pointer target and any hint mesh.
			this.HintPointer.SetTarget(Vector3.zero);
			this.RemoveHintTriangle();
		}

		/// <summary>
		/// Acts only when hints are enabled and no hint is already shown.
		/// </summary>
		public virtual void OnHintTriangle(Triangle triangle)
		{
			if (Singleton<Toolbox>.Shared.Preferences.Hints && this.theHintTriangle == null)
			{
				RemoveHintTriangle();
				Singleton<Toolbox>.Shared.Audio.PlaySound("poly_hint");

				Color color = Util.HexToColor(Singleton<Toolbox>.Shared.Preferences.NightMode ? 0xF3FBFC : 0x3B3D45);
				Mesh mesh = PuzzleData.GetTriangleByIndex(this.theData.TargetMesh, triangle.Index);
				// The copied triangle mesh is re-origined, and the instance is placed at the
				// returned bounds centre.
				Bounds bounds = MeshData.ResetOrigin(mesh);
				MeshData.SetMeshColor(mesh, color);

				this.theHintTriangle = Instantiate(this.HintTriangleEffect, this.transform);
				this.theHintTriangle.transform.position = bounds.center;
				this.theHintTriangle.GetComponent<MeshFilter>().mesh = mesh;
				// The pointer is aimed at the triangle's incenter.
				this.HintPointer.SetTarget(this.theData.GetMeshData.Incenters[triangle.Index]);
			}
		}

		private void RemoveHintTriangle()
		{
			if (this.theHintTriangle != null)
			{
				Destroy(this.theHintTriangle);
				this.theHintTriangle = null;
			}
		}

        /// <summary>
        /// The background scales with zoom: an initial FOV of 60 and a current FOV of 30 halve it.
        /// Z is always set to 1.
        /// </summary>
        public virtual void OnFOVChange(Camera camera, float lowestFOV, float highestFOV)
        {
            float targetRatio = camera.fieldOfView / this.theInitCameraFOV;
            this.Background.transform.localScale = new Vector3(this.theInitBackgroundScale.x * targetRatio, this.theInitBackgroundScale.y * targetRatio, 1.0f);
        }

		/// <summary>
		/// Spawns a particle effect that emits from the shape of the placed triangle.
		/// </summary>
		private void ShowDropEffect(Triangle triangle)
        {
            ParticleSystem.ShapeModule shape = Instantiate(this.DropTriangleEffect, this.transform).GetComponent<ParticleSystem>().shape;
			shape.mesh = PuzzleData.GetTriangleByIndex(this.theData.TargetMesh, triangle.Index);
        }

		/// <summary>
		/// Walks offsets from 0, counting indices already in the drawer as filled and adding the
		/// missing ones. It stops when an index has no mesh, meaning no pieces are left, or when
		/// the drawer refuses a piece, meaning it is full. The first fill shines no pieces; later
		/// fills shine some.
		/// </summary>
		private void FillDrawer(bool firstStart = false)
		{
			int filledDrawers = 0;
			while (true)
			{
				int triangleIndex = this.theData.GetTriangleIndexByOffset(filledDrawers);

				if (this.Drawer.ContainsIndex(triangleIndex))
				{
					filledDrawers++;
				}
				else
				{
					Mesh localMesh = PuzzleData.GetTriangleByIndex(this.theData.TargetMesh, triangleIndex);
					if (localMesh == null) break;

					Mesh mesh = PuzzleData.GetTriangleByIndex(this.theData.TargetMesh, triangleIndex, true);
					Triangle triangle = this.Drawer.AddTriangle(mesh, localMesh, triangleIndex, firstStart);
					if (triangle == null) break;

					// The back-reference routes the triangle's drag, hint and drop callbacks to
					// this game.
					triangle.Game = this;
					filledDrawers++;
				}
			}

			if (firstStart)
			{
				this.Drawer.ShineAll(false);
			}
			else
			{
				this.Drawer.ShineSome(true);
			}
		}

		private void DrawerTrianglesTouchable(bool isTouchable)
		{
			// Toggles raycasting on the Image of every drawer child; each child needs an Image
			// component.
			foreach (Transform child in this.Drawer.transform) child.GetComponent<Image>().raycastTarget = isTouchable;
		}

        private void OnDestroy()
        {
            if (this.theLine != null)
            {
                // Releases the VectorLine created in Initialize; the line is null when loading
                // failed.
                VectorLine.Destroy(ref this.theLine);
                this.theLine = null;
            }
        }
    }
}
