using UnityEngine;
using Talrora.DataModel;

namespace Talrora.GameStates.World
{
	/// <summary>
	/// This region is for fully custom hud regions. Its elements are always unlocked.
	/// </summary>
	public class BasicHudRegion : HudRegion
	{
        #pragma warning disable 0649
		/// <summary>
		/// Every entry must be assigned; a null element throws when the region is toggled.
		/// </summary>
		[SerializeField] GameObject[] elements;
        #pragma warning restore 0649

		public override void Dispose()
		{
            // ignore
		}

		/// <summary>
		/// Show is never blocked for this region.
		/// </summary>
		protected override bool Unlocked()
		{
			return true; // elements in this group should be aways active
		}

		protected override void SetRegionActive(bool active)
		{
			foreach(GameObject g in elements)
			{
                // Only objects whose own active flag differs are changed.
                if (g.activeSelf != active)
                {
    				g.SetActive(active);
                }
			}
		}
	}
}
