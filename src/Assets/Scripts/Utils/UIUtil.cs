/*
 * Static UI helpers for spending currency and resources. TrySpendResources checks a soft currency
 * cost and required items against the player's balance and inventory. When everything is present
 * it consumes the cost for CONSUME_REMAINING; otherwise it opens a buy-through popup. That popup's
 * premium price is built from the soft cost and each missing item's per-unit premium cost.
 * Confirming runs OnSpendToBuyMissingResources, which spends premium currency and then either adds
 * the shortfall or adds it and consumes the full cost. The remaining helpers queue shop,
 * spend-to-continue and error popups.
 */
using Core;
using Talrora.DataModel;
using Talrora.Analytics;
using Talrora.Managers;
using Talrora.UI;
using Talrora.UI.Popup;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talrora.Utils
{
    public class UIUtil
    {
        /// <summary>
        /// BUY_MISSING only adds the shortfall to the player, while CONSUME_REMAINING adds it and
        /// then consumes the full cost; when nothing is missing, only CONSUME_REMAINING spends
        /// anything.
        /// </summary>
        public enum MissingResourceIntention
        {
            BUY_MISSING,
            CONSUME_REMAINING
        }

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<UIUtil>();

        #region Misc
        public static bool PremiumCurrencyAvailable(long cost)
        {
            // Only checks and spends nothing; a shortfall opens the shop and returns false. E.g.
            // cost 50 with balance 30 reports 20 missing and returns false, while an equal cost
            // returns true.
            int curCurrency = PlayerModel.Instance.CurrencyBalance("premium");
            if (cost > curCurrency)
            {
                ShowMissingHardCurrencyPopup(cost - curCurrency);

                return false;
            }

            return true;
        }

        public static void ShowMissingHardCurrencyPopup(long missingCurrency)
        {
            IAPShopMenu.Show(null);
        }

        /// <summary>
        /// Queues the spend-to-continue popup with the caller's texts and cost; the confirm and
        /// cancel callbacks receive the popup instance.
        /// </summary>
        public static void ShowRushToContinuePopup(int premiumCurrencyCost, string headerText, string bodyText, string confirmButtonTextId,
            Action<BasePopup> OnConfirmCallback, Action<BasePopup> OnCancelCallback = null)
        {
            PropertyContainer popupProperties = new PropertyContainer();

            popupProperties.Add("spendCTATextId", confirmButtonTextId);
            popupProperties.Add("hardCurrencyCost", premiumCurrencyCost);
            popupProperties.Add("headerText", headerText);
            popupProperties.Add("bodyText", bodyText);

            PopupManager.Queue.Push("spendtocontinue", OnConfirmCallback, OnCancelCallback, popupProperties, string.Empty);
        }

        /// <summary>
        /// Queues the same spend-to-continue popup with a fixed CTA and header plus the list of
        /// missing resources.
        /// </summary>
        public static void ShowMissingResourcesPopup(int premiumCurrencyCost, List<ResourceItem> missingResources, string subHeaderText,
            Action<BasePopup> OnConfirmCallback, Action<BasePopup> OnCancelCallback = null)
        {
            PropertyContainer popupProperties = new PropertyContainer();

            popupProperties.Add("spendCTATextId", "start-now-value-icon");
            popupProperties.Add("hardCurrencyCost", premiumCurrencyCost);
            popupProperties.Add("headerText", LocalizationUtils.Get("dialog-something-missing"));
            popupProperties.Add("subHeaderText", subHeaderText);
            popupProperties.Add("resourceItemList", missingResources);

            PopupManager.Queue.Push("spendtocontinue", OnConfirmCallback, OnCancelCallback, popupProperties, string.Empty);
        }
        #endregion

        /// <summary>
        /// Checks if the resources and soft currency cost to perform a given task are 
        /// available and if not, pops up a missing resource buy through that offers to
        /// buy the missing resources for the amount of gems required.
        /// </summary>
        /// <param name="softCurrencyCost">Soft currency cost.</param>
        /// <param name="premiumCurrencyCost">Money Cost for the rest of the resources.</param>
        /// <param name="requiredResources">Item ids and cost.</param>
        /// <param name="intention">Missing resource intention.</param>
        /// <param name="category">Category.</param>
        /// <param name="src">Source.</param>
        /// <param name="gainedItemId">Item id added in buying through.</param>
        /// <param name="OnSuccess">On success callback.</param>
        /// <param name="OnFail">On fail Callback.</param>
        public static bool TrySpendResources(long softCurrencyCost, long premiumCurrencyCost, Dictionary<string, long> requiredResources, MissingResourceIntention intention,
            string category, string src, string gainedItemId, Action OnSuccess = null, Action OnFail = null)
        {
            // A soft currency shortfall or any missing item sends the player to the buy-through
            // and returns false, and the callbacks then run from the popup. When nothing is
            // missing, BUY_MISSING returns true without spending and only CONSUME_REMAINING
            // consumes here. OnSuccess and OnFail are not called on this path.
            if (GetMissingSoftCurrencyDelta(softCurrencyCost) > 0 || GetMissingResourceDeltas(requiredResources).Count > 0)
            {
                CreateAndShowMissingResourcesBuyThrough(softCurrencyCost, premiumCurrencyCost, requiredResources, intention,
                    category, src, gainedItemId, OnSuccess, OnFail);
                return false;
            }
            else
            {
                if (intention == MissingResourceIntention.CONSUME_REMAINING)
                {
                    ConsumeResources(softCurrencyCost, requiredResources, category, src, gainedItemId);
                }
            }

            return true;
        }

        public static void CreateAndShowMissingResourcesBuyThrough(long curSoftCost, long premiumCurrencyCost, Dictionary<string, long> requiredResources, MissingResourceIntention intention,
            string groupId, string src, string gainedItemId, Action OnSuccess = null, Action OnFail = null)
        {
            // Lists the soft currency and every short item, each with its full required amount
            // rather than the shortfall.
            List<ResourceItem> missingResources = GenerateMissingResources(curSoftCost, requiredResources);

            int totalPremiumCurrencyCost = 0;

            // If you don't have a full curSoftCost convert it into premium currency cost
            if (curSoftCost > 0 && premiumCurrencyCost > 0)
            {
                // With both a soft cost and a premium cost, EconomyManager converts them into one
                // premium price. With only a premium cost, it is added as is. With no premium
                // cost, the soft part adds nothing.
                totalPremiumCurrencyCost += EconomyManager.GetPremiumCurrencyCostForSoftCurrencyDelta(curSoftCost, premiumCurrencyCost);

            }
            else if (premiumCurrencyCost > 0)
            {
                totalPremiumCurrencyCost += (int)premiumCurrencyCost;
            }

            // Covert other missing resources into premium currency
            if (missingResources != null)
            {
                foreach (ResourceItem item in missingResources)
                {
                    ItemDef itemDef = ItemManager.GetItemDef(item.LootId);
                    // The soft entry is skipped here; its price comes only from the branch above.
                    if (itemDef != null && itemDef.Id == "soft")
                        continue;
                    if (itemDef != null)
                    {
                        // Adds the per-unit premium cost times the shortfall; e.g. unit cost 3
                        // with Amount 10 and AmountInInventory 4 adds 18.
                        totalPremiumCurrencyCost += itemDef.PremiumCurrencyCost * (int)(item.Amount - item.AmountInInventory);
                    }
                    else
                    {
                        // An item without a definition adds nothing to the price but stays in the
                        // popup list.
                        logger.Warn("Could not find an ItemDef with id '{0}'!", item.LootId);
                    }
                }
            }

            // The confirm handler captures the computed total, so the charge equals the
            // hardCurrencyCost shown; cancelling only calls OnFail.
            ShowMissingResourcesPopup(totalPremiumCurrencyCost, missingResources, LocalizationUtils.Get("dialog-missing-resources"),
                                      (popup) => { OnSpendToBuyMissingResources(totalPremiumCurrencyCost, curSoftCost, requiredResources, intention, groupId, src, gainedItemId, OnSuccess, OnFail); },
                                      (popup) => { if (OnFail != null) OnFail(); });
        }

        /// <summary>
        /// Generates the missing resources from a parameterized list of missing resources.
        /// </summary>
        /// <returns>The resources.</returns>
        /// <param name="softCurCost">Full Soft currency cost.</param>
        /// <param name="requiredResource">Required resource.</param>
        private static List<ResourceItem> GenerateMissingResources(long softCurCost, Dictionary<string, long> requiredResource)
        {
            List<ResourceItem> items = new List<ResourceItem>();

            // Soft currency comes first
            if (softCurCost > PlayerModel.Instance.CurrencyBalance("soft"))
            {
                // Listed first, with the full soft cost as its amount.
                items.Add(new ResourceItem("soft", softCurCost, true));
            }

            // Then the rest of the items
            if (requiredResource != null)
            {
                foreach (var pair in requiredResource)
                {
                    // An item is listed when the inventory count is below the required amount;
                    // e.g. 10 required with 4 held lists the item with amount 10.
                    uint amount = (uint) InventoryManager.InventoryItemCount(pair.Key);

                    if (pair.Value > amount)
                    {
                        items.Add(new ResourceItem(pair.Key, pair.Value, true));
                    }
                }
            }

            return items;
        }

        private static long GetMissingSoftCurrencyDelta(long softCurrencyCost)
        {
            // Clamped at zero so a surplus never counts as missing; e.g. cost 100 gives 30 with
            // balance 70 and 0 with balance 130.
            var missingCost = softCurrencyCost - PlayerModel.Instance.CurrencyBalance("soft");
            return Math.Max(0, missingCost);
        }

        private static Dictionary<string, long> GetMissingResourceDeltas(Dictionary<string, long> requiredResources)
        {
            var missingResources = new Dictionary<string, long>();
            // A null requirement map means nothing is missing.
            if (requiredResources == null)
            {
                return missingResources;
            }

            foreach (KeyValuePair<string, long> pair in requiredResources)
            {
                var amount = (uint) InventoryManager.InventoryItemCount(pair.Key);

                if (pair.Value > amount)
                {
                    // Stores the shortfall rather than the full amount; e.g. 10 required with 4
                    // held stores 6.
                    missingResources.Add(pair.Key, pair.Value - amount);
                }
            }

            return missingResources;
        }

        private static void OnSpendToBuyMissingResources(int premiumCurrencyBuyThroughCost, long curSoftCost, Dictionary<string, long> requiredResources,
            MissingResourceIntention intention, string category, string src, string gainedItemId, Action OnSuccess = null, Action OnFail = null)
        {
            // PremiumCurrencyAvailable opens the shop itself when the balance is short, so the
            // else branch only needs to call OnFail.
            if (UIUtil.PremiumCurrencyAvailable(premiumCurrencyBuyThroughCost))
            {
                // Consume all the premium currency no matter which intention
                PlayerModel.Instance.CurrencyConsume("premium", premiumCurrencyBuyThroughCost).Apply();

                // The soft shortfall is measured before the intention branch tops the balance up,
                // so the tracked amount is the number of coins bought; e.g. cost 500 with balance
                // 320 tracks 180.
                if (curSoftCost > PlayerModel.Instance.CurrencyBalance("soft"))
                {
                    AnalyticsManager.TrackEvent(new Analytics.BuyMissingCoinsTracking(src, 1,
                                                                                      "Gems",
                                                                                      premiumCurrencyBuyThroughCost,
                                                                                      category));

                    // Credits the coins to gainedItemId when one is given, otherwise to src.
                    AnalyticsManager.TrackEvent(new AddMissingCoinsTracking(string.IsNullOrEmpty(gainedItemId) ? src : gainedItemId,
                                                                            1,
                                                                            (int)(curSoftCost - PlayerModel.Instance.CurrencyBalance("soft")),
                                                                            category));
                }

                if (intention == MissingResourceIntention.BUY_MISSING)
                {
                    AddMissingResources(curSoftCost, premiumCurrencyBuyThroughCost, requiredResources, category, src);
                }
                else if (intention == MissingResourceIntention.CONSUME_REMAINING)
                {
                    ConsumeResourcesAvailable(curSoftCost, requiredResources, category, src, gainedItemId);
                }

                // Runs after premium currency is spent and the resources for the chosen intention
                // are settled.
                if (OnSuccess != null)
                {
                    OnSuccess();
                }
            }
            else
            {
                if (OnFail != null)
                {
                    OnFail();
                }
            }
        }

        /// <summary>
        /// Consumes the resources(this does not consume the resources missing from first check).
        /// </summary>
        /// <param name="curCurCost">Cur cur cost.</param>
        /// <param name="requiredResources">Required resources.</param>
        /// <param name="category">Category.</param>
        /// <param name="src">Source.</param>
        /// <param name="gainedItemId">Item being built.</param>
        private static void ConsumeResources(long curCurCost, Dictionary<string, long> requiredResources, string category, string src, string gainedItemId)
        {
            // Consume soft currency
            if (curCurCost > 0)
            {
                // A zero or negative soft cost skips this call.
                PlayerModel.Instance.CurrencyConsume("soft", (int) curCurCost).Apply();
            }

            // Consume the rest of the resources
            if (requiredResources != null)
            {
                foreach (KeyValuePair<string, long> pair in requiredResources)
                {
                    // Each required item is removed at its full amount; TrySpendResources reaches
                    // this only after finding nothing missing.
                    InventoryManager.RemoveConsumedItem(pair.Key, pair.Value, category, src, gainedItemId);
                }
            }
        }

        /// <summary>
        /// Adds the missing resource in the player's inventory.
        /// </summary>
        /// <param name="curSoftCost">Old soft currency cost.</param>
        /// <param name="curPremiumCost">Gems cost.</param>
        /// <param name="requiredResource">Required resource.</param>
        /// <param name="category">Category.</param>
        /// <param name="src">Source.</param>
        private static void AddMissingResources(long curSoftCost, long curPremiumCost, Dictionary<string, long> requiredResource, string category, string src)
        {
            // Tops soft currency up to exactly the cost; e.g. cost 500 with balance 320 adds 180,
            // leaving 500.
            if (curSoftCost > PlayerModel.Instance.CurrencyBalance("soft"))
            {
                PlayerModel.Instance.CurrencyAdd("soft", (int)curSoftCost - PlayerModel.Instance.CurrencyBalance("soft"), "soft", false).Apply();
            }

            if (requiredResource != null)
            {
                foreach (var pair in requiredResource)
                {
                    // A short item gets only its shortfall added, e.g. 6 when 10 are required and
                    // 4 are held; the whole buy-through premium cost is passed with each item.
                    long amount = InventoryManager.InventoryItemCount(pair.Key);

                    if (pair.Value > amount)
                    {
                        IDeltaContext delta = InventoryManager.AddMissingResourceInventoryItem(pair.Key,
                                                                                               (int) (pair.Value - amount),
                                                                                               "Gems",
                                                                                               (int) curPremiumCost,
                                                                                               category,
                                                                                               src);

                        // A null delta from the inventory manager is skipped instead of applied.
                        if (delta != null)
                        {
                            delta.Apply();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Consumes the resources available(consume everything) by adding missing resources in first then
        /// immediately consuming it. This is a workaround to make it show up in the analytics and passive 
        /// button resources.
        /// </summary>
        /// <param name="curSoftCost">Cur soft cost.</param>
        /// <param name="requiredResource">Required resource.</param>
        /// <param name="category">Category.</param>
        /// <param name="src">Source.</param>
        /// <param name="gainedItemId">Gained item identifier.</param>
        private static void ConsumeResourcesAvailable(long curSoftCost, Dictionary<string, long> requiredResource, string category, string src, string gainedItemId)
        {
            // Tops the balance up to the cost and then spends the full cost; e.g. cost 500 with
            // balance 320 adds 180 then consumes 500, leaving 0, while a balance of 800 just drops
            // to 300.
            if (curSoftCost > PlayerModel.Instance.CurrencyBalance("soft"))
            {
                PlayerModel.Instance.CurrencyAdd("soft", (int)curSoftCost - PlayerModel.Instance.CurrencyBalance("soft"), "soft", false).Apply();
            }

            PlayerModel.Instance.CurrencyConsume("soft", (int)curSoftCost).Apply();

            if (requiredResource != null)
            {
                foreach (var pair in requiredResource)
                {
                    long amount = InventoryManager.InventoryItemCount(pair.Key);
                    long consumeAmount = pair.Value;
                    // The shortfall is added first so that the full required amount can then be
                    // removed; e.g. 10 required with 4 held adds 6 and then removes 10.
                    long missingAmount = pair.Value - amount;

                    if (missingAmount > 0)
                    {
                        int premiumCost = 0;
                        ItemDef itemDef = ItemManager.GetItemDef(pair.Key);

                        if (itemDef != null)
                        {
                            // The premium cost recorded with the added items is the unit cost
                            // times the full required amount, and it stays 0 when the item has no
                            // definition.
                            premiumCost = itemDef.PremiumCurrencyCost * (int)pair.Value;
                        }

                        IDeltaContext delta = InventoryManager.AddMissingResourceInventoryItem(pair.Key,
                                                                                               (int) missingAmount,
                                                                                               "Gems",
                                                                                               premiumCost,
                                                                                               category,
                                                                                               src);
                        if (delta != null)
                        {
                            delta.Apply();
                        }
                    }

                    // Removal runs for every required item, whether or not anything had to be
                    // added.
                    InventoryManager.RemoveConsumedItem(pair.Key, consumeAmount, category, src, gainedItemId);
                }
            }
        }

        public static void ShowFacebookErrorPopup(string bodyStringLocId)
        {
            // Queues a modal generic popup with one neutral dismiss button and localized title,
            // body and button texts.
            PopupManager.Queue.Push("generic", null, null,
                                       new PropertyContainer(
                "isModal", true,
                "numButtons", 1,
                "titleText", LocalizationUtils.Get("title-facebook-error"),
                "bodyText", LocalizationUtils.Get(bodyStringLocId),
                "button1Text", LocalizationUtils.Get("cta-dismiss"),
                "button1Style", GenericPopup.ButtonStyle.Neutral
                ), String.Empty);
        }
    }
}
