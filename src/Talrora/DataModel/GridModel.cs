/*
 * Builds a grid's cell models, optional terrain model and placeable models from its config and
 * state maps, and keeps the state map in step with them. Each sub-model's ModelChanged handler
 * copies that sub-model's state into this grid's state at its own path, then raises this grid's
 * change, so changes flow up through nested grids. Placeables in state are kept only when their
 * placeableid has an entry in placeablesConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using gs.data;
using Talrora.DataModel.Terrain;

namespace Talrora.DataModel
{
	/// <summary>
	/// One grid of a sector (or of a placeable): its Width x Height cells, optional terrain and the placeables on it.
	/// Config: width, height, cells {index: cell config}, terrain {seed, types}.
	/// State: cells {index: cell state}, terrain {b&lt;block&gt;: type}, placeables {id: placeable state}.
	/// Placeable configs come from placeablesConfig by the state's placeableid.
	/// </summary>
	public class GridModel : BaseModel
	{
		public const string WIDTH_KEY = "width";
		public const string HEIGHT_KEY = "height";
		public const string CELLS_KEY = "cells";
		public const string TERRAIN_KEY = "terrain";
		public const string PLACEABLES_KEY = "placeables";

		private readonly IDictionary<string, object> placeablesConfig;
		private Dictionary<int, CellModel> cellModels = new Dictionary<int, CellModel>();
		private Dictionary<string, PlaceableModel> placeableModels = new Dictionary<string, PlaceableModel>();
		private TerrainGridModel terrainGridModel;

		public GridModel(IDictionary<string, object> config, IDictionary<string, object> state, IDictionary<string, object> placeablesConfig)
		{
			// A null config or state becomes an empty map, so a missing grid gives a 0 x 0 grid
			// with no cells, terrain or placeables.
			configData = config ?? Data.Obj();
			stateData = state ?? Data.Obj();
			this.placeablesConfig = placeablesConfig;

			Width = Data.Opt<int>(Config, WIDTH_KEY, 0);
			Height = Data.Opt<int>(Config, HEIGHT_KEY, 0);

			IDictionary<string, object> emptyCellConfig = Data.Obj();
			// One cell is made per index from 0 to Width*Height-1, keyed by the index as a string
			// in both maps; a 3 x 2 grid makes cells "0" to "5". Cells absent from config share
			// one empty config map, and cells absent from state get null state.
			for (int i = 0; i < Width * Height; i++)
			{
				string key = i.ToString();
				IDictionary<string, object> cellConfig = Data.Opt<IDictionary<string, object>>(Config, CELLS_KEY + "." + key, null) ?? emptyCellConfig;
				IDictionary<string, object> cellState = Data.Opt<IDictionary<string, object>>(State, CELLS_KEY + "." + key, null);
				CellModel cellModel = new CellModel(cellConfig, cellState);
				// key is declared inside the loop, so each handler captures its own cell's path.
				cellModel.ModelChanged += (sender, e) => OnSubModelChanged(CELLS_KEY + "." + key, cellModel.State);
				cellModels.Add(i, cellModel);
			}

			IDictionary<string, object> terrainConfig = Data.Opt<IDictionary<string, object>>(Config, TERRAIN_KEY, null);
			if (terrainConfig != null)
			{
				IDictionary<string, object> terrainState = Data.Opt<IDictionary<string, object>>(State, TERRAIN_KEY, null) ?? Data.Obj();
				// Terrain is built only when the config has a terrain map, and a missing terrain
				// state starts as a new empty map. Height is passed before Width.
				terrainGridModel = new TerrainGridModel(Height, Width, terrainConfig, terrainState);
				terrainGridModel.ModelChanged += (sender, e) => OnSubModelChanged(TERRAIN_KEY, terrainGridModel.State);
			}

			IDictionary<string, object> placeablesState = Data.Opt<IDictionary<string, object>>(State, PLACEABLES_KEY, null);
			if (placeablesState != null)
			{
				foreach (KeyValuePair<string, object> entry in placeablesState)
				{
					// State entries that are not maps, lack a placeableid, or whose id has no
					// config are skipped. Their state stays in this grid's state unchanged.
					IDictionary<string, object> placeableState = Data.As(entry.Value) as IDictionary<string, object>;
					string placeableId = placeableState != null ? Data.Opt<string>(placeableState, PlaceableModel.PLACEABLE_ID_KEY, null) : null;
					IDictionary<string, object> placeableConfig = placeableId != null && placeablesConfig != null ? Data.Opt<IDictionary<string, object>>(placeablesConfig, placeableId, null) : null;
					if (placeableConfig == null)
					{
						continue;
					}
					AddPlaceableModel(new PlaceableModel(entry.Key, placeableConfig, placeableState, placeablesConfig));
				}
			}
		}

		public int Width { get; private set; }
		public int Height { get; private set; }

		/// <summary>Swaps the width and height, for a rotated grid.</summary>
		public void SwapDimensions()
		{
			// Only the two numbers swap; the cell models keep their keys.
			int width = Width;
			Width = Height;
			Height = width;
		}

		public IDictionary<int, CellModel> CellModels
		{
			get { return cellModels; }
		}

		public CellModel GetCellModel(int index)
		{
			CellModel cellModel;
			return cellModels.TryGetValue(index, out cellModel) ? cellModel : null;
		}

		public TerrainGridModel TerrainGridModel
		{
			get { return terrainGridModel; }
		}

		/// <summary>
		/// The placeables on this grid; with recursive, also those on the grids of these placeables.
		/// </summary>
		public List<PlaceableModel> GetPlaceableModels(bool recursive = false)
		{
			// Top-level placeables come first, then each nested grid's placeables, depth first.
			// Each call returns a new list.
			List<PlaceableModel> result = new List<PlaceableModel>(placeableModels.Values);
			if (recursive)
			{
				foreach (PlaceableModel placeableModel in placeableModels.Values)
				{
					if (placeableModel.HasGridModel)
					{
						result.AddRange(placeableModel.GridModel.GetPlaceableModels(true));
					}
				}
			}
			return result;
		}

		public bool IsPlaceableRegistered(PlaceableModel placeableModel)
		{
			return placeableModel != null && placeableModels.ContainsKey(placeableModel.Id);
		}

		/// <summary>
		/// Puts the placeable on this grid, its state saved under this grid's "placeables".
		/// </summary>
		public void RegisterPlaceable(PlaceableModel placeableModel)
		{
			// A placeable whose id is already present is ignored, even if it is a different
			// object.
			if (placeableModel == null || IsPlaceableRegistered(placeableModel))
			{
				return;
			}
			AddPlaceableModel(placeableModel);
			placeableModel.ParentGridModel = this;
			// Its state is written under "placeables.<id>" at once, or that path is removed when
			// the state is empty, and then this grid's change is raised.
			OnSubModelChanged(PLACEABLES_KEY + "." + placeableModel.Id, placeableModel.State);
		}

		public void UnregisterPlaceable(string placeableId)
		{
			PlaceableModel placeableModel;
			if (placeableId == null || !placeableModels.TryGetValue(placeableId, out placeableModel))
			{
				return;
			}
			// Unhooking first stops later changes of the removed placeable from writing its state
			// back. The null state deletes its path.
			placeableModel.ModelChanged -= OnPlaceableModelChanged;
			placeableModels.Remove(placeableId);
			OnSubModelChanged(PLACEABLES_KEY + "." + placeableId, null);
		}

		public override List<string> GetAssetIds()
		{
			List<string> assetIds = new List<string>();
			foreach (CellModel cellModel in cellModels.Values)
			{
				List<string> cellAssetIds = cellModel.GetAssetIds();
				if (cellAssetIds != null)
				{
					assetIds.AddRange(cellAssetIds);
				}
			}
			foreach (PlaceableModel placeableModel in placeableModels.Values)
			{
				assetIds.Add(placeableModel.AssetId);
				if (placeableModel.HasGridModel)
				{
					assetIds.AddRange(placeableModel.GridModel.GetAssetIds());
				}
			}
			// Cell assets, each placeable's asset and nested grid assets are gathered, then
			// duplicates are dropped.
			return assetIds.Distinct().ToList();
		}

		private void AddPlaceableModel(PlaceableModel placeableModel)
		{
			// The indexer replaces any placeable with the same id, whereas cells are added with
			// Add.
			placeableModels[placeableModel.Id] = placeableModel;
			placeableModel.ParentGridModel = this;
			placeableModel.ModelChanged += OnPlaceableModelChanged;
		}

		private void OnPlaceableModelChanged(object sender, EventArgs e)
		{
			PlaceableModel placeableModel = (PlaceableModel)sender;
			OnSubModelChanged(PLACEABLES_KEY + "." + placeableModel.Id, placeableModel.State);
		}

		/// <summary>
		/// Keeps a sub-model's state at path in this grid's state (removed when empty), then tells the owner.
		/// </summary>
		private void OnSubModelChanged(string path, IDictionary<string, object> subState)
		{
			// Empty state counts as no state: placeable state {} deletes the path instead of being
			// stored. The change is raised in either case.
			if (subState != null && subState.Count > 0)
			{
				Data.Set(State, path, subState);
			}
			else if (Data.Has(State, path))
			{
				Data.Del(State, path);
			}
			DispatchModelChanged();
		}
	}
}
