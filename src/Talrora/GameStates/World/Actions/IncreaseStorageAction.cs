/*
 * Storage upgrade screen. OnEnter loads the "IncreaseStorageUI" asset asynchronously. When it
 * arrives, the building passed in stateData supplies the upgrade requirements and the capacities
 * at its current and next tier. The menu is then created under WorldUI with a success callback and
 * Complete as its close callback. OnExit disposes and destroys the menu and unloads the asset. A
 * successful upgrade calls an optional "storageIncreasedCallback" taken from stateData.
 */
using Core;
using Core.AssetManager;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.UI.Popup;
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Talrora.GameStates.World.Actions {

    public class IncreaseStorageAction : BaseAction {
        private IncreaseStorageMenu increaseStorageMenu;
        private AssetLoadProxy increaseStorageMenuLoadProxy;
        
        public override void OnEnter() {
            base.OnEnter();

            increaseStorageMenuLoadProxy = AssetManager.Instance.LoadAssetAsync(
                "IncreaseStorageUI", OnIncreaseStorageMenuLoaded);
        }

        public override void OnExit() {
            base.OnExit();
            if (increaseStorageMenu != null) {
                increaseStorageMenu.Dispose();
                UnityEngine.Object.Destroy(increaseStorageMenu.gameObject);
                increaseStorageMenu = null;
            }

            if (increaseStorageMenuLoadProxy != null) {
                // Unloading by the proxy's LoadId releases what this action loaded, even if the
                // menu never appeared.
                AssetManager.Instance.UnloadAssets(increaseStorageMenuLoadProxy.LoadId);
                increaseStorageMenuLoadProxy = null;
            }
        }

        private void OnIncreaseStorageMenuLoaded(AssetLoadProxy loadProxy) {
            // A callback whose proxy differs from the stored one is ignored, for example one
            // arriving after OnExit has cleared the field.
            if (loadProxy != increaseStorageMenuLoadProxy) {
                return;
            }

            StorageBuilding storageBuilding = stateData.Get<StorageBuilding>(
                "storageBuilding");

            List<ResourceItem> resourceItemList = StorageBuildingUpgradeManager.GetStorageUpgradeRequirementItems(
                storageBuilding.Model.BuildingDef.GroupId);

            PropertyContainer data = new PropertyContainer();
            data.Add("resourceItemList", resourceItemList);
            data.Add("storageBuilding", storageBuilding);
            // Example: for a building at tier 2, oldCapacity is the tier 2 capacity and
            // newCapacity is the tier 3 one.
            data.Add("oldCapacity",
                StorageBuildingUpgradeManager.GetStorageBuildingCapacity(
                    storageBuilding.Model.BuildingDef.GroupId,
                    storageBuilding.Model.Tier));
            data.Add("newCapacity",
                StorageBuildingUpgradeManager.GetStorageBuildingCapacity(
                    storageBuilding.Model.BuildingDef.GroupId,
                    storageBuilding.Model.Tier + 1));

            increaseStorageMenu = AssetManager.Instance.Instantiate<GameObject>(
                "IncreaseStorageUI").GetComponent<IncreaseStorageMenu>();

            increaseStorageMenu.transform.SetParent(WorldUI.Instance.transform, false);
            // Complete is passed as the close callback, so dismissing the menu ends the action and
            // runs the cleanup in OnExit.
            increaseStorageMenu.Init(OnStorageIncreased, Complete, data);
        }

        private void OnStorageIncreased() {
            Action storageIncreasedCallback = stateData.Get<Action>(
                "storageIncreasedCallback");
            // The callback is optional; when it is absent, a successful upgrade just leaves the
            // menu to close.
            if (storageIncreasedCallback != null) {
                storageIncreasedCallback();
            }
        }
    }
}
