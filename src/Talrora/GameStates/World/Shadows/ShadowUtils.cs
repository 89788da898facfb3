using LostPolygon.SwiftShadows;
using UnityEngine;

namespace Talrora.GameStates.World.Shadows
{
	/// <summary>
	/// Helpers over the blob shadows (SwiftShadow) under an object, e.g. a placeable being edited.
	/// </summary>
	public static class ShadowUtils
	{
		public static void Show(Transform root, bool show)
		{
			foreach (SwiftShadow shadow in root.GetComponentsInChildren<SwiftShadow>(true))
			{
				shadow.gameObject.SetActive(show);
			}
		}

		/// <summary>A static shadow is computed once; a moving object's shadows must not be static.</summary>
		public static void SetStatic(Transform root, bool isStatic)
		{
			foreach (SwiftShadow shadow in root.GetComponentsInChildren<SwiftShadow>(true))
			{
				if (shadow.IsStatic != isStatic)
				{
					shadow.IsStatic = isStatic;
					shadow.RecalculateShadow();
				}
			}
		}
	}
}
