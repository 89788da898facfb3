/*
 * Controls one region of a grid, a set of cells expanded from anchor ids into 4×4 blocks, through
 * its locked and unlocked states. SetTerrainState returns a deferred context, and nothing happens
 * until it is applied. When the region becomes fully locked, it applies the tile states, shows a
 * locked-state object and teasers, and loads placeables with debris excluded and markers off. For
 * any other state, it destroys those objects and, after an optional delay, applies the tiles,
 * loads all placeables and turns markers back on. Placeables whose markers were turned off are
 * remembered in disabledPlaceables until markers are enabled again.
 */
using Core;
using Talrora.DataModel;
using Talrora.DataModel.Terrain;
using Talrora.GameStates.World.Teasers;
using Talrora.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using gs;

namespace Talrora.GameStates.World.Regions
{
	public class Region : IDisposable
	{
		private World world;

		private Teaser[] teasers;

		private LockedStateObject lockedStateObject;

		/// <summary>
		/// Placeables whose markers were turned off while the region was locked; they are
		/// re-enabled and forgotten when markers are turned back on.
		/// </summary>
		private List<Placeable> disabledPlaceables = new List<Placeable>();

		private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<Region>();

		public Region(RegionDef def, World world)
		{
			this.world = world;
			this.Def = def;
			// Each anchor adds 16 cell indices, so n anchors yield 16n entries. Overlapping blocks
			// would repeat indices.
			this.Cells = (from anchor in def.AnchorCellIds
			from index in Region.GetBlockFromAnchor(anchor)
			select index).ToArray<int>();
			this.Grid = world.GetGridById(def.GridGuid);
			if (this.Grid == null)
			{
				// A region without a valid grid cannot be built, and the constructor throws
				// ArgumentException.
				throw new ArgumentException(string.Format("Grid {0} for region {1} is invalid.  This region will be ignored.  Fix this in the WorldEditor.", def.GridGuid, def.Id));
			}
			this.TeaserParent = Region.GetTeaserParent(this.Grid);
		}

		public RegionDef Def { get; private set; }

		public int[] Cells { get; private set; }

		public Grid Grid { get; private set; }

		public Transform TeaserParent { get; private set; }

		public LockedStateObject LockedStateObject
		{
			get
			{
				return this.lockedStateObject;
			}
		}

		private bool MarkersEnabled
		{
			// Markers are parsed again from the definition on every set, and entries that do not
			// resolve are skipped. Setting false leaves disabledPlaceables as it is. Setting true
			// re-enables that list and then empties it.
			set
			{
				foreach (IMarker marker in from x in this.Def.ContainedMarkers
				select MarkerParser.Parse(this.world, x) into x
				where x != null
				select x)
				{
					marker.Transform.gameObject.SetActive(value);
					// DontRequireReceiver lets markers with no OnMarkerEnabled handler pass
					// without an error.
					marker.Transform.BroadcastMessage("OnMarkerEnabled", null, SendMessageOptions.DontRequireReceiver);
				}
				if (value)
				{
					foreach (Placeable placeable in from x in this.disabledPlaceables
					where x != null
					select x)
					{
						placeable.MarkersEnabled = true;
					}
					this.disabledPlaceables.Clear();
				}
			}
		}

		public void Dispose()
		{
			if (this.teasers != null)
			{
				foreach (Teaser teaser in this.teasers)
				{
					UnityEngine.Object.Destroy(teaser.gameObject);
				}
				this.teasers = null;
			}
		}

		/// <summary>
		/// The tile change is computed now but applied only inside the returned context, so callers
		/// decide when the region visibly changes.
		/// </summary>
		public IContext SetTerrainState(TerrainState state, float instantiationDelay = 0f)
		{
			IContext tileContext = this.Grid.TerrainGrid.Model.SetTileStateByCells(this.Cells, state);
			EmptyContext emptyContext = new EmptyContext();
			emptyContext.Applied += delegate(object _, EventArgs __)
			{
				if (state == TerrainState.FullyLocked)
				{
					tileContext.Apply();
					if (this.lockedStateObject == null)
					{
						this.lockedStateObject = this.CreateLockedStateObject();
					}
					// Cells are sorted ascending before placeables are instantiated. The filter
					// drops debris, and each loaded placeable has its markers turned off and is
					// recorded for later re-enabling.
					this.Grid.InstantiatePlaceables((from i in this.Cells
					orderby i
					select i).ToList<int>(), new Func<PlaceableModel, bool>(Region.FilterAllowedLockedRegionPlaceables), delegate(Placeable placeable)
					{
						placeable.MarkersEnabled = false;
						this.disabledPlaceables.Add(placeable);
					});
					this.MarkersEnabled = false;
				}
				else
				{
					if (this.lockedStateObject != null)
					{
						// The locked object plays its destroy animation rather than disappearing
						// at once.
						this.lockedStateObject.Destroy(false);
						this.lockedStateObject = null;
					}
					Action action = delegate()
					{
						tileContext.Apply();
						this.Grid.InstantiatePlaceables((from i in this.Cells
						orderby i
						select i).ToList<int>(), (PlaceableModel placeable) => true, null);
						this.MarkersEnabled = true;
					};
					// With a positive delay, tiles, placeables and markers change later, while the
					// locked object and teasers change immediately.
					if (instantiationDelay > 0f)
					{
						DelayedCallController.DelayCall(instantiationDelay, action, false);
					}
					else
					{
						action();
					}
				}
				// Teasers exist only while the region is fully locked.
				this.UpdateTeasers(state == TerrainState.FullyLocked);
			};
			return emptyContext;
		}

		private static bool FilterAllowedLockedRegionPlaceables(PlaceableModel placeable)
		{
			PlaceableDef def = placeable.Def;
			// A placeable with no definition is allowed. Only building type "debris" is excluded.
			return def == null || !(def.BuildingType == "debris");
		}

		/// <summary>
		/// Lists a 4×4 block whose top-left cell is the anchor, with rows one world width apart.
		/// For example, with width 100 and anchor 205, it returns 205–208, 305–308, 405–408 and
		/// 505–508.
		/// </summary>
		internal static List<int> GetBlockFromAnchor(int anchorCellId)
		{
			int width = (int)WorldManager.CurrentWorld.WorldSize.width;
			List<int> list = new List<int>();
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					int item = width * i + (anchorCellId + j);
					list.Add(item);
				}
			}
			return list;
		}

		/// <summary>
		/// Reuses an existing "teasers" child of the grid, or creates one with local coordinates
		/// kept.
		/// </summary>
		private static Transform GetTeaserParent(Component grid)
		{
			Transform transform = grid.transform.Find("teasers");
			if (transform == null)
			{
				transform = new GameObject("teasers").transform;
				transform.SetParent(grid.transform, false);
			}
			return transform;
		}

		/// <summary>
		/// Only changes state on a transition: it destroys the current teasers when hiding, and
		/// creates them when showing and none exist. Repeated calls therefore do not duplicate
		/// teasers.
		/// </summary>
		private void UpdateTeasers(bool visible)
		{
			bool flag = this.teasers != null && this.teasers.Length > 0;
			if (flag && !visible)
			{
				foreach (Teaser teaser in this.teasers)
				{
					teaser.Destroy(false);
				}
				this.teasers = null;
			}
			else if (!flag && visible)
			{
				// Entries whose marker is missing produce null and are filtered out.
				this.teasers = (from x in from x in this.Def.Teasers
				select this.CreateTeaser(x)
				where ObjectUtils.IsNotNull(x)
				select x).ToArray<Teaser>();
			}
		}

		private Teaser CreateTeaser(RegionDef.TeaserEntryDef teaserDef)
		{
			IMarker marker = this.Grid.GetMarker(teaserDef.MarkerId);
			if (marker == null)
			{
				Region.logger.Error("Missing marker with ID {0}; could not instantiate teaser object", new object[]{teaserDef.MarkerId});
				return null;
			}
			GameObject gameObject = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject>(teaserDef.AssetId);
			Teaser component = gameObject.GetComponent<Teaser>();
			// Parenting to the marker and resetting the transform places the teaser exactly at the
			// marker. Reparenting with world position kept then moves it under TeaserParent
			// without shifting it.
			component.transform.SetParent(marker.Transform, false);
			GameObjectUtils.ResetTransform(gameObject);
			component.transform.SetParent(this.TeaserParent, true);
			return component;
		}

		private LockedStateObject CreateLockedStateObject()
		{
			GameObject gameObject = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject>(this.Def.LockedStateAssetId);
			LockedStateObject component = gameObject.GetComponent<LockedStateObject>();
			component.transform.SetParent(this.Grid.transform, false);
			// Placed at the cell of the smallest anchor id.
			component.transform.position = this.Grid.GetCellAtIndex(this.Def.AnchorCellIds.Min<int>()).Position;
			return component;
		}
	}
}
