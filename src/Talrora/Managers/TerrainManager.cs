/*
 * Reads the terrain-set manifest from config afresh on every access. AssetIdsToLoad lists the
 * distinct asset ids of both the regular and the special sets, for loading ahead of time.
 * LoadTerrainSets then fetches those assets from AssetManager, so it must run after they are
 * loaded. Special sets are keyed by terrain state. The drawer's categories and items are built
 * lazily and sorted, and Dispose clears the sets and drops the cached lists, so the next access
 * rebuilds them.
 */
using System.Collections.Generic;
using System.Linq;
using Core.AssetManager;
using gs.data;
using Talrora.DataModel;
using Talrora.DataModel.Terrain;
using Talrora.GameStates.World.Terrain;

namespace Talrora.Managers
{
	/// <summary>
	/// The terrain: its tile sets, listed by config "terrainsetmanifest" in the shape TerrainSetManifest.ToJson
	/// writes ({terrainsets: [asset id], specialterrainsets: [{state, set}], doodads}), and the terrain items of
	/// the terrain drawer (configs "terrain" and "terraincategories").
	/// </summary>
	public static class TerrainManager
	{
		public const string MANIFEST_CONFIG_PATH = "terrainsetmanifest";

		private static List<TerrainSet> terrainSets = new List<TerrainSet>();
		private static Dictionary<TerrainState, TerrainSet> specialTerrainSets = new Dictionary<TerrainState, TerrainSet>();
		private static List<TerrainCategoryDef> categories;
		private static List<TerrainItemDef> terrainItemDefs;

		private static IDictionary<string, object> Manifest
		{
			// A missing manifest gives an empty dictionary, so every list derived from it is
			// empty.
			get { return Data.Opt<IDictionary<string, object>>(TalroraDataManager.Config, MANIFEST_CONFIG_PATH, new Dictionary<string, object>()); }
		}

		private static List<string> TerrainSetAssetIds
		{
			// Each entry is cast to string, so an entry of another type makes the cast throw.
			get { return Data.Opt<List<object>>(Manifest, TerrainSetManifest.TERRAIN_SETS_KEY, new List<object>()).Select(id => (string)id).ToList(); }
		}

		private static List<object> SpecialTerrainSetEntries
		{
			get { return Data.Opt<List<object>>(Manifest, TerrainSetManifest.SPECIAL_TERRAIN_SETS_KEY, new List<object>()); }
		}

		public static List<string> AssetIdsToLoad
		{
			get
			{
				// Distinct means a set listed both as regular and as special is loaded only once.
				return TerrainSetAssetIds
					.Concat(SpecialTerrainSetEntries.Select(entry => Data.Get<string>(entry, TerrainSetManifest.SpecialTerrainSet.SET_KEY)))
					.Where(id => !string.IsNullOrEmpty(id)).Distinct().ToList();
			}
		}

		public static List<TerrainSet> TerrainSets
		{
			get { return terrainSets; }
		}

		public static DoodadConfig DoodadConfig
		{
			// Passes null to FromJson when the manifest has no doodads entry.
			get { return DoodadConfig.FromJson(Data.Opt<IDictionary<string, object>>(Manifest, TerrainSetManifest.DOODADS_CONFIG_KEY, null)); }
		}

		/// <summary>Locked regions show the flood terrain when the manifest has a set for them.</summary>
		public static bool UseFlood
		{
			get { return GetSpecialTerrainSet(TerrainState.FullyLocked) != null; }
		}

		/// <summary>Takes the loaded terrain set assets (they are among the world's assets to load).</summary>
		public static void LoadTerrainSets()
		{
			// Replaces the list in manifest order, one Get per asset id.
			terrainSets = TerrainSetAssetIds.Select(id => AssetManager.Instance.Get<TerrainSet>(id)).ToList();
			specialTerrainSets.Clear();
			foreach (object entry in SpecialTerrainSetEntries)
			{
				// The state is stored as an int; if two entries name the same state, the later one
				// wins.
				TerrainState state = (TerrainState)Data.Get<int>(entry, TerrainSetManifest.SpecialTerrainSet.STATE_KEY);
				specialTerrainSets[state] = AssetManager.Instance.Get<TerrainSet>(Data.Get<string>(entry, TerrainSetManifest.SpecialTerrainSet.SET_KEY));
			}
		}

		public static TerrainSet GetSpecialTerrainSet(TerrainState state)
		{
			TerrainSet set;
			// An unknown state leaves set null, which UseFlood relies on.
			specialTerrainSets.TryGetValue(state, out set);
			return set;
		}

		public static List<TerrainCategoryDef> Categories
		{
			get
			{
				if (categories == null)
				{
					// Built on first read and kept until Dispose resets it.
					categories = Data.Opt<IDictionary<string, object>>(TalroraDataManager.Config, TerrainCategoryDef.CONFIG_PATH, new Dictionary<string, object>()).Keys.Select(id => new TerrainCategoryDef(id)).ToList();
					categories.Sort(TerrainCategoryDef.DisplaySort);
				}
				return categories;
			}
		}

		public static List<TerrainItemDef> GetTerrainItemDefsByCategory(string category)
		{
			if (terrainItemDefs == null)
			{
				terrainItemDefs = Data.Opt<IDictionary<string, object>>(TalroraDataManager.Config, TerrainItemDef.CONFIG_PATH, new Dictionary<string, object>()).Keys.Select(id => new TerrainItemDef(id)).ToList();
				terrainItemDefs.Sort(TerrainItemDef.DisplaySort);
			}
			// Returns a new filtered list on each call, keeping the display-sorted order.
			return terrainItemDefs.Where(def => def.Category == category).ToList();
		}

		public static void Dispose()
		{
			terrainSets.Clear();
			specialTerrainSets.Clear();
			categories = null;
			terrainItemDefs = null;
		}
	}
}
