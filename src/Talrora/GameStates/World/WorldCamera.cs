using System;
using Talrora.DebugConsole;
using Talrora.Managers;
using Talrora.Utils;

using UnityEngine;


namespace Talrora.GameStates.World
{
	public class WorldCamera : BaseCamera
	{
        private const float CURVE_SAMPLES = 100;

        /// <summary>
        /// Start sets this, so the last WorldCamera to start replaces any earlier one; nothing here
        /// clears it.
        /// </summary>
        public static WorldCamera ActiveInstance;

        [SerializeField]
		private CameraZoomController cameraZoomController;

		private TweenVector lookAtTween;

        private Rect screenRect;


        #region Start
		public override void Start()
		{
			base.Start();
            
            WorldCamera.ActiveInstance = this;

            // This creates the look-at tween and snaps to the origin, so UpdateTransform has a
            // value from the first frame.
            this.SetLookAtPosition(Vector3.zero, -1, false, false);

            // Bump divides by this size. It is captured once and not refreshed here after a
            // resolution change.
            this.screenRect = new Rect(0, 0, Screen.width, Screen.height);
		}
        #endregion


        #region Controller

        #region Camera Options
        public const string DEBUG_USE_OVERRIDES = "cameraUseOverrides";
        [SerializeField]
        [Tooltip("Flag to determine if this camera should use debug settings from the debug console.")]
        private bool useDebugSettings = true;
        /// <summary>
        /// Overrides apply only when the inspector flag is set, a console exists and the console
        /// flag is true. Each getter checks this before touching the console instance.
        /// </summary>
        public bool UseDebugSettings
        {
            get { return useDebugSettings && DebugConsole.DebugConsole.Instance != null && DebugConsole.DebugConsole.Instance.GetConsoleBool(DEBUG_USE_OVERRIDES, false); }
        }
        
        
        public const string DEBUG_USE_ORTHO = "cameraUseOrtho";
        [SerializeField]
        [Tooltip("Should the camera be orthographic")]
        private bool useOrthographic;
        private bool UseOrthographic
        {
            get { return (this.UseDebugSettings) ? DebugConsole.DebugConsole.Instance.GetConsoleBool(WorldCamera.DEBUG_USE_ORTHO, this.useOrthographic) : this.useOrthographic; }
        }


        public const string DEBUG_NEAR_CLIP = "cameraNearClipPlane";
        [SerializeField]
        [Tooltip("The near clip plane for the camera")]
        private float nearClipPlane = 0.3f;
        public float NearClipPlane
        {
            get { return (this.UseDebugSettings) ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(WorldCamera.DEBUG_NEAR_CLIP, this.nearClipPlane) : this.nearClipPlane; }
        }


        public const string DEBUG_DEFAULT_TWEEN_DUR = "cameraDefaultTweenDuration";
        [SerializeField]
        [Tooltip("Default duration of time that the camera will take to move.")]
        private float defaultTweenDuration = 0.1f;
        public float DefaultTweenDuration
        {
            get { return (this.UseDebugSettings) ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(WorldCamera.DEBUG_DEFAULT_TWEEN_DUR, this.defaultTweenDuration) : this.defaultTweenDuration; }
        }
        

        public const string DEBUG_MAX_BUMP_SPEED = "cameraMaxBumpSpeed";
        [SerializeField]
        [Tooltip("Maximum speed at which the camera will move when being bumped by dragging an object.")]
        private float maxBumpSpeed = 1.0f;
        /// <summary>
        /// Bump zones as fractions of screen width: a drag left of 30% or right of 70% moves the
        /// camera.
        /// </summary>
        private RangeAttribute horizontalBumpExents = new RangeAttribute(0.3f, 0.7f);
        /// <summary>
        /// Bump zones as fractions of screen height: below 20% or above 70%.
        /// </summary>
        private RangeAttribute verticalBumpExents = new RangeAttribute(0.2f, 0.7f);
        public float MaxBumpSpeed
        {
            get { return (this.UseDebugSettings) ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(WorldCamera.DEBUG_MAX_BUMP_SPEED, this.maxBumpSpeed) : this.maxBumpSpeed; }
        }


        public const string DEBUG_MAX_FOCUS_DURATION = "cameraMaxFocusTweenDuration";
        [SerializeField]
        [Tooltip("Maximum time in seconds that it can take to focus on an object")]
        private float maxFocusTweenDuration =  0.5f;
        public float MaxFocusTweenDuration
        {
            get { return (this.UseDebugSettings) ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(WorldCamera.DEBUG_MAX_FOCUS_DURATION, this.maxFocusTweenDuration) : this.maxFocusTweenDuration; }
        }


        public const string DEBUG_INTRO_START_DIST = "camearIntroStartDist";
        [SerializeField]
        [Tooltip("Distance of the camera when the game intro starts")]
        private float introStartDist = 1f;
        public float IntroStartDist
        {
            get { return (this.UseDebugSettings) ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(WorldCamera.DEBUG_INTRO_START_DIST, this.introStartDist) : this.introStartDist; }
        }

        public const string DEBUG_INTRO_END_DIST = "camearIntroEndDist";
        [SerializeField]
        [Tooltip("Distance of the camera when the game intro ends")]
        private float introEndDist = 0.5f;
        public float IntroEndDist
        {
            get { return (this.UseDebugSettings) ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(WorldCamera.DEBUG_INTRO_END_DIST, this.introEndDist) : this.introEndDist; }
        }


        public const string DEBUG_DRAG_ANGLE_CUTOFF = "cameraDragAngleCutoff";
        [Header("Drag")]
        [SerializeField]
        [Tooltip("Scalar for drag speed.")]
        private float dragAngleCutoff = 30;
        public float DragAngleCutoff
        {
            get { return this.UseDebugSettings ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(WorldCamera.DEBUG_DRAG_ANGLE_CUTOFF, this.dragAngleCutoff) : this.dragAngleCutoff; }
        }

        public const string DEBUG_DRAG_FRICTION = "cameraDragFriction";
        [SerializeField]
        [Tooltip("The amount by which the camera slows down when a drag ends.")]
        private float dragFriction = 0.65f;
        public float DragFriction
        {
            get { return (this.UseDebugSettings) ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(WorldCamera.DEBUG_DRAG_FRICTION, this.dragFriction) : this.dragFriction; }
        }
        
        public const string DEBUG_DRAG_FLING_TIME_MOD = "cameraDragFlingTimeMod";
        [SerializeField]
        [Tooltip("Scalar for the time of the fling tween.")]
        private float dragFlingTimeMod = 0.1f;
        public float DragFlingTimeMod
        {
            get { return (this.UseDebugSettings) ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(WorldCamera.DEBUG_DRAG_FLING_TIME_MOD, this.dragFlingTimeMod) : this.dragFlingTimeMod; }
        }

        public const string DEBUG_MIN_DRAG_FLING_TIME = "cameraMinDragFlingTime";
        [SerializeField]
        [Tooltip("The slowest time the fling tween can take.")]
        private float minDragFlingTime = 0.3f;
        public float MinDragFlingTime
        {
            get { return (this.UseDebugSettings) ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(WorldCamera.DEBUG_MIN_DRAG_FLING_TIME, this.minDragFlingTime) : this.minDragFlingTime; }
        }
        

        public const string DEBUG_PINCH_FRICTION = "cameraPinchFriction";
        [Header("Pinch")]
        [SerializeField]
        [Tooltip("The amount by which the camera slows down when a pinch ends.")]
        private float pinchFriction = 0.65f;
        public float PinchFriction
        {
            get { return (this.UseDebugSettings) ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(WorldCamera.DEBUG_PINCH_FRICTION, this.pinchFriction) : this.pinchFriction; }
        }

        public const string DEBUG_PINCH_ZOOM_SPEED = "cameraPinchZoomSpeed";
        [SerializeField]
        [Tooltip("Scales pinch zoom.")]
        private float pinchZoomSpeed = 5;
        public float PinchZoomSpeed
        {
            get { return (this.UseDebugSettings) ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(WorldCamera.DEBUG_PINCH_ZOOM_SPEED, this.pinchZoomSpeed) : this.pinchZoomSpeed; }
        }
        
        public const string DEBUG_PINCH_FLING_TIME_MOD = "cameraPinchFlingTimeMod";
        [SerializeField]
        [Tooltip("Scalar for the time of the pinch fling tween.")]
        private float pinchFlingTimeMod = 1.0f;
        public float PinchFlingTimeMod
        {
            get { return (this.UseDebugSettings) ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(WorldCamera.DEBUG_PINCH_FLING_TIME_MOD, this.pinchFlingTimeMod) : this.pinchFlingTimeMod; }
        }


        public const string DEBUG_PINCH_COMPLETE_DELAY = "cameraPinchCompleteDelay";
        [SerializeField]
        [Tooltip("Amount of time after a pinch stop that the game will do a pinch fling vs a drag fling.")]
        private float pinchCompleteDelay = 0.5f;
        public float PinchCompleteDelay
        {
            get { return (this.UseDebugSettings) ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(WorldCamera.DEBUG_PINCH_COMPLETE_DELAY, this.pinchCompleteDelay) : this.pinchCompleteDelay; }
        }


        #region Bounds

        [Header("Bounds elasticity")]
        [SerializeField]
        [Tooltip("The furthest the camera can go past the bounds when dragging.")]
        private float maxElasticDistance = 5;
        /// <summary>
        /// Elastic settings have no console override.
        /// </summary>
        public float MaxElasticDistance
        {
            get { return this.maxElasticDistance; }
        }
        
        [SerializeField]
        [Tooltip("The time the camera will take to return to the bounds at max distance.")]
        private float elasticSnapTime = 0.3f;
        public float ElasticSnapTime
        {
            get { return this.elasticSnapTime; }
        }


        public const string DEBUG_LEFT_OFFSET = "cameraLeftOffset";
        /// <summary>
        /// Positive offsets enlarge the world bounds on that side. See GetWorldBounds.
        /// </summary>
        [Header("Camera bounds offsets (positive = away from center)")]
        [SerializeField]
        [Tooltip("left offset.")]
        private float leftOffset = 0;
        public float LeftOffset
        {
            get { return (this.UseDebugSettings) ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(WorldCamera.DEBUG_LEFT_OFFSET, this.leftOffset) : this.leftOffset; }
        }

        public const string DEBUG_TOP_OFFSET = "cameraTopOffset";
        [SerializeField]
        [Tooltip("top offset.")]
        private float topOffset = 0;
        public float TopOffset
        {
            get { return (this.UseDebugSettings) ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(WorldCamera.DEBUG_TOP_OFFSET, this.topOffset) : this.topOffset; }
        }

        public const string DEBUG_RIGHT_OFFSET = "cameraRightOffset";
        [SerializeField]
        [Tooltip("right offset.")]
        private float rightOffset = 0;
        public float RightOffset
        {
            get { return (this.UseDebugSettings) ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(WorldCamera.DEBUG_RIGHT_OFFSET, this.rightOffset) : this.rightOffset; }
        }

        public const string DEBUG_BOTTOM_OFFSET = "cameraBottomOffset";
        [SerializeField]
        [Tooltip("bottom offset.")]
        private float bottomOffset = 0;
        public float BottomOffset
        {
            get { return (this.UseDebugSettings) ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(WorldCamera.DEBUG_BOTTOM_OFFSET, this.bottomOffset) : this.bottomOffset; }
        }

        #endregion

        #endregion


        #region Update
        public override void Update()
		{
			// Check if we are currently following a game object.  Move the target each frame to match the position
			if (this.followGameObject != null)
			{
				// We are currently following a game object, update the target position to that of the game object
                this.FocusOnTarget(this.followGameObject, -1, -1);
            }
            if (this.Camera.orthographic != this.UseOrthographic)
                this.Camera.orthographic = this.UseOrthographic;

            this.UpdateTransform();
		}

        public void UpdateTransform()
        {
            // This does nothing until a look-at tween exists.
            if (this.lookAtTween == null)
                return;
            this.cachedTransform.position = this.lookAtTween.Value;
            // The near clip is assigned only on change; the value can come from the console.
            if (this.Camera.nearClipPlane != NearClipPlane)
            {
                this.Camera.nearClipPlane = NearClipPlane;
            }
            // Zoom distance is updated after the position so the zoom controller sees this frame's
            // pivot.
            this.cameraZoomController.UpdateDistance();
        }
		#endregion


		#region Raycast
		/// <summary>
		/// Raycast from screen position into the world.  
		/// </summary>
		public override Vector3 Raycast(Vector2 screenPosition, Vector3 defaultPosition, float distanceForCast = -1)
		{			
			// Raycast can cast from another zoom distance: it moves the zoom there, builds the
			// ray, then restores the old distance with no tween. The ray is taken before the
			// restore, so it reflects the temporary distance.
			float oldDistance = this.cameraZoomController.T;
			
			// Change our distance, if need be
			if (distanceForCast != -1)
				this.cameraZoomController.UpdateTransform(distanceForCast, 0);
			
			// Create the plane to raycast against.  Which is the platform we're currently on
			Plane raycastPlane = new Plane(Vector3.up, transform.position);
			
			// We have to ray cast the world before we can get the level
			Ray ray = Camera.ScreenPointToRay(screenPosition);

			// Reset the distance, if need be
			if (distanceForCast != -1)
				this.cameraZoomController.UpdateTransform(oldDistance, 0);

            float enter;
            // A ray parallel to the ground plane or pointing away from it has no hit, so the
            // caller's default is returned.
            if (!raycastPlane.Raycast(ray, out enter))
            {
                return defaultPosition;
            }

			return ray.origin + ray.direction * enter;
		}
		#endregion


		#region Set Camera Distance
		/// <summary>
		/// Sets the distance from the camera to the look at position. 
		/// </summary>
		/// <param name='targetDistance'>
		/// Normalized distance (0 is the closest distance to the playground, 1 is close as we can get to the player)
		/// </param>
		/// <param name='duration'>
		/// Duration in seconds to change from the existing distance to the new distance
		/// </param>
		public override void SetCameraDistance(float targetDistance, float duration, bool clampToScroll = false, bool rubberbandOnComplete = false)
		{
            // The normalised distance is kept within 0..1.
            if (targetDistance != Mathf.Clamp01(targetDistance))
            {
                targetDistance = Mathf.Clamp01(targetDistance);
            }

            this.cameraZoomController.SetT(targetDistance, duration, clampToScroll, rubberbandOnComplete);
		}
		#endregion


		#region Set Focus Target
		/// <summary>
		/// Focuses the camera on a target position in the world.
		/// </summary>
		/// <param name='position'>
		/// Position to focus the camera on, this will be the position that the camera sphere orbits around
		/// </param>
		/// <param name='duration'>
		/// Duration in seconds for the tween to take from the current position to the new one
		/// </param>
		/// <param name='setStart'>
		/// If true, this will negate the duration of the tween by moving the camera directly to the appropriate position in one frame
		/// </param>
		/// <param name='isDrag'>
		/// Determines if this is coming from a drag or not (to handle elastic)
		/// </param>
		/// <param name='easeDelegate'>
		/// Function that controls the easing of the tween, defaults to EaseOutQuad
		/// </param>
        public void SetLookAtPosition(Vector3 position, float duration = -1, bool setStart = false, bool isDrag = false, TweenValue<Vector3>.EaseFunctionDelegate easeDelegate = null)
		{
			// Check if the look at tween has been created
			if (this.lookAtTween == null)
                this.lookAtTween = new TweenVector();

            // A duration of about zero snaps at once instead of starting a zero-length tween.
            if (!setStart && Mathf.Approximately(duration, 0f))
                setStart = true;

            // -1 means snap immediately; the tween duration is forced to 0.
            if (duration == -1)
            {
                setStart = true;
                duration = 0;
            }

			// Check if the ease function delegate is null, setting default to EaseOutQuad
            if (easeDelegate == null)
                easeDelegate = this.lookAtTween.EaseOutQuad;

			// A drag may overshoot the bounds by MaxElasticDistance. Any other move still gets a
			// one-unit margin, unlike ClampPointToBounds' own default of 0.
			float offsetMod = isDrag ? this.MaxElasticDistance : 1.0f;
            position = this.ClampPointToBounds(position, offsetMod);

			// Set the duration
            this.lookAtTween.Duration = duration;
            this.lookAtTween.EaseFunction = easeDelegate;
            this.lookAtTween.SetEndValue(position, setStart);
            this.UpdateTransform();
        }


        /// <summary>
        /// Clamps a point to the camera bounds.
        /// </summary>
        public Vector3 ClampPointToBounds(Vector3 point, float offsetMod = 0f, bool useClosestPoint = false)
        {
            Bounds bounds = this.GetWorldBounds(offsetMod);

            // Points already inside come back unchanged. With useClosestPoint, each axis is
            // clamped to the nearest face.
            if (bounds.Contains(point))
                return point;
            else if (useClosestPoint)
                return bounds.ClosestPoint(point);

            float enter;
            Ray ray = new Ray(Vector3.zero, -1 * point);
            bounds.IntersectRay(ray, out enter);
            return ray.GetPoint(enter);
        }


        /// <summary>
        /// Returns whether the point is within the camera's bounds
        /// </summary>
        public bool IsPointInBounds(Vector3 point, float offsetMod = 0f)
        {
            Bounds bounds = this.GetWorldBounds(offsetMod);
            return bounds.Contains(point);
        }


        /// <summary>
        /// Returns the world bounds of the world, taking into account this camera's offsets
        /// </summary>
        private Bounds GetWorldBounds(float offsetMod = 0f)
        {
            Rect wSize;
            if (WorldManager.CurrentWorld != null)
                wSize = WorldManager.CurrentWorld.WorldSize;
            else
            {
                float dim = 500;
                float halfDim = dim * 0.5f;
                // The fallback is a 500 by 500 area centred on the origin, built with a negative
                // height, so yMin is 250 (the top edge) and yMax is -250 (the bottom edge).
                wSize = new Rect(-halfDim, halfDim, dim, -dim);
            }

            // Each edge moves outward by its offset plus offsetMod. The y-edge signs only widen
            // the area because the rect's height is negative. With the fallback, zero offsets and
            // offsetMod 1, x runs from -251 to 251 and y from 251 down to -251.
            wSize.xMin -= this.LeftOffset + offsetMod;
            wSize.xMax += this.RightOffset + offsetMod;
            wSize.yMax -= this.BottomOffset + offsetMod;
            wSize.yMin += this.TopOffset + offsetMod;
            // Rect y maps to world z, and its negative size is negated. World height is fixed at
            // 10 around y = 0, so a point more than 5 units above or below the ground fails
            // Contains.
            return new Bounds(new Vector3(wSize.center.x, 0, wSize.center.y), new Vector3(wSize.size.x, 10, -wSize.size.y));
        }
		#endregion


		#region Distance To Scroll Snapping
		/// <summary>
		/// Snaps the camera distance to scroll.
		/// </summary>
		public void SnapDistanceToScroll()
		{
			this.cameraZoomController.SnapToScroll();
		}
		#endregion
        #endregion


        #region Public Properties

        #region Look At Position
        public Vector3 LookAtPosition
        {
            get
            {
                // This reads the tween directly, so it needs Start or SetLookAtPosition to have
                // created it first.
                return this.lookAtTween.Value;
            }
            set
            {
                // Assignment tweens over DefaultTweenDuration with the non-drag bounds margin.
                this.SetLookAtPosition(value, this.DefaultTweenDuration, false, false);
            }
        }
        #endregion


		#region Distance
        public override float Distance
        {
            get
            {
				return this.cameraZoomController.T;
            }
            set
            {
                // Assignment clamps to 0..1 and tweens over DefaultTweenDuration.
                this.SetCameraDistance(value, this.DefaultTweenDuration);
            }
        }
		#endregion


        #region Jiggle Amount
        public float JiggleAmount
        {
            get { return this.cameraZoomController.JiggleAmount; }
        }
        #endregion


        public TweenValue<Vector3>.EaseFunctionDelegate EastOutQrt
        {
			get 
			{ 
				// The tween is created lazily, so this delegate can be fetched before Start.
				if (this.lookAtTween == null)
					this.lookAtTween = new TweenVector();
				return this.lookAtTween.EastOutQrt;
			}
        }
        #endregion


        #region Bump
        /// <summary>
        /// Moves the camera if a dragged object is near the edge of the screen.
        /// Uses MaxBumpSpeed to set the maximum bump speed; the camera moves faster when zoomed out.
        /// </summary>
        public bool Bump(Vector2 screenPosition)
        {
            // Screen position is normalised to 0..1 using the size captured in Start.
            float horizontalScreenPos = screenPosition.x / this.screenRect.xMax;
            float verticalScreenPos = screenPosition.y / this.screenRect.yMax;

            float horizontalMult = 0;
            float verticalMult = 0;

            if (horizontalScreenPos <= this.horizontalBumpExents.min)
            {
                // The left-edge factor ramps from 0 at 30% of the width to 1 at the edge. At 15%
                // it is InverseLerp(0.7, 1, 0.85) = 0.5.
                horizontalMult = Mathf.InverseLerp(1 - this.horizontalBumpExents.min, 1f, 1 - horizontalScreenPos);
            }
            else if (horizontalScreenPos >= this.horizontalBumpExents.max)
            {
                // The right side is negative, so it pushes the opposite way. At 85% the factor is
                // -0.5.
                horizontalMult = -Mathf.InverseLerp(this.horizontalBumpExents.max, 1f, horizontalScreenPos);
            }

            if (verticalScreenPos <= this.verticalBumpExents.min)
            {
                // The bottom band starts at 20%, so at 10% height the factor is InverseLerp(0.8,
                // 1, 0.9) = 0.5.
                verticalMult = Mathf.InverseLerp(1 - this.verticalBumpExents.min, 1f, 1 - verticalScreenPos);
            }
            else if (verticalScreenPos >= this.verticalBumpExents.max)
            {
                verticalMult = -Mathf.InverseLerp(this.verticalBumpExents.max, 1f, verticalScreenPos);
            }

            if (horizontalMult != 0 || verticalMult != 0)
            {
                float halfMax = this.MaxBumpSpeed * 0.5f;
                // Speed ranges from half of MaxBumpSpeed at Distance 1 to the full value at
                // Distance 0. With MaxBumpSpeed 1 these are 0.5 and 1.0.
                float bumpMod = halfMax + (halfMax * (1 - this.Distance));
                Vector3 forward = this.cam.transform.forward;
                // Forward is flattened so a vertical bump slides across the ground whatever the
                // pitch.
                forward.y = 0;
                forward.Normalize();

                Vector3 desiredLookAt = this.LookAtPosition + (horizontalMult * bumpMod * -this.cachedTransform.right) +
                    (verticalMult * bumpMod * -forward);

                // Going through the property applies the default tween and the non-drag bounds
                // margin.
                this.LookAtPosition = desiredLookAt;
                return true;
            }
            return false;
        }
        #endregion


        #region Follow Target Functions
        public override void FollowTarget(GameObject targetGameObject, float followDistance = -1, float timeToReachTarget = -1)
        {
            base.FollowTarget(targetGameObject, followDistance, timeToReachTarget);

            // -1 keeps the current zoom; any other value tweens to it over the default duration.
            if (!Mathf.Approximately(followDistance, -1))
            {
                this.Distance = followDistance;
            }
        }
        #endregion


        #region Focus On Target
        /// <summary>
        /// Focuses the camera to an worldspace position.
        /// </summary>
        /// <param name='targetWorldPosition'>
        /// World position for the camera to focus.
        /// </param>
        /// <param name='targetDistance'>
        /// The Distance from the target that the camera should be focused.  If this is -1, the sphere will remain at its current distance
        /// </param>
        /// <param name='duration'>
        /// The amount of time it takes to reach the target position
        /// </param>
        public override void FocusOnTarget(Vector3 targetWorldPosition, float targetDistance = -1, float duration = -1.0f)
        {
            // Here -1 means MaxFocusTweenDuration, not a snap as in SetLookAtPosition.
            if (Mathf.Approximately(duration, -1))
                duration = this.MaxFocusTweenDuration;

            // -1 leaves the zoom unchanged. The zoom shares the move's duration, so both finish
            // together.
            if (!Mathf.Approximately(targetDistance, -1))
                this.SetCameraDistance(targetDistance, duration);

            this.SetLookAtPosition(targetWorldPosition, duration);
        }
        #endregion


        #region Reposition For UI Overlay
        public override void RepositionForUIOverlay(Vector3 worldTarget, UIWidget overlayWidget, float duration = -1f, float cameraDistance = -1)
        {
            Vector3 offset = base.GetDistanceBetweenCameraAndOverlayTarget(worldTarget, overlayWidget, cameraDistance);
            // A duration of -1 passes through unchanged, so SetLookAtPosition snaps.
            this.SetLookAtPosition(this.LookAtPosition + offset, duration);
        }
        #endregion


        #region Copy From
        public override void CopyFrom(BaseCamera other, BaseCamera stayWithinBoundsCamera)
        {
            this.CachedTransform.position = other.CachedTransform.position;
            this.Camera.transform.position = other.Camera.transform.position;
            // Only the pitch is copied. Yaw and roll are zeroed because the rig, not the camera,
            // carries heading.
            this.Camera.transform.localRotation = Quaternion.Euler(new Vector3(other.Camera.transform.localEulerAngles.x, 0, 0));
            this.Camera.fieldOfView = other.Camera.fieldOfView;
            
            Vector3 originalPos = this.Camera.transform.position;
            // Zeroing the camera's local x moves its world position. The rig is then shifted back
            // by that change, so the camera ends where the copy put it.
            this.Camera.transform.localPosition = new Vector3(0, this.Camera.transform.localPosition.y, this.Camera.transform.localPosition.z);
            Vector3 heightDiff = this.Camera.transform.position - originalPos;
            this.CachedTransform.position = this.CachedTransform.position - heightDiff;
            
            float pitch = this.Camera.transform.localEulerAngles.x;
            float minCameraMults = this.cameraZoomController.ScrollMin;
            float maxCameraMults = this.cameraZoomController.ScrollMax;
            float increment = 0.01f;
            float closest = minCameraMults;
            float closestDiff = float.MaxValue;
            // This searches zoom values in steps of 0.01 across [ScrollMin, ScrollMax) for the one
            // whose curve pitch best matches the copied pitch. A range of 0 to 1 gives about 100
            // samples. An empty range leaves ScrollMin.
            for (float mult = minCameraMults; mult < maxCameraMults; mult += increment)
            {
                float calced = Mathf.Lerp(this.cameraZoomController.NearPitch, this.cameraZoomController.FarPitch, this.cameraZoomController.PitchCurve.Evaluate(mult));
                float diff = Mathf.Abs(pitch - calced);
                if (diff < closestDiff)
                {
                    closest = mult;
                    closestDiff = diff;
                }
            }

            // Snapping the look-at clamps the copied rig position to the bounds (offsetMod 1), so
            // the result may differ from the source camera.
            this.SetLookAtPosition(this.CachedTransform.position, 0, true);
            this.cameraZoomController.SetT(Mathf.Clamp(closest, this.cameraZoomController.ScrollMin, this.cameraZoomController.ScrollMax), 0, false, false);
		}
		#endregion


		#region Clamp Values to Bounds
		/// <summary>
		/// Computes the camera position offset, rotation and field of view for a target, without changing the camera.
		/// </summary>
		/// <param name='target'>
		/// The position to move the controller to
		/// </param>
		/// <param name='targetPositionOffset'>
		/// The position of the camera relative to the controller object
		/// </param>
		/// <param name='finalPositionOffset'>
		/// The position of the camera relative to the controller object
		/// </param>
		public void ClampValuesToBounds(Vector3 target, Vector3 targetPositionOffset, 
									out Vector3 finalPositionOffset, out Vector3 finalEulerAngles, out float finalFov)
		{
			// This method briefly moves and zooms the real camera to read its resulting transform
			// and field of view. It then restores the look-at first and the distance second.
			Vector3 origPosition = this.CachedTransform.position;
			
			float origCameraDistance = this.cameraZoomController.T;
			
			// Set the position and distance
			this.SetLookAtPosition(target, 0, true, false);

            // Works out the zoom value that puts the camera at target plus the offset, relative to
            // the new pivot.
            float newCameraDistance = this.cameraZoomController.ReverseEvaluateFromTargetWorldPosition(target, target + targetPositionOffset);

            this.cameraZoomController.UpdateTransform(newCameraDistance, 0);
			
			// Set the new camera position, rotation, fov etcs
		    finalPositionOffset = this.cameraZoomController.transform.localPosition;
		    finalEulerAngles = this.cameraZoomController.transform.localEulerAngles;
		    finalFov = this.Camera.fieldOfView;
			
			// Set the position and distance back to what it originally was (nothing should have changed yet, we're just erasing the change we made above)
			this.SetLookAtPosition(origPosition, 0, true, false);
			
			// Set the position back
			this.cameraZoomController.SetT(origCameraDistance, 0, false, false);
			// SetT with duration 0 may not apply the transform this frame. The explicit
			// UpdateTransform makes sure the pose is back before returning.
			this.cameraZoomController.UpdateTransform(origCameraDistance, 0);
			
		}
		#endregion
	}
}
