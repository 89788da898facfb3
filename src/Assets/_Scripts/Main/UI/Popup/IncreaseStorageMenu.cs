/*
 * Shows a popup that upgrades a storage building and raises its capacity. Init reads the old and
 * new capacity, the required resource items and the target building from a PropertyContainer. It
 * clones one entry per resource, picks a title by matching the building, and shows itself. A
 * purchase click records an analytics event and tries to spend coins, premium currency and
 * resources. When the spend succeeds at once, FinalizePurchase raises the tier, sends the event,
 * writes the new capacity to the player attributes, fires the storage callback and hides the
 * popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Talrora.Utils;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.DataModel;

using Talrora.Analytics;
using Core;

namespace Talrora.UI.Popup
{
    public class IncreaseStorageMenu : BaseMenu
    {
        public const string ASSET_ID = "IncreaseStorageUI";

        [SerializeField]
        private TextMeshPro titleLabel = null;

        [SerializeField]
        private TextMeshPro oldCapacityLabel = null;

        [SerializeField]
        private TextMeshPro newCapacityLabel = null;

        [SerializeField]
        private UIGrid itemGrid = null;

        [SerializeField]
        private ResourceItemEntry resourceItemEntryTemplate = null;

        private List<ResourceItemEntry> resourceItemEntries = new List<ResourceItemEntry>();

        private StorageBuilding buildingToUpgrade;

        private Action storageIncreasedCallback;

        /// <summary>
        /// Built on each purchase click and sent only when FinalizePurchase runs, which can happen
        /// later through the spend callback.
        /// </summary>
        private ItemBuyTracking queuedTracking;

        public void Init(Action storageIncreasedCallback, Action completeCallback, PropertyContainer properties)
        {
            this.storageIncreasedCallback = storageIncreasedCallback;
            // The completion callback is queued for when the popup is hidden, while
            // storageIncreasedCallback runs only after a finished purchase.
            callbacksToCallOnHidden += completeCallback;

            if (resourceItemEntryTemplate != null)
            {
                resourceItemEntryTemplate.gameObject.SetActive(false);
            }

            // Expected property keys are "oldCapacity", "newCapacity", "resourceItemList" and
            // "storageBuilding".
            oldCapacityLabel.text = properties.Get<int>("oldCapacity").ToString();
            newCapacityLabel.text = properties.Get<int>("newCapacity").ToString();

            List<ResourceItem> resourceItemList = properties.Get<List<ResourceItem>>("resourceItemList");
            if (resourceItemList != null)
            {
                for (int i = 0; i < resourceItemList.Count; ++i)
                {
                    ResourceItem resourceItem = resourceItemList[i];
                    AddResourceItemEntry(resourceItem);
                }

                itemGrid.repositionNow = true;
            }

            buildingToUpgrade = properties.Get<StorageBuilding>("storageBuilding");
            // The building is compared by reference with the two storage buildings BuildingManager
            // holds, and any other building gets the generic title.
            if (buildingToUpgrade == BuildingManager.GoodsStorageBuilding)
            {
                titleLabel.text = LocalizationUtils.Get("increase-goods-storage-capacity");
            }
            else if (buildingToUpgrade == BuildingManager.BuildingMaterialsStorageBuilding)
            {
                titleLabel.text = LocalizationUtils.Get("increase-building-materials-storage-capacity");
            }
            else
            {
                titleLabel.text = LocalizationUtils.Get("increase-storage-capacity");
            }

            Show();
        }

        public override void Dispose()
        {
            base.Dispose();
            ClearResourceItemEntries();
        }

        private void AddResourceItemEntry(ResourceItem resourceItem)
        {
            GameObject resourceItemEntrytGO = GameObjectUtils.Instantiate<GameObject>(resourceItemEntryTemplate.gameObject);
            resourceItemEntrytGO.SetActive(true);
            ResourceItemEntry resourceItemEntry = resourceItemEntrytGO.GetComponent<ResourceItemEntry>();
            // Marks whether the player holds enough of the item, e.g. 5 in inventory against 8
            // needed gives false.
            resourceItemEntry.SetInventoryState(resourceItem.AmountInInventory >= resourceItem.Amount);
            resourceItemEntry.Init(resourceItem);
            resourceItemEntries.Add(resourceItemEntry);
            // Parented without keeping world position and set to unit scale so the grid lays
            // entries out evenly.
            resourceItemEntrytGO.transform.SetParent(itemGrid.transform, false);
            resourceItemEntrytGO.transform.localScale = Vector3.one;
        }

        public void ClearResourceItemEntries()
        {
            for (int i = 0; i < resourceItemEntries.Count; ++i)
            {
                ResourceItemEntry resourceItemEntry = resourceItemEntries[i];
                resourceItemEntry.Dispose();
                Destroy(resourceItemEntry.gameObject);
                resourceItemEntry = null;
            }

            resourceItemEntries.Clear();
        }

        virtual public void OnPurchaseButtonClicked()
        {
            string buildingGroupId = buildingToUpgrade.Model.BuildingDef.GroupId;
            BuildingUpgradesCurveDef.BuildingUpgradeCurveEntry upgradeEntry = BuildingUpgradeManager.GetNextUpgradeEntryForBuildingGroup(buildingGroupId);
            // Location combines the storage item type and the current tier, e.g. "goods_2", and is
            // used for analytics and the spend call.
            string location = string.Format("{0}_{1}", buildingToUpgrade.Model.BuildingDef.StorageItemType, buildingToUpgrade.Model.Tier);
            queuedTracking = new ItemBuyTracking("Upgrade", 1, "Coins", upgradeEntry.CoinCost, "Storage", location);

            // A true result finalizes at once; otherwise FinalizePurchase goes to
            // TrySpendResources as its callback.
            if (UIUtil.TrySpendResources(upgradeEntry.CoinCost, upgradeEntry.PremiumCurrencyCost, upgradeEntry.UpgradeResources, UIUtil.MissingResourceIntention.CONSUME_REMAINING, BuildingUpgradeManager.ClickLocation.Storage.ToString(),
                location, null, FinalizePurchase))
            {
                FinalizePurchase();
            }
        }

        private void FinalizePurchase()
        {
            // The tier rises before the capacity lookup, so the capacity read is the one for the
            // new tier.
            buildingToUpgrade.Model.Tier += 1;
            AnalyticsManager.TrackEvent(queuedTracking);

            // Update the player's attribute values for the requisite category.
            int storageCapacity = StorageBuildingUpgradeManager.GetStorageBuildingCapacity(
                buildingToUpgrade.Model.BuildingDef.GroupId, buildingToUpgrade.Model.Tier);

            PlayerModel.AttributeVo attributeVO = new PlayerModel.AttributeVo();
            // Only "build-mat" and "goods" storage set a capacity; any other type sends an empty
            // attribute update.
            if (buildingToUpgrade.Model.BuildingDef.StorageItemType == "build-mat")
            {
                attributeVO.BuildingMaterialsStorageCapacity = storageCapacity;
            }
            else if (buildingToUpgrade.Model.BuildingDef.StorageItemType == "goods")
            {
                attributeVO.GoodsStorageCapacity = storageCapacity;
            }

            PlayerModel.Instance.UpdateAttributeValues(attributeVO, false);

            if (storageIncreasedCallback != null)
            {
                storageIncreasedCallback();
            }

            // Hiding runs the completion callback queued in Init.
            Hide(false);
        }

        private void OnFinalizePurchase(BasePopup popup)
        {
            FinalizePurchase();
        }
    }
}
