/*
 * Records pending changes to coins, xp and goods in a dictionary and later undoes them. The three
 * Add methods keep signed running totals. The dictionary is created on first use and placed in
 * TalroraDataManager.State under "revertitems", so the totals live in the game state and not only
 * in this class. RevertItems reads that entry back and applies the opposite of each total through
 * PlayerModel and InventoryManager calls. It then deletes the entry and drops the cached
 * reference. Add calls must come before RevertItems for anything to be undone; a revert with
 * nothing recorded returns at once.
 */
using System;
using System.Collections.Generic;
using Talrora.DataModel;
using Core;
using gs;
using gs.data;

namespace Talrora.Managers{
    public class ItemReverterManager{
        
        public const string STATE_PATH    = "revertitems";
        public const string GOODS_ITEM_PATH  = "goods";
        public const string XP_ITEM_PATH    = "xp";
        public const string COIN_ITEM_PATH  = "coins";

        /// <summary>
        /// Cached reference to the same dictionary stored in State. It is null until the first Add
        /// or a RevertItems, and is set back to null after a revert.
        /// </summary>
        private static Dictionary<string, object> stateData;

        public static void AddXpItem(int xp){

            if (xp==0)
            {
                return;
            }

            if (stateData == null)
            {
                CreateStateData();
            }

            // Totals are signed and summed: adding 5 and then -2 xp leaves 3 under "xp".
            var xpQuantity = Data.Opt<int>(stateData, XP_ITEM_PATH, 0);
            xpQuantity += xp;

            Data.Set<int>(stateData, XP_ITEM_PATH, xpQuantity);
        }

        public static void AddCoinItem(int coins){

            if (coins==0)
            {
                return;
            }

            if (stateData == null)
            {
                CreateStateData();
            }

            var coinsQuantity = Data.Opt<int>(stateData, COIN_ITEM_PATH, 0);
            coinsQuantity += coins;

            Data.Set<int>(stateData, COIN_ITEM_PATH, coinsQuantity);
        }

        public static void AddGoodItem(string goodId, int goodsQuantity){

            if (String.IsNullOrEmpty(goodId))
            {
                return;
            }

            if (stateData == null)
            {
                CreateStateData();
            }

            // Goods are nested by id, so id "wood" is stored at "goods.wood". Unlike xp and coins,
            // a zero quantity is not skipped; it just writes the unchanged total.
            var goodPath = string.Format("{0}.{1}", GOODS_ITEM_PATH, goodId);

            var itemsQuantity = Data.Opt<int>(stateData, goodPath, 0);
            itemsQuantity += goodsQuantity;

            Data.Set<int>(stateData, goodPath, itemsQuantity);
        }

        public static void RevertItems(){

            if (!Data.Has(TalroraDataManager.State, STATE_PATH))
            {
                return;
            }

            // Reads the entry from State instead of relying on the cache, so totals found there
            // are reverted even when the cache is null.
            stateData = Data.Get<Dictionary<string, object>>(TalroraDataManager.State, STATE_PATH);

            var coins = Data.Opt<int>(stateData, COIN_ITEM_PATH, 0);
            // A positive coin total was gained and is now consumed. A negative total was spent and
            // is added back with its sign flipped, so -30 adds 30 "soft".
            if (coins > 0)
            {
                var coinsModelUndoContext = PlayerModel.Instance.CurrencyConsume("soft", coins);
                if (coinsModelUndoContext != null)
                {
                    coinsModelUndoContext.Apply();
                }
            }
            else if (coins < 0)
            {
                var coinsModelUndoContext = PlayerModel.Instance.CurrencyAdd("soft", -coins, "soft");
                if (coinsModelUndoContext != null)
                {
                    coinsModelUndoContext.Apply();
                }
            }

            var xp = Data.Opt<int>(stateData, XP_ITEM_PATH, 0);
            // Only a positive xp total is reverted, by adding its negation; a negative total is
            // left untouched.
            if (xp > 0)
            {
                var xpModelUndoContext = PlayerModel.Instance.AddXp(-xp);
                if (xpModelUndoContext != null)
                {
                    xpModelUndoContext.Apply();
                }
            }

            // Goods totals are read as longs. Positive totals are removed from the inventory,
            // negative totals are added back with the sign flipped, and zero totals are skipped.
            var goods = GSUtils.OptDictionary<long>(stateData, GOODS_ITEM_PATH, data => Convert.ToInt64(data));
            if (goods != null)
            {
                foreach (var goodsItem in goods)
                {
                    if (goodsItem.Value > 0)
                    {
                        InventoryManager.RemoveInventoryItem(goodsItem.Key, goodsItem.Value);
                    }
                    else if(goodsItem.Value < 0)
                    {
                        var inventoryUndoContext = InventoryManager.AddInventoryItem(goodsItem.Key, -goodsItem.Value);
                        if (inventoryUndoContext != null)
                        {
                            inventoryUndoContext.Apply();
                        }
                    }
                }
            }

            // Deleting the entry and nulling the cache makes the next Add start a fresh
            // dictionary, and a second RevertItems return early.
            Data.Del(TalroraDataManager.State, STATE_PATH);
            stateData = null;
        }
        
        private static void CreateStateData()
        {
            stateData = new Dictionary<string, object>();
            Data.Set<Dictionary<string, object>>(TalroraDataManager.State, STATE_PATH, stateData);
        }
    }
}
