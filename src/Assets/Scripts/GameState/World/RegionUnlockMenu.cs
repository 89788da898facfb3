/*
 * Shows what unlocking one region costs and runs the unlock. Init looks the region up by id,
 * clones the hidden template entry once for the soft-currency cost and once per item requirement,
 * and then shows the menu. The clones are kept in itemEntries so that Dispose can tear them down.
 * Pressing unlock tries to spend the region's costs. On success the camera focuses on the region's
 * sign, the region is unlocked and the menu hides. Region state changes are flushed only once that
 * hide has finished.
 */
using System;
using System.Collections.Generic;
using Talrora.Analytics;
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.Utils;
using Talrora.UI;
using Talrora.UI.Popup;
using UnityEngine;

namespace Talrora.GameStates.World
{
    /// <summary>
    /// RegionUnlockMenu shows the requirements for unlocking a region and lets the player unlock it
    /// </summary> 
    public class RegionUnlockMenu : BaseMenu
    {
        //======================================================================
        // DATA MEMBERS - REFERENCES
        //======================================================================

        public const string ASSET_ID = "RegionUnlockUI";

        /// <summary>
        /// Layout that the cloned rows are parented under and then repositioned by.
        /// </summary>
        [SerializeField]
        private UILayout requirementsContainer;
        /// <summary>
        /// Prototype row cloned for each requirement; it is deactivated in Init so only the clones
        /// are visible.
        /// </summary>
        [SerializeField]
        private ResourceItemEntry resourceItemEntryTemplate;

        private RegionDef regionDef;

        /// <summary>
        /// Every clone made in Init; Dispose disposes and destroys each one and then empties the
        /// list.
        /// </summary>
        private List<ResourceItemEntry> itemEntries = new List<ResourceItemEntry>();

        //======================================================================
        // PUBLIC FUNCTIONS
        //======================================================================

        public void Init(Action closedCallback, string regionId)
        {
            Init(closedCallback);

            regionDef = RegionManager.GetRegionDef(regionId);

            // A soft cost of zero or less gets no row; when present, the soft row is added before
            // any item rows.
            if (regionDef.SoftCurrencyCost > 0)
            {
                itemEntries.Add(CreateResourceItemEntry("soft", regionDef.SoftCurrencyCost));
            }

            foreach (KeyValuePair<string, long> item in regionDef.ItemRequirements)
            {
                itemEntries.Add(CreateResourceItemEntry(item.Key, item.Value));
            }

            // hide template object
            resourceItemEntryTemplate.gameObject.SetActive(false);

            // Runs after all clones have been parented, so the layout places every row.
            requirementsContainer.Reposition();

            Show();
        }

        public override void Dispose()
        {
            base.Dispose();

            foreach (var itemEntry in itemEntries)
            {
                itemEntry.Dispose();
                Destroy(itemEntry.gameObject);
            }
            itemEntries.Clear();
        }

        //======================================================================
        // HELPER FUNCTIONS
        //======================================================================

        public ResourceItemEntry CreateResourceItemEntry(string id, long value)
        {
            // This item is used only to compare stock against need: with an amount of 500 and 300
            // in inventory, SetInventoryState receives false; with 500 or more it receives true.
            var item = new ResourceItem(id, value);
            ResourceItemEntry itemEntry = Instantiate(resourceItemEntryTemplate);
            itemEntry.SetInventoryState(item.AmountInInventory >= item.Amount);
            itemEntry.Init(new ResourceItem(id, value));
            itemEntry.gameObject.SetActive(true);
            // Passing false keeps the clone's local transform values instead of its world
            // position, leaving placement to the layout.
            itemEntry.transform.SetParent(requirementsContainer.transform, false);
            return itemEntry;
        }

        //======================================================================
        // EVENT HANDLERS
        //======================================================================
        public void OnUnlockButtonPressed()
        {
            TryStartUnlock();
        }

        private void TryStartUnlock()
        {
            // The success handler is passed in as a callback and is also called directly when the
            // call returns true.
            if (UIUtil.TrySpendResources(regionDef.SoftCurrencyCost, regionDef.PremiumCurrencyCost, regionDef.ItemRequirements, UIUtil.MissingResourceIntention.CONSUME_REMAINING, "Land expand", regionDef.Id, null, OnPurchaseUnlockSuccess))
            {
                OnPurchaseUnlockSuccess();
            }
        }

        private void OnPurchaseUnlockSuccess()
        {
            // Only a positive soft cost is reported to analytics.
            if (regionDef.SoftCurrencyCost > 0)
            {
                AnalyticsManager.TrackEvent(new ItemBuyTracking(regionDef.Id, 1, "Coins", regionDef.SoftCurrencyCost, "Land expand"));
            }

            // The camera focus is requested before UnlockRegion, and then the menu hides; flushing
            // is deferred to OnHideComplete.
            WorldCamera.ActiveInstance.FocusOnTarget(RegionManager.GetSignPosition(regionDef.Id));
            RegionManager.UnlockRegion(regionDef.Id);

            Hide();
        }

        protected override void OnHideComplete()
        {
            base.OnHideComplete();

            // Runs after every completed hide, whether or not an unlock happened.
            RegionManager.FlushRegionStateChanges();
        }
    }
}
