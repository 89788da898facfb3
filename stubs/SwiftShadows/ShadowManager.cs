// Stand-in for LostPolygon Swift Shadows (LostPolygon.SwiftShadows.ShadowManager): the manager that draws the
// registered blob shadows. Nothing is drawn: it keeps the registered shadows, the camera they are drawn for and
// how many times the static shadows were updated.
using System.Collections.Generic;
using UnityEngine;

namespace LostPolygon.SwiftShadows
{
	public class ShadowManager
	{
		private static ShadowManager instance;

		private readonly List<SwiftShadow> shadows = new List<SwiftShadow>();

		public static ShadowManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new ShadowManager();
				}
				return instance;
			}
		}

		/// <summary>The camera whose render events draw the shadows.</summary>
		public Camera Camera { get; private set; }

		/// <summary>How many times the static shadows were updated.</summary>
		public int StaticShadowsUpdateCount { get; private set; }

		public void RegisterShadow(SwiftShadow shadow)
		{
			if (shadow != null && !shadows.Contains(shadow))
			{
				shadows.Add(shadow);
			}
		}

		public void UnregisterShadow(SwiftShadow shadow)
		{
			shadows.Remove(shadow);
		}

		/// <summary>Recalculates every registered static shadow (dropping destroyed ones).</summary>
		public void UpdateStaticShadows()
		{
			shadows.RemoveAll(shadow => shadow == null);
			foreach (SwiftShadow shadow in shadows)
			{
				if (shadow.IsStatic)
				{
					shadow.RecalculateShadow();
				}
			}
			StaticShadowsUpdateCount++;
		}

		/// <summary>Moves the drawing of the shadows to the given camera's render events.</summary>
		public void UpdateCameraEvents(Camera camera)
		{
			// Only stores the camera; no render events are hooked, as nothing is drawn here.
			Camera = camera;
		}
	}
}
