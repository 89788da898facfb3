using UnityEngine;

namespace Talrora.GameStates.World
{
	/// <summary>
	/// Base camera. Handles common world camera behavior 
	/// </summary>
	public abstract class BaseCamera : MonoBehaviour 
	{
		/// <summary>
		/// A logger for debugging.
		/// </summary>
		protected static gs.log.Logger logger = gs.LoggerFactory.GetLogger<BaseCamera>();
		
		/// <summary>
		/// the camera.
		/// </summary>
		[SerializeField] protected Camera cam;
		
		/// <summary>
		/// Our cached transform
		/// </summary>
		protected Transform cachedTransform;
		
		/// <summary>
		/// the game object being followed.
		/// </summary>
		protected GameObject followGameObject;
		
		/// <summary>
		/// Start this instance.
		/// </summary>
		public virtual void Start()
		{
			// CachedTransform is null until Start has run, so callers that use it earlier get a
			// null transform.
			this.cachedTransform = this.transform;
			// Every camera starts with a fixed 45 degree turn around the world up axis, so
			// subclasses that call base.Start inherit it.
			this.cachedTransform.rotation = Quaternion.Euler(new Vector3(0.0f, 45.0f, 0.0f));
		}
		
		/// <summary>
		/// Update this instance.
		/// </summary>
		public virtual void Update()
		{
			
		}
		
		/// <summary>
		/// Dispose this instance.
		/// </summary>
		public virtual void Dispose()
		{
			// Clears the follow target so the camera stops holding a reference to it after
			// disposal.
			UnFollowTarget();
		}
		
		/// <summary>
		/// Copies data from another given camera.
		/// </summary>
		/// <param name="other">Another camera to copy data from.</param>
		/// <param name="stayWithinBoundsCamera">Another camera to ensure this camera stays within bounds of.</param>
		public virtual void CopyFrom(BaseCamera other, BaseCamera stayWithinBoundsCamera = null)
		{
			logger.Error("CopyFrom is not implemented for this camera!");
		}
		
		/// <summary>
		/// Focuses on a target.
		/// </summary>
		/// <param name='targetWorldPosition'>
		/// Target world position.
		/// </param>
		/// <param name='targetDistance'>
		/// Target distance.
		/// </param>
		/// <param name='duration'>
		/// Duration.
		/// </param>
		public virtual void FocusOnTarget(Vector3 targetWorldPosition, float targetDistance = -1, float duration = -1)
		{
			logger.Error("FocusOnTarget(Vector3,float,float) is not implemented for this camera!");	
		}
		
		/// <summary>
		/// Focuses on a target.
		/// </summary>
		/// <param name='targetWorldPosition'>
		/// Target world position.
		/// </param>
		/// <param name='duration'>
		/// Duration.
		/// </param>
		public virtual void FocusOnTarget(Vector3 targetWorldPosition, Vector3 positionOffset, Vector3 rotationOffset, float fov, float duration = -1)
		{
			logger.Error("FocusOnTarget(Vector3,Vector3,Vector3,float,float) is not implemented for this camera!");	
		}
		
		/// <summary>
		/// Focuses on a target.
		/// </summary>
		/// <param name='targetGameObject'>
		/// Target game object.
		/// </param>
		/// <param name='targetDistance'>
		/// Target distance.
		/// </param>
		/// <param name='duration'>
		/// Duration.
		/// </param>
		public virtual void FocusOnTarget(GameObject targetGameObject, float targetDistance = -1, float duration = -1)
		{
			// The target's position is read once. Later movement of the target is not tracked, and
			// a null target throws.
			this.FocusOnTarget(targetGameObject.transform.position, targetDistance, duration);
		}
		
		/// <summary>
		/// Focuses on a target.
		/// </summary>
		/// <param name='targetGameObject'>
		/// Target game object.
		/// </param>
		/// <param name='duration'>
		/// Duration.
		/// </param>
		public virtual void FocusOnTarget(GameObject targetGameObject, Vector3 positionOffset, Vector3 rotationOffset, float fov, float duration = -1)
		{
			this.FocusOnTarget(targetGameObject.transform.position, positionOffset, rotationOffset, fov, duration);
		}
		
		/// <summary>
		/// Sets the camera's distance from its target.
		/// </summary>
		/// <param name="targetDistance">The target distance from the camera to its target.</param>
		/// <param name="duration">Duration of animation for the change.</param>
		/// <param name="clampToScroll">Do we need to make sure the camera stays within bounds after it's reached its target destination?</param>
		/// <param name="rubberbandOnComplete">Do we want to punch the camera backward after it's reached its target?</param>
		public virtual void SetCameraDistance(float targetDistance, float duration, bool clampToScroll = false, bool rubberbandOnComplete = false)
		{
			logger.Error("SetCameraDistance is not implemented for this camera!");	
		}
		
		/// <summary>
		/// Repositions for UI overlay.
		/// </summary>
		/// <param name='worldTarget'>
		/// World target.
		/// </param>
		/// <param name='overlayWidget'>
		/// Overlay widget.
		/// </param>
		public virtual void RepositionForUIOverlay(Vector3 worldTarget, UIWidget overlayWidget, float duration = -1, float cameraDistance = -1)
		{
			logger.Error("RepositionForUIOverlay is not implemented for this camera!");
		}
		
		/// <summary>
		/// Get the distance between the camera and the overlay target.
		/// </summary>
		/// <param name='worldTarget'>
		/// World target.
		/// </param>
		/// <param name='overlayWidget'>
		/// Overlay widget..
		/// </param>
		/// <param name='cameraDistance'>
		/// Camera distance.
		/// </param>
		public virtual Vector3 GetDistanceBetweenCameraAndOverlayTarget(Vector3 worldTarget, UIWidget overlayWidget, float cameraDistance = -1)
		{
			// The rig is moved to worldTarget only for the raycast below, and its position is
			// restored before returning. The result is therefore measured as if the camera were
			// already focused there. Example: if the widget's screen point hits the ground 3 units
			// east of worldTarget, the result is (-3, 0, 0).
			var cachedTargetPosition 	= this.CachedTransform.position;
			
			this.CachedTransform.position = worldTarget;
			
			// The overlay widget is projected to screen space through the NGUI
			// UICamera.mainCamera, not through this camera.
			var worldTargetUIPosition 	= UICamera.mainCamera.WorldToScreenPoint(overlayWidget.transform.position);
			var raycastWorldPos 		= Raycast(worldTargetUIPosition, Vector3.zero, cameraDistance);
			
			this.CachedTransform.position = cachedTargetPosition;
			
			return worldTarget - raycastWorldPos;
		}
		
		/// <summary>
		/// Converts a position from UI space to world space.
		/// </summary>
		/// <returns>
		/// The position.
		/// </returns>
		/// <param name='uiPosition'>
		/// UI position.
		/// </param>
		public virtual Vector3 UISpaceToWorldPosition(Vector3 uiPosition)
		{
			// uiPosition is turned into a screen point by the active UI camera and then cast into
			// the world. With the base Raycast this always yields Vector3.zero.
			var screenPosition = TalroraUICamera.ActiveInstance.WorldToScreenPoint(uiPosition);
			return Raycast(screenPosition, Vector3.zero);
			
		}
		
		
		/// <summary>
		/// Raycast.
		/// </summary>
		/// <param name='screenPosition'>
		/// Screen position.
		/// </param>
		/// <param name='defaultPosition'>
		/// Default position.
		/// </param>
		/// <param name='distanceForCast'>
		/// Distance for cast.
		/// </param>
		public virtual Vector3 Raycast(Vector2 screenPosition, Vector3 defaultPosition, float distanceForCast = -1)
		{
			logger.Error("Raycast is not implemented for this camera!");
			// The base version returns Vector3.zero even when a different defaultPosition is
			// passed.
			return Vector3.zero;
		}
		
		/// <summary>
		/// Follows the target.
		/// </summary>
		/// <param name='targetGameObject'>
		/// Target game object.
		/// </param>
		/// <param name='followDistance'>
		/// Follow distance.
		/// </param>
		public virtual void FollowTarget(GameObject targetGameObject, float followDistance=-1, float timeToReachTarget=-1)
		{
			// The base class only records the target. Distance and timing are left to overrides.
			this.followGameObject = targetGameObject;
		}
		
		/// <summary>
		/// Follows the target.
		/// </summary>
		/// <param name='targetGameObject'>
		/// Target game object.
		/// </param>
		public virtual void FollowTarget(GameObject targetGameObject, Vector3 positionOffset, Vector3 rotationOffset, float fov, float timeToReachTarget=-1)
		{
			// Offsets, field of view and timing are ignored here. Only the target is stored.
			this.followGameObject = targetGameObject;
		}
		
		
		/// <summary>
		/// Clears the follow game object.
		/// </summary>
		public virtual void UnFollowTarget()
		{
			this.followGameObject = null;
		}
		
		#region Public Accessors
		public Transform CachedTransform
		{
			get { return this.cachedTransform; } 
		}
		
		/// <summary>
		/// Gets the camera.
		/// </summary>
		/// <value>
		/// The camera.
		/// </value>
		public Camera Camera
		{
			get { return this.cam; }
		}
		
		/// <summary>
		/// Gets the distance.
		/// </summary>
		/// <value>
		/// The distance.
		/// </value>
		public abstract float Distance {
			// Each camera defines what this distance is measured from.
			get;
			set;
		}
		#endregion
	}
}
