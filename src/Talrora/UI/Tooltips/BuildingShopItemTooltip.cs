/*
 * Shop item tooltip that also shows a construction time. It adds a required constructionTime value
 * to ShopItemTooltip's validation and formats it as a timer in Preshow.
 */
namespace Talrora.UI.Tooltips
{
    using Core;
    using Talrora.Utils;
    using System;
    using TMPro;
    using UnityEngine;

    public class BuildingShopItemTooltip : ShopItemTooltip
    {
        public const string ASSET_ID = "BuildingShopItemTooltip";
        [SerializeField]
        private TextMeshPro constructionTimeLabel;
        private uint constructionTime;

        public override void Preshow()
        {
            base.Preshow();
            this.constructionTimeLabel.text = RichTextUtils.TimerString(TimeSpan.FromSeconds((double)this.constructionTime));
        }

        protected override bool ValidateAndCacheData()
        {
            if (!base.ValidateAndCacheData())
            {
                return false;
            }
            // Rejects the tooltip when the time label is unassigned, since Preshow writes to it.
            if (this.constructionTimeLabel == null)
            {
                return false;
            }
            PropertyContainer.Property property = this.data.GetProperty("constructionTime");
            if (property == null)
            {
                return false;
            }
            // Must be a boxed uint; Preshow reads it as seconds.
            this.constructionTime = (uint)property.Value;
            return true;
        }
    }
}
