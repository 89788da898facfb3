/*
 * Tooltip for a production building's good. It names the ingredient good, can describe how many
 * produced goods result, and shows the production time. ValidateAndCacheData requires the
 * ingredient id, produced id and building from the data. Preshow then looks up both goods
 * definitions. It compares the produced good's base build time with the building's modified time
 * and switches the timer state controller between one timer and a base-plus-override pair.
 */
namespace Talrora.UI.Tooltips
{
    using Talrora.DataModel;
    using Talrora.GameStates.World.Buildings;
    using Talrora.Managers;
    using Talrora.UI.State;
    using Talrora.Utils;
    using System;
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;

    public class AnimalProductionBuildingTooltip : BaseTooltip
    {
        public const string ASSET_ID = "AnimalProductionBuildingTooltip";
        public const string TOOLTIP_POSTFIX_DEFAULT = "production-use-tooltip";
        public const string TOOLTIP_POSTFIX_SINGULAR = "production-use-tooltip-singular";
        public const string TOOLTIP_POSTFIX_PLURAL = "production-use-tooltip-plural";
        public const string INGREDIENT_GOOD_ID = "ingredient_good_id";
        public const string PRODUCED_GOOD_ID = "produced_good_id";
        public const string BUILDING = "building";
        public const string UI_STATE_ONE_TIMER = "OneTimer";
        public const string UI_STATE_OVERRIDE_TIMER = "OverrideTimer";
        private string ingredientGoodId;
        private string producedGoodId;
        [SerializeField]
        private UIStateController timerSC;
        [SerializeField]
        private TextMeshPro nameLabel;
        [SerializeField]
        private TextMeshPro bodyLabel;
        [SerializeField]
        private TextMeshPro baseTimerLabel;
        [SerializeField]
        private TextMeshPro overrideTimerLabel;
        [SerializeField]
        private UILayout labelLayout;
        /// <summary>
        /// Source of the modified build time; validation rejects the tooltip without it.
        /// </summary>
        private ProductionBuilding building;

        public override void Preshow()
        {
            base.Preshow();
            GoodsDef itemDef = ItemManager.GetItemDef<GoodsDef>(this.ingredientGoodId);
            GoodsDef producedDef = ItemManager.GetItemDef<GoodsDef>(this.producedGoodId);
            this.nameLabel.text = LocalizationUtils.Get(itemDef.DisplayNameId, null);
            // Hides the body when the label has no text already set; otherwise it replaces the
            // text with the usage line.
            if (string.IsNullOrEmpty(this.bodyLabel.text))
            {
                this.bodyLabel.gameObject.SetActive(false);
            }
            else
            {
                // Passes the granted count with singular, plural and default key suffixes, and
                // fills {QUANTITY} with the same count; a count of 3 becomes "3".
                this.bodyLabel.text = LocalizationUtils.Get(producedDef.ProducedItemsGranted, itemDef.Id, "production-use-tooltip-singular", "production-use-tooltip-plural", "production-use-tooltip", new Dictionary<string, string> { 
                    { 
                        "{QUANTITY}",
                        producedDef.ProducedItemsGranted.ToString()
                    }
                 });
            }
            this.baseTimerLabel.text = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", TimeSpan.FromSeconds((double)producedDef.BaseTimeToBuild), null);
            // Modified time in seconds, like BaseTimeToBuild. With base 60 and modified 45 the
            // else branch selects OverrideTimer, showing a 60-second countdown and 45 seconds as
            // the override.
            int productionTime = this.building.GetModifiedGoodsBuildTime(producedDef);
            if (producedDef.BaseTimeToBuild == productionTime)
            {
                // The building's modifiers leave the time unchanged, so one timer shows the base
                // time.
                this.timerSC.ChangeState("OneTimer");
                this.baseTimerLabel.text = RichTextUtils.TimerString(TimeSpan.FromSeconds((double)producedDef.BaseTimeToBuild));
            }
            else
            {
                this.timerSC.ChangeState("OverrideTimer");
                this.baseTimerLabel.text = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", TimeSpan.FromSeconds((double)producedDef.BaseTimeToBuild), null);
                this.overrideTimerLabel.text = RichTextUtils.TimerString(TimeSpan.FromSeconds((double)productionTime));
            }
        }

        /// <summary>
        /// Adds three required keys to the base checks. An empty good id or a missing building
        /// makes Init return false.
        /// </summary>
        protected override bool ValidateAndCacheData()
        {
            if (!base.ValidateAndCacheData())
            {
                return false;
            }
            if (!this.data.TryGet<string>("ingredient_good_id", out this.ingredientGoodId) || string.IsNullOrEmpty(this.ingredientGoodId))
            {
                return false;
            }
            if (!this.data.TryGet<string>("produced_good_id", out this.producedGoodId) || string.IsNullOrEmpty(this.producedGoodId))
            {
                return false;
            }
            if (!this.data.TryGet<ProductionBuilding>("building", out this.building))
            {
                return false;
            }
            return true;
        }
    }
}
