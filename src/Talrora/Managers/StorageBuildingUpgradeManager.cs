/*
 * Answers questions about storage buildings. Capacity comes from the upgrade curve loaded by
 * LoadDefs, or else from the group's building definitions. Upgrade cost and readiness both come
 * from BuildingUpgradeManager's next upgrade entry for the group. ShowStorageFullWidget uses that
 * readiness to decide whether the storage-full message offers an upgrade button.
 * TryForceAllStorageBuildingsUnderCapacity trims the goods and building-material inventories down
 * to the player's capacities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using gs.data;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.DataModel.Inventory;
using Talrora.GameStates;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Actions;
using Talrora.GameStates.World.Buildings;
using Talrora.UI.Popup;
using Talrora.Utils;
using UnityEngine;

namespace Talrora.Managers
{
	/// <summary>
	/// Capacities of the storage buildings by group and tier (config "storageupgradecurve", else the building's
	/// "storagecapacity") and their upgrades (the building upgrades curve).
	/// </summary>
	public static class StorageBuildingUpgradeManager
	{
		private static StorageUpgradeCurveDef storageUpgradeCurveDef;

		public static void LoadDefs()
		{
			// Left null when the config has no curve, so every capacity lookup falls back to the
			// building definitions.
			storageUpgradeCurveDef = Data.Has(TalroraDataManager.Config, StorageUpgradeCurveDef.CONFIG_PATH) ? new StorageUpgradeCurveDef(StorageUpgradeCurveDef.CONFIG_PATH) : null;
		}

		public static int GetStorageBuildingCapacity(string buildingGroup, int tier)
		{
			StorageUpgradeCurveDef.StorageUpgradeCurveEntry entry = storageUpgradeCurveDef != null ? storageUpgradeCurveDef.GetCapacityEntryForBuildingGroup(buildingGroup, tier) : null;
			if (entry != null)
			{
				return entry.Capacity;
			}
			// Prefers the group's definition for this tier, else any definition in the group; a
			// group with no definitions gives capacity 0.
			BuildingDef buildingDef = BuildingManager.GetBuildingDefsInGroup(buildingGroup).FirstOrDefault(def => def.Tier == tier) ?? BuildingManager.GetAnyBuildingDefFromGroup(buildingGroup);
			return buildingDef != null ? (int)buildingDef.StorageCapacity : 0;
		}

		/// <summary>Coins and resources the next upgrade of the group's storage building costs.</summary>
		public static List<ResourceItem> GetStorageUpgradeRequirementItems(string buildingGroup)
		{
			List<ResourceItem> items = new List<ResourceItem>();
			BuildingUpgradesCurveDef.BuildingUpgradeCurveEntry entry = BuildingUpgradeManager.GetNextUpgradeEntryForBuildingGroup(buildingGroup);
			if (entry == null)
			{
				return items;
			}
			if (entry.CoinCost > 0)
			{
				// Coins come first, and only when their cost is positive; the resources follow in
				// dictionary order.
				items.Add(new ResourceItem("soft", entry.CoinCost));
			}
			foreach (KeyValuePair<string, long> resource in entry.UpgradeResources)
			{
				items.Add(new ResourceItem(resource.Key, resource.Value));
			}
			return items;
		}

		public static bool IsStorageBuildingUpgradable(string buildingGroup)
		{
			return BuildingUpgradeManager.GetNextUpgradeEntryForBuildingGroup(buildingGroup) != null;
		}

		/// <summary>Upgradable, and the player holds every resource the upgrade needs.</summary>
		public static bool IsStorageBuildingReadyToUpgrade(string buildingGroup)
		{
			BuildingUpgradesCurveDef.BuildingUpgradeCurveEntry entry = BuildingUpgradeManager.GetNextUpgradeEntryForBuildingGroup(buildingGroup);
			// Only the resources are checked here, not CoinCost; a group with no next upgrade is
			// never ready.
			return entry != null && entry.UpgradeResources.All(resource => InventoryManager.HasAtleast(resource.Key, resource.Value));
		}

		/// <summary>Tells the player the storage is full; offers the upgrade when the building is ready for it.</summary>
		public static void ShowStorageFullWidget(Vector3 worldPosition, StorageBuilding storageBuilding, Action storageIncreasedCallback = null)
		{
			InvalidActionParams invalidAction = new InvalidActionParams { Type = InvalidActionType.OutOfStorage, WorldAnchor = worldPosition, FloatingText = LocalizationUtils.Get("storage-full") };
			// The upgrade button is added only when a building is given and it is ready to
			// upgrade.
			if (storageBuilding != null && IsStorageBuildingReadyToUpgrade(storageBuilding.Model.BuildingDef.GroupId))
			{
				invalidAction.CtaParams = new InvalidActionCtaParams
				{
					Text = LocalizationUtils.Get("storage-full-upgrade"),
					ButtonText = LocalizationUtils.Get("cta-upgrade"),
					ClickCallback = () =>
					{
						// The current state is looked up when the button is clicked; outside the
						// world state the click does nothing.
						WorldState worldState = TalroraGameStateController.Instance.CurrentState as WorldState;
						if (worldState != null)
						{
							worldState.ActionStateMachine.HandleChangeAction(new IncreaseStorageAction(), new Core.PropertyContainer("storageBuilding", storageBuilding, "storageIncreasedCallback", storageIncreasedCallback));
						}
					}
				};
			}
			WorldUI.Instance.InvalidActionManager.ShowInvalidAction(invalidAction);
		}

		/// <summary>Removes the stored items above each storage's capacity, largest stacks first.</summary>
		public static void TryForceAllStorageBuildingsUnderCapacity()
		{
			ForceUnderCapacity("goods", PlayerModel.Instance.GoodsStorageCapacity);
			ForceUnderCapacity("build-mat", PlayerModel.Instance.BuildingMaterialsStorageCapacity);
		}

		private static void ForceUnderCapacity(string storageType, long capacity)
		{
			// A zero or negative excess removes nothing. Example: capacity 100 with stacks of 70,
			// 40 and 10 gives an excess of 20.
			long excess = InventoryManager.GetStorageInventoryCount(storageType) - capacity;
			// Largest stacks come first, and the list is copied so that removing items does not
			// change the sequence being walked. In the example, all 20 come off the 70 stack.
			foreach (InventoryItemModel item in InventoryManager.GetInventoryItemsByStorageType(storageType).OrderByDescending(model => model.Count).ToList())
			{
				if (excess <= 0)
				{
					return;
				}
				// A stack smaller than the excess is emptied completely, and the rest comes from
				// the next stack.
				long amount = Math.Min(excess, item.Count);
				InventoryManager.RemoveInventoryItem(item.Id, amount);
				excess -= amount;
			}
		}
	}
}
