/*
 * Builds the recipe tooltip for one good made in a production building. ValidateAndCacheData must
 * succeed first, because it caches the good id and building that Preshow reads. Preshow picks a
 * locked or unlocked layout from the player's account level. When unlocked, it fills up to
 * MAX_RECIPES ingredient rows, which it finds by child name on first use, and shows one or two
 * build timers. On every path it sets the item name and the owned quantity. Dispose releases row
 * icon textures only if the rows were ever looked up.
 */
using System.Collections;
using System.Collections.Generic;

using gs;

using TMPro;

using UnityEngine;

using Talrora.DataModel;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.UI.Popup;
using Talrora.UI.State;
using Talrora.Utils;

namespace Talrora.UI.Tooltips
{
    public class RecipeTooltip : BaseTooltip
    {
        public const string ASSET_ID = "RecipeTooltip";
        public const string GOOD_ID = "good_id";
        public const string BUILDING = "building";
        
        public const string RECIPE_ITEM_PREFIX = "RecipeItem";
        public const int MAX_RECIPES = 5;

        public const string STATE_RECIPE_UNLOCKED_WITH_COST = "UnlockedWithCost";
        public const string STATE_RECIPE_UNLOCKED_FREE = "UnlockedFree";
        public const string STATE_RECIPE_LOCKED = "Locked";

        public const string STATE_ONE_TIMER = "OneTimer";
        public const string STATE_OVERRIDE_TIMER = "OverrideTimer";

        private string goodId;
        private ProductionBuilding building;

        [SerializeField] private TextMeshPro storageQuantityLabel;
        [SerializeField] private UIStateController recipeSC;
        [SerializeField] private UIStateController timerSC;
        [SerializeField] private UILayout ingredientsLayout;
        [SerializeField] private TextMeshPro itemToCraftLabel;
        [SerializeField] private TextMeshPro unlockInfoLabel;
        [SerializeField] private TextMeshPro baseTimerLabel;
        [SerializeField] private TextMeshPro overrideTimerLabel;

        private List<RecipeItemEntry> ingredientEntries;
        /// <summary>
        /// Built on first access by finding the children RecipeItem1 to RecipeItem5 under the
        /// ingredients layout, in that order, so index 0 is RecipeItem1; a missing child makes
        /// GetComponent be called on null and throw.
        /// </summary>
        private List<RecipeItemEntry> IngredientEntries { get {
                if (ingredientEntries == null) {
                    ingredientEntries = new List<RecipeItemEntry>();
                    for (int i = 1; i <= MAX_RECIPES; ++i) {
                        string entryName = RECIPE_ITEM_PREFIX + i;
                        var entryTransform = ingredientsLayout.transform.FindChild (entryName);
                        ingredientEntries.Add (entryTransform.GetComponent<RecipeItemEntry> ());
                    }
                }
                return ingredientEntries;
            } }

        public override void Preshow ()
        {
            base.Preshow ();

            GoodsDef goodsDef = GoodsManager.GetGoodsDef (goodId);
            if (PlayerModel.Instance.Level >= goodsDef.RequiredAccountLevel) {
                // A good with no ingredient entries is free to craft, so the ingredient rows and
                // nose state are left untouched.
                if (goodsDef.IngredientsRequirement.Keys.Count == 0) {
                    recipeSC.ChangeState (STATE_RECIPE_UNLOCKED_FREE);
                } else {
                    int numIngredients = goodsDef.IngredientsRequirement.Count;
                    // The ingredient count becomes a state suffix, so three ingredients select
                    // UnlockedWithCost3 here and, on a left or right tooltip, a nose state made
                    // from the side's enum name plus 3.
                    string ingredientsSuffix = numIngredients.ToString();

                    if (noseUIStateController != null) {
                        if (showSide == TooltipManager.TooltipShowSide.LEFT || showSide == TooltipManager.TooltipShowSide.RIGHT) {
                            string noseStateId = string.Format ("{0}{1}", showSide.ToString (), ingredientsSuffix);
                            noseUIStateController.ChangeState (noseStateId);
                        }
                    }

                    string stateId = string.Format ("{0}{1}", STATE_RECIPE_UNLOCKED_WITH_COST, ingredientsSuffix);
                    recipeSC.ChangeState (stateId);

                    // Rows from an earlier showing are hidden first, so only the rows filled below
                    // stay visible.
                    foreach (RecipeItemEntry ingredient in IngredientEntries) {
                        ingredient.gameObject.SetActive (false);
                    }
                    int ingredientCount = 0;
                    foreach (KeyValuePair <string, long> kvp in goodsDef.IngredientsRequirement) {
                        // Stops at five rows because only that many row objects exist, so any
                        // further ingredients are not shown.
                        if (ingredientCount >= MAX_RECIPES) {
                            break;
                        }

                        ResourceItem item = new ResourceItem (kvp.Key, kvp.Value);
                        IngredientEntries[ingredientCount].gameObject.SetActive (true);
                        IngredientEntries [ingredientCount].Init (item);
                        ingredientCount++;
                    }

                    // The layout is recomputed only when at least one row was activated.
                    if (ingredientCount > 0) {
                        ingredientsLayout.Reposition ();
                    }
                }
                // The building may change the build time. If it equals the base time, one timer is
                // shown. Otherwise the base time goes into a localized countdown string and the
                // modified time into the override label; for example, 600 base and 480 modified
                // seconds show both.
                int modifiedBuildTime = building.GetModifiedGoodsBuildTime(goodsDef);
                if (goodsDef.BaseTimeToBuild == modifiedBuildTime) {
                    timerSC.ChangeState(STATE_ONE_TIMER);
                    baseTimerLabel.text = RichTextUtils.TimerString(System.TimeSpan.FromSeconds(goodsDef.BaseTimeToBuild));
                }
                else {
                    timerSC.ChangeState(STATE_OVERRIDE_TIMER);
                    baseTimerLabel.text = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)",
                            System.TimeSpan.FromSeconds(goodsDef.BaseTimeToBuild));
                    overrideTimerLabel.text = RichTextUtils.TimerString(System.TimeSpan.FromSeconds(modifiedBuildTime));
                }
            } else {
                
                // Below the required account level, the recipe shows its locked state and a
                // message naming the required level.
                recipeSC.ChangeState (STATE_RECIPE_LOCKED);
                unlockInfoLabel.text = LocalizationUtils.Get ("dialog-building-must-be-level", new Dictionary<string, string> {
                    {"{ACCOUNT_LEVEL}", goodsDef.RequiredAccountLevel.ToString() }
                });
                StartCoroutine (UpdateUnlockInfoLabel ());
            }

            itemToCraftLabel.text = LocalizationUtils.Get (goodsDef.DisplayNameId);
            long storageQuantity = InventoryManager.InventoryItemCount (goodsDef.Id);
            storageQuantityLabel.text = LocalizationUtils.Get("you-have-quantity", new Dictionary<string, string> {
                { "{QUANTITY}", storageQuantity.ToString() }
            });
        }

        public override void UpdatePosition() {
            base.UpdatePosition ();
        }
            
        public override void Dispose ()
        {
            base.Dispose ();

            // The backing field is checked rather than the property, so disposing a tooltip whose
            // rows were never needed does not search for the row children.
            if (ingredientEntries != null) {
                foreach (RecipeItemEntry entry in IngredientEntries) {
                    entry.Dispose ();
                }
            }
        }

        /// <summary>
        /// Runs at the end of the frame after Preshow and raises the unlock label's relative render
        /// queue by one if the label has a SetRenderQueue component; each showing adds one more.
        /// </summary>
        IEnumerator UpdateUnlockInfoLabel() {
            yield return new WaitForEndOfFrame ();
            Talrora.Rendering.SetRenderQueue srq = unlockInfoLabel.GetComponent<Talrora.Rendering.SetRenderQueue> ();
            if (srq != null) {
                srq.RelativeRenderQueue = srq.RelativeRenderQueue + 1;
            }
        }

        /// <summary>
        /// The tooltip is rejected unless the base data is valid, a non-empty good id is present
        /// and a ProductionBuilding is stored under the building key; Preshow relies on these
        /// cached values.
        /// </summary>
        protected override bool ValidateAndCacheData() {
            if (!base.ValidateAndCacheData ()) {
                return false;
            }

            if (!data.TryGet<string>(GOOD_ID, out goodId) || string.IsNullOrEmpty(goodId)) {
                return false;
            }

            if (!data.TryGet<ProductionBuilding>(BUILDING, out building)) {
                return false;
            }

            return true;
        }
    }
}
