using UnityEngine;

namespace Talrora.Misc
{
	// This is a special case that only happens for the source ingame avatar.  Because that is rendered by a secondary -- 'faux' camera
	// we need to simulate a camera -also simulate it's translation and apply that to the transform of the actor -which is super ugly
	// though, so to avoid having a lot of complicated stuff in the character 'follow' camera, we will keep this simple loopback camera
	// off to the side and slave it to the source camera, and then provide just the frustrum-info to the rest of the system.
	public class CameraFollowCamera : MonoBehaviour
	{
		[SerializeField] private Camera targetCamera;
		[SerializeField] private Camera myCamera;

		private Transform cachedTargetTransform;
		private Transform cachedTransform;

		public Camera TargetCamera {
			get {
				return targetCamera;
			}
			set {
				targetCamera = value;

				if (targetCamera != null) {
					cachedTargetTransform = targetCamera.transform;
					// Assigning a target re-enables the component, which LateUpdate switches off
					// whenever either camera is missing.
					enabled = true;
				}
			}
		}

		/// <summary>
		/// LateUpdate so the copy happens after the target camera has moved this frame.
		/// </summary>
		private void LateUpdate()
		{
			if (targetCamera == null || myCamera == null) {
				enabled = false;
				return;
			}

			// Ugh, materialize transform caches
			if (cachedTransform == null) {
				cachedTransform = transform;
			}
				
			if (targetCamera != null) {
				cachedTargetTransform = targetCamera.transform;
			}

			// Only position, rotation and field of view are copied; other projection settings stay
			// as set on myCamera.
			cachedTransform.position = cachedTargetTransform.position;
			cachedTransform.rotation = cachedTargetTransform.rotation;
			myCamera.fieldOfView = targetCamera.fieldOfView;
		}
	}
}
