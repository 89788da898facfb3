/*
 * Builds and serves cell type definitions and their prefab definitions from the world.celltypes
 * table in the game config. LoadDefs clears both maps, creates one CellTypeDef per table key, then
 * gives each cell type a list of prefab defs built from its own config path. The lookups return
 * null until it has run. Lookups go by cell type id, by prefab id across all types, or by shop id
 * within one type, and each returns null when nothing matches.
 */
using gs;
using gs.data;
using Talrora.DataModel;
using Talrora.Misc;
using System.Collections.Generic;

namespace Talrora.Managers
{
	public static class CellTypeManager
	{
		public const string DEFAULT_CELLTYPE_ID = "";
		public const string ALL_CELLTYPE_ID = ""; //use when something can apply to all cell types

		public const int DEFAULT_WALK_PENALTY = 300;

		private static string CELL_TYPE_PREFABS_PATH = "celltypeprefabs";
		private static Dictionary<string, CellTypeDef> cellTypeDefMap = new Dictionary<string, CellTypeDef>();
		private static Dictionary<string, List<CellTypePrefabDef>> cellTypePrefabMap = new Dictionary<string, List<CellTypePrefabDef>>();

		public static void LoadDefs()
		{
			cellTypeDefMap.Clear();
			cellTypePrefabMap.Clear();
			
			Dictionary<string, object> cellTypesTable = Data.Get<Dictionary<string, object>>(TalroraDataManager.Config, "world.celltypes");

			foreach (string cellTypeId in cellTypesTable.Keys)
			{
				CellTypeDef def = new CellTypeDef(cellTypeId);
				cellTypeDefMap.Add(def.Id, def);
			}

			//Build the cell type prefab defs map
			foreach (CellTypeDef cellTypeDef in cellTypeDefMap.Values)
			{
				// Every cell type gets a list here, even one with no prefab ids. So
				// GetCellTypePrefabsForCellType returns an empty list rather than null for any
				// loaded type.
				cellTypePrefabMap.Add(cellTypeDef.Id, new List<CellTypePrefabDef>());

				//Create celltype prefab defs and add them to their respective lists
				for (int i = 0; i < cellTypeDef.CellTypePrefabIds.Count; i++)
				{
					// Each prefab def reads from the cell type's config path plus the prefab sub
					// path. For example, a type whose FullConfigPath is P reads its prefabs from
					// P.celltypeprefabs.
					CellTypePrefabDef cellTypePrefabDef = new CellTypePrefabDef(cellTypeDef.FullConfigPath + "." + CELL_TYPE_PREFABS_PATH, cellTypeDef.Id, cellTypeDef.CellTypePrefabIds[i]);
					cellTypePrefabMap[cellTypeDef.Id].Add(cellTypePrefabDef);
				}
			}
		}

		public static void LoadModels()
		{
			
		}

		public static void Dispose()
		{
			cellTypeDefMap.Clear();
		}
		
		public static CellTypeDef GetCellTypeDef(string cellTypeId)
		{
			if (string.IsNullOrEmpty(cellTypeId)) { return null; }
			
			CellTypeDef result;
			
			if (cellTypeDefMap.TryGetValue(cellTypeId, out result))
			{
				return result;
			}
			
			return null;
		}

		public static CellTypeDef GetCellTypeDefForPrefab(string cellTypePrefabId)
		{
			// Linear search over every prefab list. The first prefab with a matching id wins, and
			// its owning type is then looked up again by its cell type id.
			foreach (List<CellTypePrefabDef> defs in cellTypePrefabMap.Values)
			{
				for (int i = 0; i < defs.Count; i++)
				{
					if (defs[i].Id == cellTypePrefabId)
					{
						return GetCellTypeDef(defs[i].CellTypeId);
					}
				}
			}

			return null;
		}

		public static List<CellTypePrefabDef> GetCellTypePrefabsForCellType(string cellTypeId)
		{
			if (!cellTypePrefabMap.ContainsKey(cellTypeId)) { return null; }

			// Returns the stored list itself, so a caller that adds or removes entries changes
			// what every later lookup sees.
			return cellTypePrefabMap[cellTypeId];
		}

		public static CellTypePrefabDef GetCellTypePrefabDefFromShopId(string cellTypeId, string cellTypePrefabShopId)
		{
			if (string.IsNullOrEmpty(cellTypeId) || string.IsNullOrEmpty(cellTypePrefabShopId))
			{
				return null;
			}

			List<CellTypePrefabDef> defs = GetCellTypePrefabsForCellType(cellTypeId);
			if (defs == null) { return null; }

			for (int i = 0; i < defs.Count; i++)
			{
				if (defs[i].ShopId == cellTypePrefabShopId)
				{
					return defs[i];
				}
			}

			return null;
		}

		public static CellTypePrefabDef GetCellTypePrefabDefFromId(string cellTypeId, string cellTypePrefabId)
		{
			if (string.IsNullOrEmpty(cellTypeId) || string.IsNullOrEmpty(cellTypePrefabId))
			{
				return null;
			}

			List<CellTypePrefabDef> defs = GetCellTypePrefabsForCellType(cellTypeId);
			if (defs == null) { return null; }

			for (int i = 0; i < defs.Count; i++)
			{
				if (defs[i].Id == cellTypePrefabId)
				{
					return defs[i];
				}
			}

			return null;
		}

		public static List<CellTypePrefabDef> GetCellTypePrefabs()
		{
			// A new list is built on each call, so callers may change it without touching the
			// maps.
			List<CellTypePrefabDef> defs = new List<CellTypePrefabDef>();

			foreach (List<CellTypePrefabDef> def in cellTypePrefabMap.Values)
			{
				defs.AddRange(def);
			}

			return defs;
		}

		public static bool IsDefaultCellType(string cellTypeId)
		{
			return string.IsNullOrEmpty(cellTypeId) || cellTypeId == CellTypeManager.DEFAULT_CELLTYPE_ID || cellTypeId == CellTypeManager.ALL_CELLTYPE_ID;
		}
	}
}
