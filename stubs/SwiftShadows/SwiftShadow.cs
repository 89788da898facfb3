// Stand-in for LostPolygon Swift Shadows (LostPolygon.SwiftShadows.SwiftShadow): a blob-shadow renderer part.
// Nothing is drawn: it keeps its settings and registers itself with the ShadowManager.
// (The package's Internal.Link struct is a first-commit file.)
using UnityEngine;

namespace LostPolygon.SwiftShadows
{
	public class SwiftShadow : MonoBehaviour
	{
		[SerializeField] private float shadowSize = 1f;
		[SerializeField] private bool isStatic;

		public float ShadowSize
		{
			get { return shadowSize; }
			set { shadowSize = value; }
		}

		public bool IsStatic
		{
			get { return isStatic; }
			set { isStatic = value; }
		}

		/// <summary>True while the shadow is registered to be drawn.</summary>
		public bool IsRegistered { get; private set; }

		/// <summary>How many times the static shadow has been recalculated.</summary>
		public int RecalculationCount { get; private set; }

		public void RegisterShadow(bool forceRecalculate = true)
		{
			IsRegistered = true;
			ShadowManager.Instance.RegisterShadow(this);
			if (forceRecalculate)
			{
				RecalculateShadow();
			}
		}

		public void UnregisterShadow()
		{
			IsRegistered = false;
			ShadowManager.Instance.UnregisterShadow(this);
		}

		public void RecalculateShadow()
		{
			// Only counts calls; no shadow geometry is computed, unlike the package's shadow.
			RecalculationCount++;
		}

		protected virtual void OnEnable()
		{
			RegisterShadow();
		}

		protected virtual void OnDisable()
		{
			UnregisterShadow();
		}
	}
}
