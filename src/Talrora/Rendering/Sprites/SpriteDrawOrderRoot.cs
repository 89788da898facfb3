using UnityEngine;

namespace Talrora.Rendering.Sprites
{
	/// <summary>
	/// The scene's root of the world sprites whose draw order follows their depth from the active camera
	/// (CameraManager hands it the camera it switches to). Orders its SpriteRenderers, farthest drawn first.
	/// </summary>
	public class SpriteDrawOrderRoot : MonoBehaviour
	{
		public static SpriteDrawOrderRoot Instance { get; private set; }

		public Camera Camera { get; set; }

		private void Awake()
		{
			Instance = this;
		}

		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}

		private void LateUpdate()
		{
			if (Camera == null)
			{
				return;
			}
			Vector3 cameraPosition = Camera.transform.position;
			foreach (SpriteRenderer spriteRenderer in GetComponentsInChildren<SpriteRenderer>())
			{
				spriteRenderer.sortingOrder = -(int)((spriteRenderer.transform.position - cameraPosition).sqrMagnitude * 10f);
			}
		}
	}
}
