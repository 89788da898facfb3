/*
 * Shows one list of objects while the region under the enclosing Placeable is locked, and the
 * other list while it is unlocked. On Start it walks up from this transform to the nearest
 * Placeable, reads its anchor cell's region id, applies the current state, and subscribes to
 * RegionManager's change event for later updates. OnDestroy unsubscribes. When
 * TerrainManager.UseFlood is false, it shows the unlocked set once and disables itself.
 */
using UnityEngine;
using System.Collections.Generic;
using Talrora.GameStates.World;
using Talrora.Managers;
using gs;

namespace Talrora.Misc
{
	//Enables/disables visuals depending upon the state of the corresponding region
	public class RegionLockedPlaceableVisual : MonoBehaviour
	{
		private string regionId; //True for the lifetime of the object

		//Client data
		[SerializeField] private List<GameObject> visualsToShowOnlyWhenRegionLocked = new List<GameObject>();
		[SerializeField] private List<GameObject> visualsToShowOnlyWhenRegionUnlocked = new List<GameObject>();

		private static readonly gs.log.Logger Logger = LoggerFactory.GetLogger<RegionLockedPlaceableVisual>();

		// Use this for initialization
		void Start ()
		{
			if (TerrainManager.UseFlood == false) {
				enabled = false;
				ShowVisuals(visualsToShowOnlyWhenRegionLocked, false);
				ShowVisuals(visualsToShowOnlyWhenRegionUnlocked, true);
				return;
			}

			Placeable placeable = null;
			Transform t = transform;
			// The walk starts at this transform, so a Placeable on the same object is found before
			// any parent's.
			while(t != null)
			{
				placeable = t.GetComponent<Placeable>();
				if (placeable != null) break;
				t = t.parent;
			}

			// After either warning, the visuals keep their scene state and no subscription is
			// made.
			if (placeable == null)
			{
				Logger.Warn(string.Format("No parent placeable found for RegionLockedPlaceableVisual {0}", name));
				return;
			}

			regionId = placeable.GetAnchorCellRegionId();

			if (string.IsNullOrEmpty(regionId))
			{
				Logger.Warn(string.Format("No region found for RegionLockedPlaceableVisual {0}", name));
				return;
			}

			if (RegionManager.IsRegionUnlocked(regionId))
			{
				OnRegionStateChanged(regionId, "unlocked");
			}
			else
			{
				OnRegionStateChanged(regionId, "locked");
			}

			RegionManager.RegionStateChangeEvent += OnRegionStateChanged;
		}

		void OnDestroy()
		{
			RegionManager.RegionStateChangeEvent -= OnRegionStateChanged;
		}

		void OnRegionStateChanged(string regionId, string regionState)
		{
			// Events for other regions are ignored, and any state string other than exactly
			// "locked" counts as unlocked.
			if (this.regionId != regionId) return;

			ShowVisuals(visualsToShowOnlyWhenRegionLocked, regionState == "locked");
			ShowVisuals(visualsToShowOnlyWhenRegionUnlocked, regionState != "locked");
		}

		void ShowVisuals(List<GameObject> visuals, bool show)
		{
			foreach(GameObject g in visuals)
			{
				if (g != null) {
					g.SetActive (show);
				}
			}
		}
	}
}
