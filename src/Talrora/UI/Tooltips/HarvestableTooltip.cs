/*
 * Tooltip for a harvestable good that needs only a good id. Preshow shows the good's name, its
 * build time after a bonus modifier, its build cost and the current inventory count.
 */
namespace Talrora.UI.Tooltips
{
    using Core;
    using Talrora.DataModel;
    using Talrora.Managers;
    using Talrora.Utils;
    using System;
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;

    public class HarvestableTooltip : BaseTooltip
    {
        public const string ASSET_ID = "HarvestableToolTip";
        public const string GOOD_ID = "good_id";

        [Header("UI Variables")]
        [SerializeField]
        private TextMeshPro nameLabel;
        [SerializeField]
        private TextMeshPro buildTimeLabel;
        [SerializeField]
        private TextMeshPro costLabel;
        [SerializeField]
        private TextMeshPro storageQuantityLabel;

        private string goodId;

        public override void Preshow()
        {
            base.Preshow();
            GoodsDef itemDef = ItemManager.GetItemDef<GoodsDef>(this.goodId);
            this.nameLabel.text = LocalizationUtils.Get(itemDef.DisplayNameId, null);
            // Applies the named bonus to the base build time; the result is read as seconds on the
            // next line.
            int productionTime = KittenBonusManager.GetCeiledBonusModifiedItemValue(itemDef.BaseTimeToBuild, "kitten-bonus-prod-farm-tree");
            TimeSpan time = TimeSpan.FromSeconds((double)productionTime);
            this.buildTimeLabel.text = RichTextUtils.TimerString(time);
            string currencyId;
            long buildCost;
            itemDef.GetBuildCostData(out currencyId, out buildCost);
            // Zero cost shows a free label instead of a currency amount.
            if (buildCost == 0)
            {
                this.costLabel.text = LocalizationUtils.Get("cost-free", null);
            }
            else
            {
                // Only the "premium" currency id gets the hard-currency icon. Currency "premium"
                // with cost 25 fills {ICON} with hard-currency-icon and {VALUE} with 25.
                string icon = (currencyId == "premium") ? "hard-currency-icon" : "soft-currency-icon";
                this.costLabel.text = LocalizationUtils.Get("value_icon", new Dictionary<string, string>
                {
                    { 
                        "{ICON}",
                        icon
                    },
                    { 
                        "{VALUE}",
                        buildCost.ToString()
                    }
                });
            }
            // Current stock of this good, filled into the you-have-quantity string.
            long value = InventoryManager.InventoryItemCount(itemDef.Id);
            this.storageQuantityLabel.text = LocalizationUtils.Get("you-have-quantity", new Dictionary<string, string> { 
                { 
                    "{QUANTITY}",
                    value.ToString()
                }
             });
        }

        protected override bool ValidateAndCacheData()
        {
            if (!base.ValidateAndCacheData())
            {
                return false;
            }
            if (!this.data.TryGet<string>("good_id", out this.goodId) || string.IsNullOrEmpty(this.goodId))
            {
                return false;
            }
            return true;
        }
    }
}
