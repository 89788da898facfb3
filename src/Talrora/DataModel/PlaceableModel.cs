using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

using gs;
using gs.data;
using gs.util;

using Talrora;
using Talrora.GameStates;
using Talrora.GameStates.World;
using Talrora.Managers;
using Talrora.Utils;

namespace Talrora.DataModel
{
	/// <summary>
	/// A building placed by the user (room or structure)
	/// </summary>
	public class PlaceableModel : BaseModel
	{
		//////////// MAP KEY CONSTANTS
		
		// In map GS placeables info will live here
		public const string STATE_PATH = "world.placeables";
		public const string CONFIG_PATH = "world.placeables";
		public const string ID_KEY = "id";
		
		// Grid is inside the placeable
		public const string GRID_KEY = "grid";
		
		// The config uuid of THIS placeables known as placeable id. Def Id can be retrieved from the config.
		public const string PLACEABLE_ID_KEY = "placeableid";
		// The cell in which our domino resides.
		public const string ANCHOR_CELL_INDEX_KEY = "anchorcellindex";
		// The Orientation flags. 
		public const string ORIENTATION_KEY = "orientation";
		// The building id refers to what a BuildingModel will be.
        public const string BUILDING_ID_KEY = "buildingid";
        // the mesh rotation associated with the placeable
        public const string Y_MESH_ROTATION_KEY = "ymeshrotation";
        public const string INSTANCE_DATA_KEY = "instancedata";
		// The id of the first/initial building state (showing its art model)
		public const string INITIAL_BUILDING_STATE_ID_KEY = "initialbuildingstateid";
		// markers already added (used/adopted) by the building
		public const string ADOPTED_MARKERS_KEY = "adoptedmarkers";

		//////////// PROPERTIES
		
		private string id;
		
		/// <summary>
		/// These fields mirror state and config. Setters below update the field and the state
		/// together, so they stay in step.
		/// </summary>
		private int cachedAnchorCellIndex;
		private string cachedPlaceableId;
		private int cachedOrientation;
        private int cachedWidth;
        private int cachedHeight;
		private string cachedIconAssetId;
        private string cachedPlaceableTypeId;
        private string cachedAssetId;
		private string cachedBuildingId;
		private string definitionConfigPath;
		private GridModel gridModel;
		private GridModel parentGridModel;
        private int cachedYMeshRotation;
        private Dictionary<string, object> cachedInstanceData;

		public PlaceableModel(string id, IDictionary<string, object> config, IDictionary<string, object> state, IDictionary<string, object> placeablesConfig)
		{
			this.id = id;
			
			this.configData = config;
			this.stateData = state;
			
			// Config and state must be assigned before caching, because CacheGSData reads both.
			// The grid is built last.
			this.CacheGSData();
			this.SetupGrid(placeablesConfig);
		}
		
        private void SetupGrid(IDictionary<string, object> placeablesConfig)
        {
			// Unhook the old grid so it can no longer write its state into this placeable after
			// being replaced.
			if (this.gridModel != null)
			{
				this.gridModel.ModelChanged -= OnGridModelChanged;
				this.gridModel = null;
			}
			
			// The grid config is read with Get and the grid state with Opt, so a placeable with no
			// saved grid state still builds a grid.
			IDictionary<string, object> gridConfig = this.Config.Get<IDictionary<string, object>>(PlaceableModel.GRID_KEY);
			IDictionary<string, object> gridState = this.State.Opt<IDictionary<string, object>>(PlaceableModel.GRID_KEY);
			this.gridModel = new GridModel(gridConfig, gridState, placeablesConfig);
			this.gridModel.ModelChanged += OnGridModelChanged;

			// Every cell is reset to the default placeable flags, overriding whatever flags the
			// grid state carried.
			foreach (CellModel cell in this.gridModel.CellModels.Values)
            {
				cell.Flags = Talrora.GameStates.World.Cell.DefaultPlaceableFlags;
            }
        }

		// Used for replacement/editing purposes
		public void ChangePlaceableAndBuildingId(string newPlaceableId, string newBuildingId) 
		{
			PlaceableDef placeableDef = PlaceableManager.GetPlaceableDefFromBuildingId(newBuildingId);

			// The def must exist.
			if (placeableDef == null) 
			{
				// Each early return leaves config, grid and ids untouched, so a rejected
				// replacement changes nothing.
				return;
			}

			// Assure the building id also exists in the new def, otherwise we'll still be in a currupted state
			if (placeableDef.BuildingIds == null || !placeableDef.BuildingIds.Contains(newBuildingId)) 
			{
				return;
			}

			// Need config data specifically from the config map instead of from the config id key.
			// This is because we're not updating the state config id yet, we're just preloading the new config.
			var placeableConfig = TalroraDataManager.Config.Get<IDictionary<string, object>>(CONFIG_PATH);

			if (placeableConfig == null) 
			{
				return;
			}

			var placeableDefConfig = placeableConfig.Get<IDictionary<string, object>>(placeableDef.Id);

			// The placeable def config id we're trying to replace to does not exist
			if (placeableDefConfig == null) 
			{
				return;
			}

			// The config is swapped only after every lookup has succeeded.
			this.configData = placeableDefConfig;

			this.CacheGSData();

			// Use gridModel data from the new placeable config to set the grid
			this.SetupGrid(placeableConfig);

			// Set the new ids, no need to call CacheGSData again because we're already caching them right here.
			this.PlaceableId = newPlaceableId;
			this.BuildingId = newBuildingId;
		}
		
		//////////// PROPERTIES :: EVELUATED ONCE
		
		public PlaceableDef Def {
			get {
				// Looked up on every access from the building id; nothing is cached here.
				return PlaceableManager.GetPlaceableDefFromBuildingId(this.cachedBuildingId);
			}
		}
		public int AnchorCellIndex {
			get { return this.cachedAnchorCellIndex; }
			set { this.cachedAnchorCellIndex = value; this.SetStateProperty(PlaceableModel.ANCHOR_CELL_INDEX_KEY, value); }
		}
		// This id because the domino is just a visual representation of the config.
		public string PlaceableId {
			get { return this.cachedPlaceableId; }
			set { this.cachedPlaceableId = value; this.SetStateProperty(PlaceableModel.PLACEABLE_ID_KEY, value); }
		}
		// The building id is what helps us follow the state of the building.
		public string BuildingId {
			get { return this.cachedBuildingId; }
			set
			{
				this.cachedBuildingId = value;

				// A null or empty id removes the key from state instead of storing an empty value.
				if (string.IsNullOrEmpty(this.cachedBuildingId))
				{
					this.State.Del(PlaceableModel.BUILDING_ID_KEY);
				}
				else
				{
					this.SetStateProperty(PlaceableModel.BUILDING_ID_KEY, this.cachedBuildingId);
				}
			}
		}
		// The id of our state associated with the building
		public string InitialBuildingStateId {
			get { return this.State.Opt<string>(INITIAL_BUILDING_STATE_ID_KEY); }
			set { this.SetStateProperty<string>(INITIAL_BUILDING_STATE_ID_KEY, value, string.IsNullOrEmpty); }
		}
		// Markers already added (used/adopted) by the building
		public string[] AdoptedMarkers {
			// A missing key gives an empty array. A non-string element throws InvalidCastException
			// when ToArray runs.
			get { return this.State.Opt<IList<object>>(ADOPTED_MARKERS_KEY, new string[0]).Cast<string>().ToArray(); }
		}

		//////////// PROPERTIES :: EVALUATED ALWAYS
		
		public PlaceableUtils.Orientation Orientation {
			get { return (PlaceableUtils.Orientation)this.cachedOrientation; }
			set { this.cachedOrientation = (int)value; this.SetStateProperty(ORIENTATION_KEY, this.cachedOrientation); }
		}
		public int Width { get { return this.cachedWidth; } }
		public int Height { get { return this.cachedHeight; } }
		public string IconAssetId { get { return this.cachedIconAssetId; } }
		public string PlaceableTypeId { get { return this.cachedPlaceableTypeId; } }
        public string AssetId { get { return this.cachedAssetId; } }
		public string Id { get { return this.id; } }
		public int YMeshRotation { get { return cachedYMeshRotation; } }
        public GridModel ParentGridModel { get { return this.parentGridModel; } set { this.parentGridModel = value; } }

		
		//////////// METHODS
		
		public GridModel GridModel { get { return this.gridModel; } }

        public void CreateStateData(int anchorCellIndex, PlaceableUtils.Orientation orientation)
		{
            // Goes through the setters so both values reach state as well as the cache.
            this.AnchorCellIndex = anchorCellIndex;
            this.Orientation = orientation;			
		}
		
		protected override void CacheGSData()
		{
			if (!this.TryGetStateProperty(ANCHOR_CELL_INDEX_KEY, out this.cachedAnchorCellIndex, true))
			{
				// -1 marks an anchor cell that is absent from state.
				this.cachedAnchorCellIndex = -1;
			}
			if (!this.TryGetStateProperty(PLACEABLE_ID_KEY, out this.cachedPlaceableId, true))
			{
				// With no placeable id in state, it falls back to the config's own id.
				this.cachedPlaceableId = this.Config.Get<string>(PlaceableModel.ID_KEY);
			}
			if (!this.TryGetStateProperty(ORIENTATION_KEY, out this.cachedOrientation, true))
			{
				this.cachedOrientation = 0;
			}
            this.cachedWidth = this.Config.Get<int>("width");
            this.cachedHeight = this.Config.Get<int>("height");
			this.cachedIconAssetId = this.Config.Get<string>("iconassetid");
            this.cachedPlaceableTypeId = this.Config.Get<string>("placeabletypeid");
            this.cachedAssetId = this.Config.Get<string>("assetid");
			// Building id, mesh rotation and instance data keep their defaults (null, 0, null)
			// when missing from state.
			this.TryGetStateProperty(BUILDING_ID_KEY, out this.cachedBuildingId, true);
			this.TryGetStateProperty(Y_MESH_ROTATION_KEY, out this.cachedYMeshRotation, true);
			this.TryGetStateProperty(PlaceableModel.INSTANCE_DATA_KEY, out this.cachedInstanceData, true);
		}
		
		private void OnGridModelChanged(object sender, EventArgs e)
		{
            // An empty grid state deletes the key so no empty map is kept in this placeable's
            // state.
            if (this.gridModel.State.Any() == false)
			{
				this.State.Del(GRID_KEY);
			}
			else
			{
				this.State.Set<IDictionary<string, object>>(GRID_KEY, this.gridModel.State);
			}
			
			this.DispatchModelChanged();
		}

        public bool TryGetInstanceData<T>(string key, out T data)
        {
            if (this.cachedInstanceData != null && this.cachedInstanceData.ContainsKey(key))
            {
                // A stored value of another type throws InvalidCastException here instead of
                // returning false.
                data = (T)this.cachedInstanceData[key];
                return true;
            }
            else
            {
                data = default(T);
                return false;
            }
        }

        public void SetInstanceData<T>(string key, T data)
        {
            if (this.cachedInstanceData == null)
            {
                this.cachedInstanceData = new Dictionary<string, object>();
            }
            if (this.cachedInstanceData.ContainsKey(key))
            {
                this.cachedInstanceData[key] = data;
            }
            else
            {
                this.cachedInstanceData.Add(key, data);
            }
            // The whole dictionary is written back on every set. The predicate reports an empty
            // dictionary.
            this.SetStateProperty(PlaceableModel.INSTANCE_DATA_KEY, this.cachedInstanceData, (x)=> !x.Any());
        }

        public bool HasGridModel
        {
            get { return !(this.gridModel == null); }
        }
	}
}
