/*
 * Keeps a static registry of placed buildings keyed by id, and answers lookups over building
 * definitions that come from ItemManager. It maps building type strings to the building, model and
 * action classes made for them. LoadDefs fills production slot definitions from config,
 * AddBuilding registers buildings and caches the special ones, Begin starts every registered
 * building, and Dispose disposes them and clears the collections. Production buildings are
 * registered separately through RegisterProductionBuilding, which routes their good-produced
 * callback into a static event and a global event dispatch. Construction start and finish are also
 * passed on to subscribers through two events.
 */
using gs;
using gs.data;
using gs.log;
using gs.util;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.GameStates;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Actions;
using Talrora.GameStates.World.Buildings;
using Talrora.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Core;

namespace Talrora.Managers{
	public static class BuildingManager{
		public const int ASSUMED_TOWNHALL_TIER = 1;

		/// <summary>
		/// Type ids used as keys in the three maps below, and compared with
		/// BuildingDef.BuildingType in GetBuildingDefs and GetProducableGoodsListForBuilding.
		/// </summary>
		public const string BUILDING_TYPE_NONE 	= "none";
		public const string BUILDING_TYPE_PRODUCTION 	= "production";
		public const string BUILDING_TYPE_ANIMAL_PRODUCTION = "animalproduction";
        public const string BUILDING_TYPE_TOWNHALL 		= "townhall";
		public const string BUILDING_TYPE_STORAGE 		= "storage";
		public const string BUILDING_TYPE_FARM = "farm";
        public const string BUILDING_TYPE_TRAINSTATION = "trainstation";
        public const string BUILDING_TYPE_TIMEDORDERS = "timedorders";
        public const string BUILDING_TYPE_TIMEDORDERS_DILAPIDATED = "timedorders-dilapidated";
		public const string BUILDING_TYPE_COWPASTURE       = "cowpasture";
		public const string BUILDING_TYPE_FISHING_POND     = "fishingpond";
		public const string BUILDING_TYPE_FEEDING = "feeding";
		public const string BUILDING_TYPE_DEBRIS = "debris";
		public const string BUILDING_TYPE_DECORATION = "decoration";
		public const string BUILDING_TYPE_STATIC = "static";
        public const string BUILDING_TYPE_HARVESTABLE_TREE = "harvestabletree";
	    public const string BUILDING_TYPE_LOCKBOX = "lockbox";
		public const string BUILDING_TYPE_CLAN = "clubhouse";

		public const string BULDING_GROUP_BANK = "bank";
		/// <summary>
		/// Group ids that AddBuilding compares with Model.GroupId to pick which storage field to
		/// fill; GetStorageBuildingByGroup compares against them too.
		/// </summary>
		public const string BUILDING_GROUP_GOODS_WAREHOUSE = "goodswarehouse";
		public const string BUILDING_GROUP_BUILDING_MATERIALS_WAREHOUSE = "buildmatswarehouse";

		/// <summary>
		/// Signature of the event raised by OnBuildingGoodProducedCallback, which receives the
		/// building and the id of the good it produced.
		/// </summary>
		public delegate void BuildingGoodProducedHandler( ProductionBuilding building, string goodProduced );
		public static event BuildingGoodProducedHandler OnBuildingGoodProduced;

		/// <summary>
		/// Raised only through BuildingConstructed and BuildingConstructionStarted below, each of
		/// which passes the affected building to every subscriber.
		/// </summary>
		public static event Action<BaseBuilding> BuildingConstructedEvent;
		public static event Action<BaseBuilding> BuildingConstructionStartedEvent;

		// Some buildings are special. We'll enounter them often so we index here
		private static TownHallBuilding townHallBuilding;
		/// <summary>
		/// AddBuilding is the only code that sets these fields, and the last matching building
		/// added wins; RemoveBuilding and Dispose leave them as they are.
		/// </summary>
		private static TrainStationBuilding trainStationBuilding;
		private static TimedOrdersBuilding timedOrdersBuilding;
		private static StorageBuilding goodsStorageBuilding;
		private static StorageBuilding buildingMaterialsStorageBuilding;
		private static FeedingBuilding feedingBuilding;
		private static FishingPondBuilding fishingBuilding;
		/// <summary>
		/// Maps a type id to its building class, and "none" maps to null; production and
		/// animalproduction share ProductionBuilding, so the two differ only in their model and
		/// action entries.
		/// </summary>
		public static Dictionary<string,Type> PlaceableBuildingsMap = new Dictionary<string,Type>() {
			{ BUILDING_TYPE_NONE, 				null },
			{ BUILDING_TYPE_PRODUCTION, 		typeof(ProductionBuilding) },
			{ BUILDING_TYPE_ANIMAL_PRODUCTION, 	typeof(ProductionBuilding) },
			{ BUILDING_TYPE_FEEDING, typeof(FeedingBuilding) },
			{ BUILDING_TYPE_TOWNHALL, 			typeof(TownHallBuilding) },
			{ BUILDING_TYPE_STORAGE, 			typeof(StorageBuilding) },
            { BUILDING_TYPE_DEBRIS, typeof(DebrisBuilding) },
            { BUILDING_TYPE_DECORATION, typeof(DecorationBuilding) },
			{ BUILDING_TYPE_FARM, typeof(FarmBuilding) },
			{ BUILDING_TYPE_STATIC, 			typeof(StaticBuilding) },
			{ BUILDING_TYPE_TIMEDORDERS,		typeof(TimedOrdersBuilding) },
			{ BUILDING_TYPE_TIMEDORDERS_DILAPIDATED,		typeof(TimedOrdersBuildingDilapidated) },
			{ BUILDING_TYPE_TRAINSTATION,		typeof(TrainStationBuilding) },
			{ BUILDING_TYPE_COWPASTURE, 		typeof(CowPastureBuilding) },
			{ BUILDING_TYPE_FISHING_POND,		typeof(FishingPondBuilding) },
			{ BUILDING_TYPE_HARVESTABLE_TREE, 	typeof(HarvestableTreeBuilding) },
			{ BUILDING_TYPE_LOCKBOX, 						typeof(LockboxBuilding) },
			{ BUILDING_TYPE_CLAN, 						typeof(ClanBuilding) }
		};

		/// <summary>
		/// Read by GetBuildingModelTypeFromTypeId and CreateBuildingModelFromTypeId; each listed
		/// class is built by reflection with (modelId, state), so it needs a constructor that takes
		/// those two arguments. Both timed-orders ids share TimedOrdersBuildingModel.
		/// </summary>
		public static Dictionary<string,Type> PlaceableBuildingModelsMap = new Dictionary<string,Type>() {
			{ BUILDING_TYPE_NONE, 				null },
			{ BUILDING_TYPE_PRODUCTION, 		typeof(ProductionBuildingModel) },
			{ BUILDING_TYPE_ANIMAL_PRODUCTION, 	typeof(ProductionBuildingModel) },
			{ BUILDING_TYPE_FEEDING, 			typeof(FeedingBuildingModel) },
			{ BUILDING_TYPE_TOWNHALL, 			typeof(TownHallBuildingModel) },
			{ BUILDING_TYPE_STORAGE, 			typeof(StorageBuildingModel) },
			{ BUILDING_TYPE_DEBRIS, 			typeof(DebrisBuildingModel) },
			{ BUILDING_TYPE_DECORATION,  		typeof(DecorationBuildingModel)},
			{ BUILDING_TYPE_FARM, 				typeof(FarmBuildingModel) },
			{ BUILDING_TYPE_STATIC, 			typeof(StaticBuildingModel) },
			{ BUILDING_TYPE_TIMEDORDERS,		typeof(TimedOrdersBuildingModel) },
			{ BUILDING_TYPE_TIMEDORDERS_DILAPIDATED,		typeof(TimedOrdersBuildingModel) },
			{ BUILDING_TYPE_TRAINSTATION,		typeof(TrainStationBuildingModel) },
			{ BUILDING_TYPE_COWPASTURE, 		typeof(CowPastureBuildingModel) },
			{ BUILDING_TYPE_FISHING_POND,		typeof(FishingPondBuildingModel) },
			{ BUILDING_TYPE_HARVESTABLE_TREE, 	typeof(HarvestableTreeBuildingModel) },
			{ BUILDING_TYPE_LOCKBOX,			typeof(LockboxBuildingModel) },
			{ BUILDING_TYPE_CLAN,				typeof(ClanBuildingModel) }
		};

		/// <summary>
		/// Read by CreateBuildingActionFromTypeId, which calls each class's parameterless
		/// constructor; trainstation and static have no entry, so they get null just as "none"
		/// does.
		/// </summary>
		public static Dictionary<string,Type> PlaceableBuildingActionMap = new Dictionary<string,Type>() {
			{ BUILDING_TYPE_NONE, 				null },
			{ BUILDING_TYPE_PRODUCTION, 		typeof(ManageProductionBuildingAction) },
			{ BUILDING_TYPE_ANIMAL_PRODUCTION, 	typeof(ManageAnimalProductionBuildingAction) },
			{ BUILDING_TYPE_FEEDING, typeof(ManageFeedingBuildingAction) },
			{ BUILDING_TYPE_TOWNHALL, 			typeof(ManageTownHallBuildingAction) },
            { BUILDING_TYPE_STORAGE, typeof(ManageStorageBuildingAction) },
            { BUILDING_TYPE_DEBRIS, typeof(ManageDebrisBuildingAction) },
            { BUILDING_TYPE_DECORATION, typeof(ManageDecorationBuildingAction) },
            { BUILDING_TYPE_TIMEDORDERS, typeof(ManageTimedOrdersBuildingAction) },
            { BUILDING_TYPE_TIMEDORDERS_DILAPIDATED, typeof(ManageTimedOrdersBuildingAction) },
			{ BUILDING_TYPE_FARM, 				typeof(ManageFarmBuildingAction) },
			{ BUILDING_TYPE_COWPASTURE, 		typeof(ManageCowPastureBuildingAction) },
			{ BUILDING_TYPE_FISHING_POND,		typeof(FishingAction) },
			{ BUILDING_TYPE_HARVESTABLE_TREE, 	typeof(ManageHarvestableTreeAction) },
			{ BUILDING_TYPE_LOCKBOX, typeof(ManageLockboxBuildingAction) },
			{ BUILDING_TYPE_CLAN, typeof(ManageClanBuildingAction) }
		};

		/// <summary>
		/// Holds every placed building by building.Id; PlacedBuildings returns this same dictionary
		/// rather than a copy.
		/// </summary>
		private static Dictionary<string, BaseBuilding> buildingMap = new Dictionary<string, BaseBuilding>();

		/// <summary>
		/// Holds the production buildings whose OnGoodProduced is wired to
		/// OnBuildingGoodProducedCallback.
		/// </summary>
		private static List<ProductionBuilding> productionBuildings = new List<ProductionBuilding>();

		/// <summary>
		/// Keyed by the config key, which is a building id or "default";
		/// GetProductionBuildingSlotDef falls back to "default".
		/// </summary>
		private static Dictionary<string, ProductionBuildingSlotDef> productionBuildingSlotDefs = new Dictionary<string, ProductionBuildingSlotDef>();

		private static gs.log.Logger logger = LoggerFactory.GetLogger<DefaultLogger>();

		/// <summary>
		/// Clears first so a repeated call rebuilds the table instead of throwing on a duplicate
		/// Add; each key of the "productionbuildingslots" config object becomes a slot def that is
		/// built from its id alone.
		/// </summary>
		public static void LoadDefs(){
			productionBuildingSlotDefs.Clear();
			Dictionary<string, object> productionBuildingSlotDefList = Data.Get<Dictionary<string, object>>(TalroraDataManager.Config, "productionbuildingslots");
			foreach(string defId in productionBuildingSlotDefList.Keys){
				productionBuildingSlotDefs.Add(defId, new ProductionBuildingSlotDef(defId));
			}
		}

		public static void LoadModels(){
		}

		/// <summary>
		/// Disposes every registered building and then clears all three collections; the cached
		/// special-building fields are left as they are.
		/// </summary>
		public static void Dispose(){
			foreach(string id in buildingMap.Keys){
				buildingMap[id].Dispose();
			}
			buildingMap.Clear();
			productionBuildings.Clear();
			productionBuildingSlotDefs.Clear();
		}

		/// <summary>
		/// Forwards Begin to each registered building in dictionary enumeration order, so buildings
		/// must be added before this call to be started.
		/// </summary>
		public static void Begin(){
			foreach(KeyValuePair<string, BaseBuilding> entry in buildingMap){
				entry.Value.Begin();
			}
		}

		/// <summary>
		/// A duplicate Id keeps the instance registered first, yet the caching below still runs
		/// with the new instance, so a special field can point at an object that is not in
		/// buildingMap.
		/// </summary>
		public static void AddBuilding(BaseBuilding building){
			if(!buildingMap.ContainsKey(building.Id)){
				buildingMap.Add(building.Id, building);
			}

			// The else-if chain caches each building under the first type test it passes; storage
			// buildings whose group is neither warehouse are registered but not cached.
			if(building is TownHallBuilding){
				townHallBuilding = building as TownHallBuilding;
			}else if(building is StorageBuilding){
				if(building.Model.GroupId == BUILDING_GROUP_GOODS_WAREHOUSE){
					goodsStorageBuilding = building as StorageBuilding;
					// The widgets are updated only when WorldUI exists at the moment of adding;
					// nothing here pushes the building to them later.
					if(WorldUI.Instance != null){
						WorldUI.Instance.GoodsStorageDeltaWidget.SetBuilding(goodsStorageBuilding);
					}
				}else if(building.Model.GroupId == BUILDING_GROUP_BUILDING_MATERIALS_WAREHOUSE){
					buildingMaterialsStorageBuilding = building as StorageBuilding;
					if(WorldUI.Instance != null){
						WorldUI.Instance.BuildingMaterialsStorageWidget.SetBuilding(buildingMaterialsStorageBuilding);
					}
				}
			}else if(building is TrainStationBuilding){
				trainStationBuilding = building as TrainStationBuilding;
			}else if(building is TimedOrdersBuilding){
				timedOrdersBuilding = building as TimedOrdersBuilding;
			}else if(building is FeedingBuilding){
				feedingBuilding = building as FeedingBuilding;
			}else if(building is FishingPondBuilding){
				fishingBuilding = building as FishingPondBuilding;
			}
		}

		/// <summary>
		/// An unknown id is ignored; production buildings are unregistered first so their callback
		/// stops firing. The building itself is not disposed here.
		/// </summary>
		public static void RemoveBuilding(string id){
			if(buildingMap.ContainsKey(id)){
				BaseBuilding building = buildingMap[id];
				if(building is ProductionBuilding){
					UnregisterProductionBuilding(building as ProductionBuilding);
				}
				buildingMap.Remove(id);
			}
		}

		/// <summary>
		/// Rejects null or empty ids up front, because Dictionary.TryGetValue throws on a null key.
		/// </summary>
		public static BaseBuilding GetBuilding(string id){
			if(string.IsNullOrEmpty(id)){ return null; }
			BaseBuilding result;
			if(buildingMap.TryGetValue(id, out result)){ return result; }
			return null;
		}

		/// <summary>
		/// Unknown or empty ids are skipped, so the result can be shorter than ids; a null array
		/// yields an empty list.
		/// </summary>
		public static List<BaseBuilding> GetBuildings(string[] ids){
			List<BaseBuilding> results = new List<BaseBuilding>();
			if(ids == null){ return results; }
			for(int i = 0; i < ids.Length; i++){
				BaseBuilding building = GetBuilding(ids[i]);
				if(building != null){
					results.Add(building);
				}
			}
			return results;
		}

		/// <summary>
		/// Matches the exact runtime type only, so passing a base class such as BaseBuilding finds
		/// no instances of its subclasses.
		/// </summary>
		public static List<BaseBuilding> GetBuildingsOfType(Type buildingType){
			List<BaseBuilding> results = new List<BaseBuilding>();
			foreach(BaseBuilding building in buildingMap.Values){
				if(building.GetType() == buildingType){ results.Add(building); }
			}
			return results;
		}

		/// <summary>
		/// Compares the group on the building's def (Model.BuildingDef.GroupId), not Model.GroupId.
		/// </summary>
		public static List<BaseBuilding> GetBuildingsOfGroup(string groupId){
			List<BaseBuilding> results = new List<BaseBuilding>();
			foreach(BaseBuilding building in buildingMap.Values){
				if(building.Model.BuildingDef.GroupId == groupId){ results.Add(building); }
			}
			return results;
		}

		public static List<BaseBuilding> GetBuildingsInState(BaseBuildingModel.BuildingStates buildingState){
			List<BaseBuilding> results = new List<BaseBuilding>();
			foreach(BaseBuilding building in buildingMap.Values){
				if(building.Model.BuildingState == buildingState){ results.Add(building); }
			}
			return results;
		}

		/// <summary>
		/// Takes a def id and returns every good whose required group matches that def's group,
		/// whatever the tier; returns null for an unknown def, unlike the list variant below, which
		/// returns an empty list.
		/// </summary>
		public static Dictionary<string, GoodsDef> GetProducableGoodsForBuilding(string buildingDefId){
			BuildingDef building = GetBuildingDef(buildingDefId);
			if(building == null){ return null; }
			Dictionary<string, GoodsDef> results = new Dictionary<string, GoodsDef>();
			IEnumerable<GoodsDef> goodsDefs = GoodsManager.GetGoodsDefs();
			foreach(GoodsDef goodDef in goodsDefs){
				if(goodDef.RequiredBuildingGroup == building.GroupId){
					results.Add(goodDef.Id, goodDef);
				}
			}
			return results;
		}

		/// <summary>
		/// Returns an empty list, never null, when the def is unknown or is not of the production
		/// type; otherwise returns goods matching both the group and the exact tier of that def.
		/// </summary>
		public static List<GoodsDef> GetProducableGoodsListForBuilding(string buildingDefId){
			List<GoodsDef> results = new List<GoodsDef>();
			BuildingDef building = GetBuildingDef(buildingDefId);
			if(building == null || building.BuildingType != BUILDING_TYPE_PRODUCTION){ return results; }
			IEnumerable<GoodsDef> goodsDefs = GoodsManager.GetGoodsDefs();
			foreach(GoodsDef goodDef in goodsDefs){
				if(goodDef.RequiredBuildingGroup == building.GroupId && goodDef.RequiredBuildingTier == building.Tier){
					results.Add(goodDef);
				}
			}
			return results;
		}

		/// <summary>
		/// Builds def ids by appending the tier number to buildingGroup, so "mill" with tier 3
		/// looks up "mill1", "mill2" and "mill3" and concatenates their goods in that order; a tier
		/// below 1 gives an empty list.
		/// </summary>
		public static List<GoodsDef> GetProducableGoodsForBuildingUpToTier(string buildingGroup, int tier){
			List<GoodsDef> results = new List<GoodsDef>();
			for(int i = 1; i <= tier; i++){
				List<GoodsDef> goodDefs = GetProducableGoodsListForBuilding(buildingGroup + i);
				if(goodDefs == null){ continue; }
				results.AddRange(goodDefs);
			}
			return results;
		}

		/// <summary>
		/// Returns null both for an unknown type id and for "none".
		/// </summary>
		public static Type GetBuildingModelTypeFromTypeId(string typeId){
			if(!PlaceableBuildingModelsMap.ContainsKey(typeId)){ return null; }
			return PlaceableBuildingModelsMap[typeId];
		}

		/// <summary>
		/// Returns null for unknown ids and for "none"; otherwise the mapped model class is
		/// constructed by reflection with (modelId, state).
		/// </summary>
		public static BaseBuildingModel CreateBuildingModelFromTypeId(string typeId, string modelId, IDictionary<string, object> state){
			if(!PlaceableBuildingModelsMap.ContainsKey(typeId) || PlaceableBuildingModelsMap[typeId] == null){ return null; }
			return (BaseBuildingModel)Activator.CreateInstance( PlaceableBuildingModelsMap[typeId], new object[] { modelId, state } );
		}

		/// <summary>
		/// Returns null for unknown ids and for ids mapped to null; otherwise it creates a new
		/// action instance on every call.
		/// </summary>
		public static ManageBuildingAction CreateBuildingActionFromTypeId(string typeId){
			if(!PlaceableBuildingActionMap.ContainsKey(typeId) || PlaceableBuildingActionMap[typeId] == null){ return null; }
			return (ManageBuildingAction)Activator.CreateInstance( PlaceableBuildingActionMap[typeId] );
		}

		/// <summary>
		/// With no type id it returns every BuildingDef; otherwise it keeps the defs whose
		/// BuildingType compares equal to typeId.
		/// </summary>
		public static List<BuildingDef> GetBuildingDefs(string typeId=null){
			List<BuildingDef> allBuildings = ItemManager.GetItemDefs<BuildingDef>().ToList();
			if(string.IsNullOrEmpty(typeId)){ return allBuildings; }
			List<BuildingDef> results = new List<BuildingDef>();
			foreach(BuildingDef building in allBuildings){
				if(!string.IsNullOrEmpty(typeId) && building.BuildingType.CompareTo(typeId) != 0 ){ continue; }
				results.Add(building);
			}
			return results;
		}

		public static BuildingDef GetBuildingDef(string buildingId){
			return ItemManager.GetItemDef<BuildingDef>(buildingId);
		}

		/// <summary>
		/// Returns the first def, in ItemManager's enumeration order, whose DebrisClearerId
		/// matches, or null if none does.
		/// </summary>
		public static BuildingDef GetBuildingDefByDebrisClearerId(string debrisClearerId){
			IEnumerable<BuildingDef> allBuildings = ItemManager.GetItemDefs<BuildingDef>();
			foreach(BuildingDef building in allBuildings){
				if(building.DebrisClearerId == debrisClearerId){ return building; }
			}
			return null;
		}

		/// <summary>
		/// Matches AccountLevelToUnlock exactly, so the result holds only the buildings unlocked at
		/// that level, not those unlocked at lower levels; shop items whose BuildingId has no def
		/// are skipped.
		/// </summary>
		public static List<BuildingDef> GetUnlockedBuildingDefsAtAccountLevel(uint accountLevel){
			List<BuildingDef> results = new List<BuildingDef>();
			List<ShopItemDef> shopItemDefs = ShopManager.GetShopItemDefsByCategory("building");
			for(int i = 0; i < shopItemDefs.Count; i++){
				if(shopItemDefs[i].AccountLevelToUnlock == accountLevel){
					BuildingDef buildingDef = BuildingManager.GetBuildingDef(shopItemDefs[i].BuildingId);
					if(buildingDef != null){
						results.Add(buildingDef);
					}
				}
			}
			return results;
		}

		public static List<BuildingDef> GetBuildingDefsInGroup(string buildingGroupId){
			List<BuildingDef> allBuildingDefs = ItemManager.GetItemDefs<BuildingDef>().ToList();
			List<BuildingDef> results = new List<BuildingDef>();
			foreach(BuildingDef building in allBuildingDefs){
				if(building.GroupId == buildingGroupId){
					results.Add(building);
				}
			}
			return results;
		}

		/// <summary>
		/// Which def comes back depends on ItemManager's enumeration order; returns null if the
		/// group has no defs.
		/// </summary>
		public static BuildingDef GetAnyBuildingDefFromGroup(string buildingGroupId){
			IEnumerable<BuildingDef> allBuildingDefs = ItemManager.GetItemDefs<BuildingDef>();
			foreach(BuildingDef building in allBuildingDefs){
				if(building.GroupId == buildingGroupId){
					return building;
				}
			}
			return null;
		}

		/// <summary>
		/// Adds one entry per placed building, so two placed buildings that share a def put that
		/// def in the list twice.
		/// </summary>
		public static List<BuildingDef> GetPlacedBuildingDefsInGroup(string buildingGroupId){
			List<BuildingDef> results = new List<BuildingDef>();
			foreach(BaseBuilding building in buildingMap.Values){
				if(building.Model.BuildingDef.GroupId == buildingGroupId){
					results.Add(building.Model.BuildingDef);
				}
			}
			return results;
		}

		/// <summary>
		/// The list length equals the number of placed buildings with that def id; each entry is
		/// the same def object.
		/// </summary>
		public static List<BuildingDef> GetPlacedBuildingDefsByDefId(string buildingDefId){
			List<BuildingDef> results = new List<BuildingDef>();
			foreach(BaseBuilding building in buildingMap.Values){
				if(building.Model.BuildingDef.Id == buildingDefId){
					results.Add(building.Model.BuildingDef);
				}
			}
			return results;
		}

		/// <summary>
		/// Counts by Model.GroupId, while GetPlacedBuildingDefsInGroup filters on the def's
		/// GroupId.
		/// </summary>
		public static int GetPlacedBuildingCountByGroupId(string buildingGroupId){
			int count = 0;
			foreach(BaseBuilding building in buildingMap.Values){
				if(building.Model.GroupId == buildingGroupId){
					count++;
				}
			}
			return count;
		}

		public static int GetPlacedBuildingCountByDefId(string buildingDefId){
			int count = 0;
			foreach(BaseBuilding building in buildingMap.Values){
				if(building.Model.BuildingDefId == buildingDefId){
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Counts only buildings of this def for which IsConstructingOrConstructed returns true.
		/// </summary>
		public static int GetConstructingBuildingCountByDefId(string builngDefId){
			int count = 0;
			foreach(BaseBuilding building in buildingMap.Values){
				if(building.IsConstructingOrConstructed() && building.Model.BuildingDefId == builngDefId){
					count++;
				}
			}
			return count;
		}

		public static IEnumerable<DebrisClearerDef> GetDebrisClearers(){
			return ItemManager.GetItemDefs<DebrisClearerDef>();
		}

		public static DebrisClearerDef GetDebrisClearerDef(string debrisClearerId){
			return ItemManager.GetItemDef<DebrisClearerDef>(debrisClearerId);
		}

		/// <summary>
		/// Registering twice has no effect; assignment replaces any handler already set on the
		/// building's OnGoodProduced.
		/// </summary>
		public static void RegisterProductionBuilding(ProductionBuilding building){
			if(productionBuildings.Contains(building)){ return; }
			building.OnGoodProduced = OnBuildingGoodProducedCallback;
			productionBuildings.Add(building);
		}

		/// <summary>
		/// Clears the callback even when the building was never registered; removing an absent
		/// building does nothing.
		/// </summary>
		public static void UnregisterProductionBuilding(ProductionBuilding building){
			building.OnGoodProduced = null;
			productionBuildings.Remove(building);
		}

		/// <summary>
		/// For each produced good, raises the static event first and then dispatches
		/// "PRODUCTION_GOOD_COMPLETED" with the good id, whether or not anyone subscribed.
		/// </summary>
		public static void OnBuildingGoodProducedCallback(ProductionBuilding building, string goodProduced){
			if(OnBuildingGoodProduced != null){
				OnBuildingGoodProduced.Invoke(building, goodProduced);
			}

			GlobalEventDispatcher.DispatchEvent("PRODUCTION_GOOD_COMPLETED", goodProduced);
		}

		/// <summary>
		/// True only for a production building that has at least one queued good id; any other
		/// building type gives false.
		/// </summary>
		public static bool IsBuildingProducingGoods(BaseBuilding building){
			if(building is ProductionBuilding){
				return (building as ProductionBuilding).Model.QueuedGoodIds.Count > 0;
			}
			return false;
		}

		/// <summary>
		/// Returns true when there is nothing to rush, meaning the building is not constructing or
		/// has no timer. Otherwise the premium cost comes from the seconds remaining: with a cost
		/// of 12 and a balance of 10 it returns false and charges nothing, and with a balance of 12
		/// or more it applies the charge before finishing construction.
		/// </summary>
		public static bool TryCompleteBuildingConstruction(BaseBuilding building){
			if(building.Model.BuildingState == BaseBuildingModel.BuildingStates.Constructing && building.Timer != null){
				int cost = EconomyManager.GetRushCost("building-construction", building.Timer.SecondsRemaining);
				if(PlayerModel.Instance.CurrencyBalance("premium") >= cost){
					PlayerModel.Instance.CurrencyConsume("premium", cost).Apply();
					building.ConstructBuilding(false);
					return true;
				}else{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The null check makes a call with no subscribers do nothing.
		/// </summary>
		public static void BuildingConstructionStarted(BaseBuilding building){
			if(BuildingConstructionStartedEvent != null){
				BuildingConstructionStartedEvent(building);
			}
		}

		public static void BuildingConstructed(BaseBuilding building){
			if(BuildingConstructedEvent != null){
				BuildingConstructedEvent(building);
			}
		}

		/// <summary>
		/// Only the two warehouse groups are recognised; any other group returns null even if such
		/// a building is placed.
		/// </summary>
		public static StorageBuilding GetStorageBuildingByGroup(string groupId){
			if(groupId == BUILDING_GROUP_GOODS_WAREHOUSE){ return goodsStorageBuilding; }
			if(groupId == BUILDING_GROUP_BUILDING_MATERIALS_WAREHOUSE){ return buildingMaterialsStorageBuilding; }
			return null;
		}

		/// <summary>
		/// Returns the first registered building, in enumeration order, that reports the character
		/// as associated, or null if none does.
		/// </summary>
		public static BaseBuilding GetBuildingWithAssociatedCharacter(Character character){
			foreach(BaseBuilding b in buildingMap.Values){
				if(b.HasAssociatedCharacter(character)){
					return b;
				}
			}
			return null;
		}

		/// <summary>
		/// Requires the building to be registered, in the Idling or Working state, and outside any
		/// locked region; the locked region found is discarded.
		/// </summary>
		public static bool IsBuildingUnlockedAndUseable(string buildingId){
			BaseBuilding building = GetBuilding(buildingId);
			if(building == null){ return false; }
			if(building.Model.BuildingState != BaseBuildingModel.BuildingStates.Idling && building.Model.BuildingState != BaseBuildingModel.BuildingStates.Working){ return false; }
			RegionDef lockedRegion;
			if(building.Placeable.IsInLockedRegion(out lockedRegion)){ return false; }
			return true;
		}

		/// <summary>
		/// Expects LoadDefs to have loaded either a def for this id or a "default" def, since the
		/// lookup returns null when neither exists.
		/// </summary>
		public static int GetDefaultProductionBuildingQueueSize(string buildingId){
			ProductionBuildingSlotDef productionBuildingSlotDef = GetProductionBuildingSlotDef(buildingId);
			return productionBuildingSlotDef.FreeSlots;
		}

		/// <summary>
		/// Same lookup as the default size, but reads TotalSlots instead of FreeSlots.
		/// </summary>
		public static int GetMaxProductionBuildingQueueSize(string buildingId){
			ProductionBuildingSlotDef productionBuildingSlotDef = GetProductionBuildingSlotDef(buildingId);
			return productionBuildingSlotDef.TotalSlots;
		}

		/// <summary>
		/// Returns null when the slot def gives no next cost for currentQueueSize.
		/// </summary>
		public static string GetNextSlotUnlockCurrencyType(string buildingId, int currentQueueSize){
			ProductionBuildingSlotDef.SlotCostDef def = GetNextProductionBuildingSlotCostDef(buildingId, currentQueueSize);
			if(def == null){ return null; }
			return def.CurrencyType;
		}

		/// <summary>
		/// Returns 0 when the slot def gives no next cost, so callers cannot tell this case apart
		/// from a free slot by the amount alone.
		/// </summary>
		public static int GetNextSlotUnlockCurrencyAmount(string buildingId, int currentQueueSize){
			ProductionBuildingSlotDef.SlotCostDef def = GetNextProductionBuildingSlotCostDef(buildingId, currentQueueSize);
			if(def == null){ return 0; }
			return def.CurrencyAmount;
		}

		private static ProductionBuildingSlotDef.SlotCostDef GetNextProductionBuildingSlotCostDef(string buildingId, int currentQueueSize){
			ProductionBuildingSlotDef productionBuildingSlotDef = GetProductionBuildingSlotDef(buildingId);
			return productionBuildingSlotDef.GetNextProductionBuildingSlotCostDef(currentQueueSize);
		}

		/// <summary>
		/// Tries the exact building id first, then the "default" entry, and logs an error and
		/// returns null when both are missing.
		/// </summary>
		private static ProductionBuildingSlotDef GetProductionBuildingSlotDef(string buildingId){
			ProductionBuildingSlotDef productionBuildingSlotDef;
			if (productionBuildingSlotDefs.TryGetValue(buildingId, out productionBuildingSlotDef)){
				return productionBuildingSlotDef;
			}
			if (productionBuildingSlotDefs.TryGetValue("default", out productionBuildingSlotDef)){
				return productionBuildingSlotDef;
			}
			logger.Error("There is no ProductionBuildingSlotDef for {0} and there is no default.", buildingId);
			return null;
		}

		/// <summary>
		/// Accepts the storage type strings "goods" and "build-mat" rather than the group ids used
		/// by GetStorageBuildingByGroup.
		/// </summary>
		public static StorageBuilding GetStorageBuildingByStorageType(string storageType){
			if(storageType == "goods") {return goodsStorageBuilding;}
			if(storageType == "build-mat") {return buildingMaterialsStorageBuilding; }
			return null;
		}


		/// <summary>
		/// Exposes the live registry dictionary, so any change a caller makes to it changes the
		/// registry directly, bypassing AddBuilding and RemoveBuilding.
		/// </summary>
		public static Dictionary<string, BaseBuilding> PlacedBuildings{
			get{ return buildingMap; }
		}

		/// <summary>
		/// Builds a new list on each read, with one def id per placed building and duplicates kept.
		/// </summary>
		public static List<string> UnlockedBuildingIds{
			get {
				List<string> unlockedBuildingIds = new List<string>();
				foreach (BaseBuilding building in PlacedBuildings.Values){
					unlockedBuildingIds.Add(building.Model.BuildingDefId);
				}
				return unlockedBuildingIds;
			}
		}

		/// <summary>
		/// Builds a new list on each read holding every placed building, so callers can change the
		/// list without touching the registry.
		/// </summary>
		public static List<BaseBuilding> UnlockedBuildings
		{
			get
			{
				List<BaseBuilding> unlockedBuilding = new List<BaseBuilding>();
				foreach (BaseBuilding building in PlacedBuildings.Values)
				{
					unlockedBuilding.Add(building);
				}
				return unlockedBuilding;
			}
		}

		/// <summary>
		/// These return the fields cached by AddBuilding, which stay null until a building of the
		/// matching kind is added.
		/// </summary>
		public static TownHallBuilding TownHallBuilding{ get { return townHallBuilding; } }
		public static StorageBuilding GoodsStorageBuilding{get{ return goodsStorageBuilding; }}
		public static StorageBuilding BuildingMaterialsStorageBuilding{get{ return buildingMaterialsStorageBuilding; }}
		public static TrainStationBuilding TrainStationBuilding{ get { return trainStationBuilding; } }
		public static TimedOrdersBuilding TimedOrdersBuilding{ get { return timedOrdersBuilding; } }
		public static FeedingBuilding FeedingBuilding{ get { return feedingBuilding; } }
		public static FishingPondBuilding FishingBuilding{ get { return fishingBuilding; } }
	}
}
