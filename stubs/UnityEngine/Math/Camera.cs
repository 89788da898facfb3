// Stand-in for Unity's engine API (UnityEngine): Camera with real perspective/orthographic projection maths from its transform.
// Nothing is drawn: Render only records that a frame was rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2
	}

	public class Camera : Behaviour
	{
		float m_Aspect = -1f;

		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public RenderTexture targetTexture { get; set; }
		// normalized viewport rectangle on the target
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public int renderedFrameCount { get; private set; }

		public static Camera current { get; private set; }

		// the first enabled camera tagged MainCamera, else the first enabled camera
		public static Camera main
		{
			get
			{
				Camera[] cams = allCameras;
				foreach (Camera c in cams)
				{
					if (c.gameObject.CompareTag("MainCamera")) return c;
				}
				// Unlike Unity, whose Camera.main gives null when no enabled camera is tagged
				// MainCamera, this stub falls back to the enabled camera with the lowest depth, or
				// null only when there is no enabled camera at all.
				return cams.Length > 0 ? cams[0] : null;
			}
		}

		// enabled cameras on active objects, by depth
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> list = new List<Camera>();
				foreach (Camera c in Object.FindObjectsOfType<Camera>())
				{
					if (c != null && c.enabled && c.gameObject.activeInHierarchy) list.Add(c);
				}
				List<Camera> sorted = new List<Camera>();
				foreach (Camera c in list)
				{
					int i = 0;
					while (i < sorted.Count && sorted[i].depth <= c.depth) i++;
					sorted.Insert(i, c);
				}
				return sorted.ToArray();
			}
		}


		float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		public Rect pixelRect
		{
			get
			{
				Rect r = rect;
				float w = TargetWidth, h = TargetHeight;
				return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
			}
			set
			{
				float w = TargetWidth, h = TargetHeight;
				rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
			}
		}

		public int pixelWidth { get { return (int)pixelRect.width; } }

		public float aspect
		{
			get
			{
				if (m_Aspect > 0f) return m_Aspect;
				Rect p = pixelRect;
				return p.height > 0f ? p.width / p.height : 1f;
			}
			set { m_Aspect = value; }
		}


		/// <summary>
		/// Unlike Unity's Render, which draws the camera's view into its target, this stub draws
		/// nothing: it only sets current for the length of the call and adds one to
		/// renderedFrameCount.
		/// </summary>
		public void Render()
		{
			Camera previous = current;
			current = this;
			renderedFrameCount++;
			current = previous;
		}

		// half extents of the view at camera-space depth z (x: half width, y: half height)
		Vector2 HalfExtents(float z)
		{
			if (orthographic) return new Vector2(orthographicSize * aspect, orthographicSize);
			float t = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(z * t * aspect, z * t);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float z = local.z;
			Vector2 half = orthographic ? HalfExtents(1f) : HalfExtents(Math.Abs(z) < 1e-7f ? 1e-7f : z);
			return new Vector3(local.x / half.x * 0.5f + 0.5f, local.y / half.y * 0.5f + 0.5f, z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float z = position.z;
			Vector2 half = HalfExtents(z);
			Vector3 local = new Vector3((position.x * 2f - 1f) * half.x, (position.y * 2f - 1f) * half.y, z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.width != 0f ? (position.x - p.x) / p.width : 0f, p.height != 0f ? (position.y - p.y) / p.height : 0f, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

		// The ray starts on the near plane; perspective rays leave the camera position, orthographic ones go along forward.
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 dir = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
			return new Ray(origin, dir);
		}

		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

		// near (bottom-left, top-left, top-right, bottom-right) then far, in world space
		internal Vector3[] GetFrustumCorners()
		{
			Vector3[] c = new Vector3[8];
			float[] zs = { nearClipPlane, farClipPlane };
			for (int k = 0; k < 2; k++)
			{
				c[k * 4 + 0] = ViewportToWorldPoint(new Vector3(0f, 0f, zs[k]));
				c[k * 4 + 1] = ViewportToWorldPoint(new Vector3(0f, 1f, zs[k]));
				c[k * 4 + 2] = ViewportToWorldPoint(new Vector3(1f, 1f, zs[k]));
				c[k * 4 + 3] = ViewportToWorldPoint(new Vector3(1f, 0f, zs[k]));
			}
			return c;
		}
	}
}
