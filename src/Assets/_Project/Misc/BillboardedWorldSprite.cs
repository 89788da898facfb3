using UnityEngine;
using Talrora.Managers;

namespace Talrora.Misc
{
	// This is different from the BillboardComponent, which is based on a screen coordinate center, created for sprites which are in the
	// world space, but that need to be viewed like they are rendered in screenspace.  Unlike that script, these sprites are attached to
	// the world geometry, but simply rotate towards the camera facing as if they were a billboard.
	// IMPORTANT: the billboarding of the sprite parent DOES NOT support rotations on any axis other than facing rotations which will
	// result in manual rotations to the parent of the sprite JUST BEING LOST, THEY WON'T BE PRESERVED.  This should only be attached to
	// sprites that are ACTUALLY billboarded.
	public class BillboardedWorldSprite : MonoBehaviour
	{
		private Transform cachedTransform;
		private SpriteRenderer[] renderers;
		public Transform CachedTransform
		{
			get
			{
				if (cachedTransform == null)
				{
					cachedTransform = this.transform;
				}
				return cachedTransform;
			}
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>Starts this object.</summary>
		////////////////////////////////////////////////////////////////////////////////////////////////////
		private void Start()
		{
			// renderers is only filled here, so calling UpdateTransform before Start throws on the
			// null array.
			renderers = CachedTransform.GetComponentsInChildren<SpriteRenderer>();
			BillboardedWorldSpriteManager.Instance.Register(this);
			UpdateTransform(true);
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>Executes the 'destroy' action.</summary>
		////////////////////////////////////////////////////////////////////////////////////////////////////
		private void OnDestroy()
		{
			// Pairs with the Register call in Start, so the manager drops this sprite when it is
			// destroyed.
			BillboardedWorldSpriteManager.Instance.Unregister(this);
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>Updates the transform.</summary>
		////////////////////////////////////////////////////////////////////////////////////////////////////
		public void UpdateTransform(bool force = false)
		{
			// Skips rotating when every sprite renderer is invisible, unless forced. With no
			// renderers the check is 0 < 0, so only a forced update rotates.
			int numInvisibleRenderers = 0;
			foreach (SpriteRenderer spriteRenderer in renderers)
			{
				if (!spriteRenderer.isVisible)
				{
					numInvisibleRenderers++;
				}
			}

			if ((force || numInvisibleRenderers < renderers.Length) && CameraManager.ActiveCamera != null && CameraManager.ActiveCamera.Camera != null)
			{
				// Facing opposite the camera's forward keeps the sprite parallel to the view
				// plane, and it overwrites any other rotation on this transform.
				CachedTransform.forward = (-CameraManager.ActiveCamera.Camera.transform.forward);
			}
		}
		/// <summary>
		/// Same as UpdateTransform(true) but does not touch renderers, so it also works before
		/// Start.
		/// </summary>
		public void ForceUpdateTransform()
		{
			if (CameraManager.ActiveCamera != null && CameraManager.ActiveCamera.Camera != null)
			{
				CachedTransform.forward = (-CameraManager.ActiveCamera.Camera.transform.forward);
			}
		}
	}
}
