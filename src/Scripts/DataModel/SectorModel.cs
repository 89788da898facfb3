using gs.data;
using gs.util;
using System.Collections.Generic;
using System.Linq;

namespace Talrora.DataModel {

	/// <summary>
	/// Holds sector config plus one GridModel per entry under "grids". Grid state is kept in this
	/// model's state under the same key.
	/// </summary>
	public class SectorModel : BaseModel {

		private const string ASSET_ID_KEY = "assetid";
		private const string GRIDS_KEY = "grids";

		private string cachedAssetId;
		
		// Grid models indexed by grid ID.
		private Dictionary<string, GridModel> gridModelMap = new Dictionary<string, GridModel>();

		public SectorModel(IDictionary<string, object> config, IDictionary<string, object> state, IDictionary<string, object> placeablesConfig) {
			this.configData = config;
			this.stateData = state;
			
			this.cachedAssetId = Data.Get<string>(this.Config, ASSET_ID_KEY);
			
			var gridsConfigData = Data.Get<IDictionary<string, object>>(this.Config, GRIDS_KEY);
			var gridsStateData = Data.Opt<IDictionary<string, object>>(this.State, GRIDS_KEY, null);
			foreach (var kvp in gridsConfigData) {
				Core.Profiling.SessionProfiler.RecordSample("Building grid model : " + kvp.Key);
				
				var gridConfigData = (IDictionary<string, object>) kvp.Value;
                var gridStateData = gridsStateData != null ? Data.Get<IDictionary<string, object>>(gridsStateData, kvp.Key) : null;
				var gridModel = new GridModel(gridConfigData, gridStateData, placeablesConfig);
				
				// The handler finds a grid's ID by searching gridModelMap, so every subscribed
				// grid must also be added to the map.
				gridModel.ModelChanged += OnGridModelChanged;
				
				this.gridModelMap.Add(kvp.Key, gridModel);
				
				Core.Profiling.SessionProfiler.RecordSample("End building grid model");
			}
		}

		/// <summary>
		/// ID of the asset from which to get the art prefab for this Sector.
		/// </summary>
		public string AssetId {
			get { return this.cachedAssetId; }
		}

		/// <summary>
		/// Returns a new list populated with the cached SectorGridModels instances.
		/// </summary>
		public List<GridModel> GetGridModels() {
			return new List<GridModel>(this.gridModelMap.Values);
		}

		/// <summary>
		/// Returns the cached SectorGridModel instance for the specified ID, or null.
		/// </summary>
		public GridModel GetGridModel(string gridId) {
			GridModel cachedGridModel;
			if (this.gridModelMap.TryGetValue(gridId, out cachedGridModel)) {
				return cachedGridModel;
			}
			else {
				return null;
			}
		}
		
		/// <summary>
		/// Returns any asset IDs referenced explicitly in the model and any referenced indirectly through sub-models.
		/// </summary>
		public override List<string> GetAssetIds() {
			var assetIds = new List<string>();
			// The sector's own asset comes first. IDs from grids are appended as they are,
			// duplicates included.
			assetIds.Add(this.AssetId);
			
			foreach (var gridModel in this.gridModelMap.Values) {
				var subModelAssetIds = gridModel.GetAssetIds();
				if (subModelAssetIds != null && subModelAssetIds.Count > 0) {
					assetIds.AddRange(subModelAssetIds);
				}
			}
			return assetIds;
		}
		
		/// <summary>
		/// Handler for receiving notifications from a grid model when its state is updated.
		/// </summary>
		void OnGridModelChanged (object sender, System.EventArgs e) {
			var grid = (GridModel) sender;
			// Reverse lookup by reference. First throws if the grid is not in the map.
			var id = this.gridModelMap.First(x => x.Value == grid).Key;
			
			var grids = Data.Opt<IDictionary<string, object>>(this.State, GRIDS_KEY, null);
			
			// Non-empty grid state is stored under the grid's ID, and the grids container is
			// created on demand. Empty state removes the entry, and the container is removed once
			// it is empty, so state never keeps empty grid entries.
			if (grid.State.Any()) {
				if (grids == null) {
					grids = (Dictionary<string, object>) Data.Obj();
					Data.Set(this.State, GRIDS_KEY, grids);
				}
				Data.Set(grids, id, grid.State);
			}
			else if (grids != null) {
				Data.Del(grids, id);
				if (!grids.Any()) {
					Data.Del(this.State, GRIDS_KEY);
				}
			}
		}
	};
}
