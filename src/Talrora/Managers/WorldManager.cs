/*
 * Loads every manager's definitions and most models in one fixed order, and keeps the registered
 * world models by id. It turns one registered model at a time into the current World built from
 * its asset. A game state registers a world with its config and state, then calls LoadWorld, which
 * first unloads the current world and drops its registration. The first player-owned world loaded
 * after start or Dispose also loads the placeable spawner models. UpdatePlayerAttributes pushes
 * the coin and storage capacities onto the player.
 */
using System.Collections.Generic;
using System.Linq;
using Core.AssetManager;
using gs.data;
using Talrora.DataModel;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Buildings;
using Talrora.Utils;
using UnityEngine;

namespace Talrora.Managers
{
	/// <summary>
	/// Loads every definition of the game once the data is in (LoadDefs), keeps the registered world models and
	/// builds the current world from its asset (LoadWorld). Config: "world.worlds.<name>", "world.sectors",
	/// "world.placeables"; a world's state is handed over by its game state.
	/// </summary>
	public static class WorldManager
	{
		public const string WORLDS_CONFIG_PATH = "world.worlds";
		public const string SECTORS_CONFIG_PATH = "world.sectors";
		public const string PLACEABLES_CONFIG_PATH = "world.placeables";
		private const string GRIDS_KEY = "grids";

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<DefaultLogger>();

		/// <summary>
		/// Maps world id to model; registering an id again replaces the previous model.
		/// </summary>
		private static Dictionary<string, WorldModel> worldModelMap = new Dictionary<string, WorldModel>();
		/// <summary>
		/// Set once the spawner models are loaded. Dispose resets it so they load again with the
		/// next player world.
		/// </summary>
		private static bool spawnersLoaded;

		public static World CurrentWorld { get; private set; }

		public static WorldModel CurrentWorldModel
		{
			get { return CurrentWorld != null ? CurrentWorld.Model : null; }
		}

		public static List<string> WorldNames
		{
			get { return Data.Opt<IDictionary<string, object>>(TalroraDataManager.Config, WORLDS_CONFIG_PATH, new Dictionary<string, object>()).Keys.ToList(); }
		}

		/// <summary>
		/// Loads the definitions of every manager (each after those it reads), then their models.
		/// </summary>
		public static void LoadDefs()
		{
			// All definitions load before any model. Several managers load only definitions here:
			// the order managers' LoadModels take a world state, and the spawner models load in
			// LoadWorld.
			ItemManager.LoadDefs();
			EconomyManager.LoadDefs();
			GoodsManager.LoadDefs();
			BuildingManager.LoadDefs();
			BuildingUpgradeManager.LoadDefs();
			StorageBuildingUpgradeManager.LoadDefs();
			BuildingBonusManager.LoadDefs();
			KittenBonusManager.LoadDefs();
			LockboxManager.LoadDefs();
			FishingManager.LoadDefs();
			CellTypeManager.LoadDefs();
			PlaceableManager.LoadDefs();
			GridManager.LoadDefs();
			RegionManager.LoadDefs();
			PlaceableSpawnerManager.LoadDefs();
			CharacterBarkManager.LoadDefs();
			ShopManager.LoadDefs();
			TimedOrdersManager.Instance.LoadDefs();
			UntimedOrdersManager.LoadDefs();
			ClanDataManager.LoadDefs();
			TalroraQuestManager.LoadDefs();

			ItemManager.LoadModels();
			EconomyManager.LoadModels();
			GoodsManager.LoadModels();
			BuildingManager.LoadModels();
			BuildingBonusManager.LoadModels();
			LockboxManager.LoadModels();
			FishingManager.LoadModels();
			CellTypeManager.LoadModels();
			PlaceableManager.LoadModels();
			GridManager.LoadModels();
			RegionManager.LoadModels();
			ClanDataManager.LoadModels();
			TalroraQuestManager.LoadModels();
		}

		public static void Init()
		{
			CameraManager.Init();
			CityPropertiesManager.Init();
			LootManager.Init();
			LockboxManager.Init();
			FishingManager.Init();
			BuildingBonusManager.Init();
		}

		public static void Dispose()
		{
			// The current world goes first, then the managers in roughly the reverse of their load
			// order, with WorldTimerManager last.
			UnloadCurrentWorld();
			worldModelMap.Clear();
			spawnersLoaded = false;

			PlaceableSpawnerManager.Dispose();
			TalroraQuestManager.Dispose();
			ClanDataManager.Dispose();
			UntimedOrdersManager.Dispose();
			TimedOrdersManager.Instance.Dispose();
			ShopManager.Dispose();
			TerrainManager.Dispose();
			CharacterBarkManager.Dispose();
			RegionManager.Dispose();
			GridManager.Dispose();
			PlaceableManager.Dispose();
			CellTypeManager.Dispose();
			FishingManager.Dispose();
			LockboxManager.Dispose();
			KittenBonusManager.Dispose();
			BuildingBonusManager.Dispose();
			BuildingUpgradeManager.Dispose();
			BuildingManager.Dispose();
			GoodsManager.Dispose();
			EconomyManager.Dispose();
			ItemManager.Dispose();
			LootManager.Dispose();
			CityPropertiesManager.Dispose();
			CameraManager.Dispose();
			WorldTimerManager.Dispose();
		}

		public static WorldModel RegisterWorld(string id, IDictionary<string, object> config, IDictionary<string, object> state, IDictionary<string, object> rootConfig)
		{
			IDictionary<string, object> sectorConfigs = Data.Get<IDictionary<string, object>>(rootConfig, "sectors");
			IDictionary<string, object> placeablesConfig = Data.Get<IDictionary<string, object>>(rootConfig, "placeables");

			// A new world's state gets the maps of its sectors and grids
			IDictionary<string, object> sectorsState = Data.GetOSD<IDictionary<string, object>>(state, WorldModel.SECTORS_STATE_KEY, new Dictionary<string, object>());
			// Each sector id listed in the world config gets a sector entry. A sector whose config
			// has no grids gets nothing more.
			foreach (object sectorId in Data.Get<List<object>>(config, WorldModel.SECTOR_IDS_KEY))
			{
				IDictionary<string, object> sectorState = Data.GetOSD<IDictionary<string, object>>(sectorsState, (string)sectorId, new Dictionary<string, object>());
				IDictionary<string, object> gridsConfig = Data.Opt<IDictionary<string, object>>(sectorConfigs, sectorId + "." + GRIDS_KEY, null);
				if (gridsConfig == null)
				{
					continue;
				}
				IDictionary<string, object> gridsState = Data.GetOSD<IDictionary<string, object>>(sectorState, GRIDS_KEY, new Dictionary<string, object>());
				foreach (string gridId in gridsConfig.Keys)
				{
					// The result is unused; the call is made only so that each configured grid
					// gets its entry in gridsState.
					Data.GetOSD<IDictionary<string, object>>(gridsState, gridId, new Dictionary<string, object>());
				}
			}

			WorldModel worldModel = new WorldModel(config, state, sectorConfigs, placeablesConfig);
			worldModelMap[id] = worldModel;
			return worldModel;
		}

		public static WorldModel GetRegisteredWorld(string id)
		{
			WorldModel worldModel;
			worldModelMap.TryGetValue(id, out worldModel);
			return worldModel;
		}

		/// <summary>
		/// Builds the registered world under the given parent and makes it the current world.
		/// </summary>
		public static World LoadWorld(string id, Transform parent)
		{
			// The model is fetched before UnloadCurrentWorld drops the current world's
			// registration, so reloading the current id still works. If a later step fails, no
			// world is current.
			WorldModel worldModel = GetRegisteredWorld(id);
			if (worldModel == null)
			{
				logger.Error("No world registered with id '{0}'.", id);
				return null;
			}

			UnloadCurrentWorld();

			GameObject worldObj = AssetManager.Instance.Instantiate<GameObject>(worldModel.AssetId);
			if (worldObj == null)
			{
				logger.Error("Unable to load world. AssetId: " + worldModel.AssetId);
				return null;
			}

			World world = worldObj.GetComponent<World>();
			if (world == null)
			{
				Object.Destroy(worldObj);
				logger.Error("World missing World component. AssetId: " + worldModel.AssetId);
				return null;
			}

			worldObj.transform.SetParent(parent, false);
			world.Id = id;
			// CurrentWorld is set before Init, so code reached from Init already sees this world
			// as current.
			CurrentWorld = world;
			world.Init(worldModel);

			// The player's spawners place their items in the player's own world
			if (!spawnersLoaded && worldModel.State == Data.Opt<IDictionary<string, object>>(TalroraDataManager.State, "world", null))
			{
				spawnersLoaded = true;
				PlaceableSpawnerManager.LoadModels();
			}

			return world;
		}

		public static void UnloadCurrentWorld()
		{
			if (CurrentWorld == null)
			{
				return;
			}

			World world = CurrentWorld;
			CurrentWorld = null;
			// The loop walks a copy because entries are removed during it. Every id pointing at
			// the unloaded model is dropped.
			foreach (KeyValuePair<string, WorldModel> pair in worldModelMap.ToList())
			{
				if (pair.Value == world.Model)
				{
					worldModelMap.Remove(pair.Key);
				}
			}
			world.Dispose();
			Object.Destroy(world.gameObject);
		}

		/// <summary>
		/// Sets the player's capacities from the world: coin cap for the level and the storage buildings' tiers.
		/// </summary>
		public static void UpdatePlayerAttributes()
		{
			// Capacities left unset keep the AttributeVo defaults, as when the coin cap curve or a
			// storage building is missing.
			PlayerModel.AttributeVo attributes = new PlayerModel.AttributeVo();

			if (PlayerModel.Instance.SoftCurrencyCapCurve != null)
			{
				attributes.CoinCapacity = PlayerModel.Instance.SoftCurrencyCapCurve.GetSoftCurrencyCapForLevel();
			}

			StorageBuilding goodsStorage = BuildingManager.GoodsStorageBuilding;
			if (goodsStorage != null)
			{
				// Capacity is looked up by the storage building's group id and current tier.
				attributes.GoodsStorageCapacity = StorageBuildingUpgradeManager.GetStorageBuildingCapacity(goodsStorage.Model.BuildingDef.GroupId, goodsStorage.Model.Tier);
			}

			StorageBuilding materialsStorage = BuildingManager.BuildingMaterialsStorageBuilding;
			if (materialsStorage != null)
			{
				attributes.BuildingMaterialsStorageCapacity = StorageBuildingUpgradeManager.GetStorageBuildingCapacity(materialsStorage.Model.BuildingDef.GroupId, materialsStorage.Model.Tier);
			}

			PlayerModel.Instance.UpdateAttributeValues(attributes, false);
		}
	}
}
