/*
 * Narrative-scene camera rig. This transform marks the point being looked at, and the child
 * Camera's local offset, rotation and FOV frame it. Update eases the rig toward a followed object.
 * SetDistance tweens the camera offsets with a LeanTween value tween on this gameObject, so the
 * methods that call LeanTween.cancel(gameObject) stop it before starting new motion. Raycast maps
 * screen points onto a horizontal plane at the rig's height, which the overlay methods use to
 * shift the rig under UI widgets.
 */
using UnityEngine;
using LostPolygon.SwiftShadows;

namespace Talrora.GameStates.World
{
	/// <summary>
	/// A camera for narrative scenes. It smoothly follows a target and tweens
	/// its offset, rotation and field of view.
	/// </summary>
	public class NarrativeCamera : BaseCamera
	{
		/// <summary>
		/// The camera tween type for all pos, rot tweens.
		/// </summary>
		private const LeanTweenType CAMERATWEENTYPE = LeanTweenType.easeInOutQuad;

		/// <summary>
		/// Assigned in Start, so it refers to the most recently started instance.
		/// </summary>
		public static NarrativeCamera ActiveInstance;


		/// <summary>
		/// intro start position offset
		/// </summary>
		[SerializeField] private Vector3 introStartPositionOffset = new Vector3(0, 39, -45);

		/// <summary>
		/// intro start rotation
		/// </summary>
		[SerializeField] private Vector3 introStartRotationOffset = new Vector3(40, 0, 0);

		/// <summary>
		/// intro field of view
		/// </summary>
		[SerializeField] private float introStartFOV = 20;


		/// <summary>
		/// intro end position offset
		/// </summary>
		[SerializeField] private Vector3 introEndPositionOffset = new Vector3(0, 10.41699f, -12.97422f);

		/// <summary>
		/// intro end rotation
		/// </summary>
		[SerializeField] private Vector3 introEndRotationOffset = new Vector3(36.92549f, 0, 0);

		/// <summary>
		/// intro end field of view
		/// </summary>
		[SerializeField] private float introEndFOV = 23.07451f;

		/// <summary>
		/// smoothing time used when following the target.
		/// </summary>
		[SerializeField] private float followDamping = 0.1f;
		
		/// <summary>
		/// Start this instance.
		/// </summary>
		public override void Start()
		{
			// base.Start must run first because it sets cachedTransform, which Update and the
			// focus methods read.
			base.Start();
			ActiveInstance = this;
			// The camera starts disabled, so something else must enable it before it renders.
			this.Camera.enabled = false;
			ShadowManager.Instance.UpdateCameraEvents(Camera);
		}

		/// <summary>
		/// We use update to move smoothly towards the followed game object.
		/// </summary>
		public override void Update()
		{
			if(followGameObject != null) {
				// The velocity is local, so each frame's SmoothDamp step starts from zero
				// velocity.
				Vector3 current_velocity = Vector3.zero;
				cachedTransform.position = Vector3.SmoothDamp(cachedTransform.position, followGameObject.transform.position, ref current_velocity, followDamping);
			}
		}
		
		public override void FollowTarget(GameObject targetGameObject, Vector3 positionOffset, Vector3 rotationOffset, float fov, float timeToReachTarget=-1)
		{
			// The base call only stores the target; the offsets are applied by SetDistance with
			// the caller's duration.
			base.FollowTarget (targetGameObject, positionOffset, rotationOffset, fov, -1);
			SetDistance(positionOffset, rotationOffset, fov, timeToReachTarget);
		}
		
		public override void CopyFrom (BaseCamera other, BaseCamera stayWithinBoundsCamera = null)
		{
			CachedTransform.position 			= other.CachedTransform.position;
			Camera.transform.position 			= other.Camera.transform.position;
			Camera.transform.rotation 			= other.Camera.transform.rotation;
			Camera.fieldOfView					= other.Camera.fieldOfView;
		}
		
		/// <summary>
		/// Tweens the camera's local pose rather than the rig's position. With x = 0.5 and FOV
		/// going from 20 to 23.07451, the FOV is about 21.54.
		/// </summary>
		public void SetDistance(Vector3 positionOffset, Vector3 rotationOffset, float fov, float duration=-1)
		{
			// -1 means "use the default", which is taken from WorldCamera.ActiveInstance, so that
			// instance must exist.
			if(Mathf.Approximately(duration, -1))
			{
				duration		= WorldCamera.ActiveInstance.MaxFocusTweenDuration;
			}
			
			var startPosition 	= Camera.transform.localPosition;
			var endPosition 	= positionOffset;
			
			var startRotation 	= Camera.transform.localRotation;
			var endRotation 	= Quaternion.Euler(rotationOffset);
			
			var startFOV = Camera.fieldOfView;
			var endFOV = fov;
			
			// Tweening on this gameObject rather than Camera.gameObject is what lets
			// LeanTween.cancel(gameObject) stop it.
			LeanTween.value(gameObject, 0, 1, duration).setOnUpdate(x =>
			{
				Camera.transform.localRotation = Quaternion.Slerp(startRotation, endRotation, x);
				Camera.transform.localPosition = Vector3.Lerp(startPosition, endPosition, x);
				Camera.fieldOfView = Mathf.Lerp(startFOV, endFOV, x);
				
			}).setEase(CAMERATWEENTYPE);
		}
		
		public override void FocusOnTarget(Vector3 position, Vector3 positionOffset, Vector3 rotationOffset, float fov, float duration = -1)
		{
			// Stops any running offset or move tween so it cannot fight the new one.
			LeanTween.cancel(gameObject);
			
			// The rig jumps to the target while the camera is shifted back by the same delta.
			// SetDistance then glides from the resulting local offset to positionOffset instead of
			// snapping.
			var toPos 							= position - cachedTransform.position;
			cachedTransform.position 			= position;
			Camera.transform.position 			= Camera.transform.position - toPos;
			SetDistance(positionOffset, rotationOffset, fov, duration);
		}
		
		public override void FocusOnTarget(Vector3 targetWorldPosition, float targetDistance = -1, float duration = -1)
		{
			// Keeps the current offset, rotation and FOV, so only the focus point changes.
			var positionOffset 	= Camera.transform.localPosition; 
			var rotationOffset 	= Camera.transform.localEulerAngles; 
			
			FocusOnTarget(targetWorldPosition, positionOffset, rotationOffset, Camera.fieldOfView, duration);
		}
		
		public override void FocusOnTarget(GameObject targetGameObject, float targetDistance = -1, float duration = -1)
		{
			this.FocusOnTarget(targetGameObject.transform.position, targetDistance, duration);
		}
		
		public override void RepositionForUIOverlay(Vector3 worldTarget, UIWidget overlayWidget, float duration = -1, float cameraDistance = -1)
		{
			LeanTween.cancel(gameObject);
			
			var distance = GetDistanceBetweenCameraAndOverlayTarget(worldTarget, overlayWidget, cameraDistance);
			
			// A zero or negative duration snaps the rig; a positive one moves it with a tween.
			if(duration <= 0)
			{
				CachedTransform.position = CachedTransform.position + distance;
			}
			else
			{
				LeanTween.move(gameObject, CachedTransform.position + distance, duration).setEase(CAMERATWEENTYPE);
			}
		}
		
		public virtual Vector3 GetDistanceBetweenCameraAndOverlayTarget(Vector3 worldTarget, UIWidget overlayWidget, Vector3 targetOffset, Vector3 targetRotation, 
			float fov)
		{
			// Saves all four values so the camera can be posed hypothetically and then restored
			// exactly; the rig is left unchanged on return.
			var cachedTargetPosition 	= cachedTransform.position;
			var cachedOffset 			= Camera.transform.localPosition; 
			var cachedRotationOffset 	= Camera.transform.localEulerAngles; 
			var cachedFov				= Camera.fieldOfView;
			
			this.CachedTransform.position 		= worldTarget;
			Camera.transform.localPosition 		= targetOffset;
			Camera.transform.localEulerAngles 	= targetRotation;
			Camera.fieldOfView 					= fov;
			
			// The widget's screen point comes from the UI camera, then is cast through this camera
			// as posed at the target.
			var worldTargetUIPosition 	= UICamera.mainCamera.WorldToScreenPoint(overlayWidget.transform.position);
			var raycastWorldPos 		= Raycast(worldTargetUIPosition, Vector3.zero);
			
			CachedTransform.position  	= cachedTargetPosition;
			Camera.transform.localPosition 		= cachedOffset;
			Camera.transform.localEulerAngles 	= cachedRotationOffset; 
			Camera.fieldOfView			  		= cachedFov;
			
			// Adding this vector to the rig puts worldTarget under the widget.
			return worldTarget - raycastWorldPos;
		}
		
		public override void SetCameraDistance (float targetDistance, float duration, bool clampToScroll = false, bool rubberbandOnComplete = false)
		{
			LeanTween.cancel(gameObject);
			
			// Keeps the camera on its current line to the rig. For example, with the rig at the
			// origin, the camera at (0,3,-4) and a distance of 10, the camera moves to (0,6,-8).
			var dir 	= (CachedTransform.position - Camera.transform.position);
			var target 	= CachedTransform.position - (dir.normalized * targetDistance);
			LeanTween.move(Camera.gameObject, target, duration).setEase(CAMERATWEENTYPE);
		}
		
		public override Vector3 Raycast(Vector2 screenPosition, Vector3 defaultPosition, float distanceForCast=-1)
		{
			var cachedPos = Camera.transform.position;
			
			// A given distance temporarily pulls the camera along its line to the rig, so the ray
			// is cast from that distance.
			if(distanceForCast != -1)
			{
				var dir = (CachedTransform.position - Camera.transform.position);
				Camera.transform.position 	= CachedTransform.position - (dir.normalized * distanceForCast);
			}
			
			var plane = new Plane(Vector3.up, transform.position);
			// The ray is built before the camera is restored, which is why the restore comes after
			// it.
			var ray = Camera.ScreenPointToRay(screenPosition);
			var enter = 0.0f;
			
			if(distanceForCast != -1)
			{
				Camera.transform.position  	= cachedPos;
			}
			
			// Returns defaultPosition when the ray is parallel to the plane or points away from
			// it.
			if (!plane.Raycast(ray, out enter)) 
				return defaultPosition;
			
			return ray.origin + (ray.direction * enter);
		}
		
		
		
		#region Public Accessors
		/// <summary>
		/// Read-only exposure of the serialized intro framing values; this class does not use them
		/// itself.
		/// </summary>
		public Vector3 IntroStartPositionOffset
		{
			get { return introStartPositionOffset; } 
		}
		
		public Vector3 IntroStartRotationOffset
		{
			get { return introStartRotationOffset; } 
		}
		
		public float IntroStartFOV
		{
			get { return introStartFOV; } 
		}
		
		public Vector3 IntroEndPositionOffset
		{
			get { return introEndPositionOffset; } 
		}
		
		public Vector3 IntroEndRotationOffset
		{
			get { return introEndRotationOffset; } 
		}
		
		public float IntroEndFOV
		{
			get { return introEndFOV; } 
		}

		public override float Distance {
			get {
				return Camera.transform.localPosition.magnitude;
			}
			set {
				// Applies instantly, with a duration of 0, and cancels any running tween on the
				// rig.
				SetCameraDistance(value, 0);
			}
		}
		#endregion
	}
}
