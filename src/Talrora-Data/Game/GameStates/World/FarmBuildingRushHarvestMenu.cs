using UnityEngine;
using System;
using Core;
using Talrora.DataModel;
using Talrora.Audio;
using TMPro;
using Talrora.Managers;
using Talrora.Utils;
using Talrora.UI;
using Talrora.GameStates.World.Buildings;
using System.Collections.Generic;

namespace Talrora.GameStates.World
{
	/// <summary>
	/// Floats over a FarmPlot, showing its remaining grow time and rush cost. It is repositioned
	/// every LateUpdate.
	/// </summary>
	public class FarmBuildingRushHarvestMenu : MonoBehaviour
	{
		public const string ASSET_ID = "FarmPlotStatusTooltip";
		public const string RUSH_BUTTON_OBJECT_ID = "farmplotrushbutton";
        public const string HARVEST_COUNTDOWN_TIMER = "harvestCountdownTimer";
		public const string TIMER_SPRITE_APPENDSTRING = "<sprite=\"TextInLine\" name=\"timer-icon\" color=\"#A89489FF\"> ";

        [Header("UI Variables"), SerializeField]
        private TextMeshPro itemNameLabel;
        [SerializeField]
        private TextMeshPro timeRemainingLabel;
        [SerializeField]
        private TextMeshPro rushCostLabel;
        
        private Transform cachedTransform;

        private FarmPlot farmPlot;
        private int rushCost;
		/// <summary>
		/// -1 means the cost is computed from the time left; any other value is shown as is.
		/// </summary>
		private int overrideCost = -1;

	    public System.Action OnRushHarvestCallback;
		public System.Action OnCancelHarvestCallback;

        public void Init()
        {
            this.cachedTransform = transform;
            DisableMenu();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Enables the FarmBuildingRushHarvestMenu to display on top of FarmPlot 
        /// </summary>
        /// <param name="farmPlot">FarmPlot to display FarmBuildingRushHarvestMenu on top of.</param>
        /// <param name="onRushHarvestCallback">
        /// Callback to run when the rush harvest button is clicked. 
        /// </param>
        /// <param name="onCancelHarvestCallback">Callback to run if the FarmBuildingRushHarvestMenu is canceled.</param>
		/// <param name="overrideCost">Use this value instead of doing a calculation, unless it is -1.</param>
        public void EnableMenu(FarmPlot farmPlot, Action onRushHarvestCallback, Action onCancelHarvestCallback, int overrideCost = -1)
        {
            // Resets first, so the previous countdown under the shared timer key and the previous
            // callbacks are dropped before new ones are set.
            DisableMenu();
            this.farmPlot = farmPlot;
            OnRushHarvestCallback = onRushHarvestCallback;
            OnCancelHarvestCallback = onCancelHarvestCallback;
			this.overrideCost = overrideCost;
            gameObject.SetActive(true);

            GoodsDef farmPlotItem = ItemManager.GetItemDef<GoodsDef>(farmPlot.GoodId);
            itemNameLabel.text = LocalizationUtils.Get(farmPlotItem.DisplayNameId);

            double totalSecondsDoubleLeft = farmPlot.Model.BuildTime - farmPlot.Model.ElapsedTime;
            // Fractional seconds are truncated, e.g. 12.9 seconds left becomes 12.
            long totalSecondsLeft = (long)totalSecondsDoubleLeft;

            CountdownController.CreateCountdown(HARVEST_COUNTDOWN_TIMER, ServerTimestampManager.GetNow().AddSeconds(totalSecondsLeft), UpdateGrowTimeRemaining, OnGrowTimeComplete);
            // Fills the labels immediately instead of waiting for the first countdown tick.
            UpdateGrowTimeRemaining (null, ServerTimestampManager.Now.AddSeconds(totalSecondsLeft) - ServerTimestampManager.Now);
        }

        /// <summary>
        /// Disables the FarmBuildingRushHarvestMenu from displaying on top of FarmPlot  
        /// </summary>
        public void DisableMenu()
        {
            itemNameLabel.text = string.Empty;
            OnRushHarvestCallback = null;
            OnCancelHarvestCallback = null;

            // The countdown key is a constant, so only one harvest countdown exists at a time.
            CountdownController.DestroyCountdown(HARVEST_COUNTDOWN_TIMER);

            gameObject.SetActive(false);
        }

        /// <summary>
        /// MonoBehaviour LateUpdate method that is generally used to make a GameObject follow another GameObject.
        /// </summary>
        public void LateUpdate()
        {
            // Unity skips LateUpdate while the object is inactive, so a disabled menu stops
            // following even though farmPlot is kept.
            if (farmPlot != null)
            {
                // Runs in LateUpdate so it follows the plot's position after this frame's
                // movement.
                cachedTransform.position = WorldManager.CurrentWorld.WorldToUIPosition(farmPlot.CachedTransform.position);
            }
        }

        /// <summary>
        /// Callback to update the growth time remaining.
        /// </summary>
        /// <param name="key">unused</param>
        /// <param name="timeRemaining">The new time remaining.</param>
        private void UpdateGrowTimeRemaining(object key, TimeSpan timeRemaining)
        {
            timeRemainingLabel.text = RichTextUtils.TimerString(timeRemaining);

			// Recomputed on every tick because the computed cost depends on the seconds left. An
			// override of 0 shows "cost-free".
			rushCost = overrideCost == -1 ? EconomyManager.GetRushCost("production", (long)timeRemaining.TotalSeconds) : overrideCost;
            rushCostLabel.text = rushCost == 0 ? 
				LocalizationUtils.Get("cost-free") : 
				LocalizationUtils.Get(
					"rush-value-icon", 
					new Dictionary<string, string>
					{
			        	{"{VALUE}", rushCost.ToString()},
			       		{"{ICON}", "hard-currency-icon"}
					});
        }
        /// <summary>
        /// Callback to run when the grow time has completed.
        /// </summary>
        /// <param name="key">unused</param>
        private void OnGrowTimeComplete(object key)
        {
			// Finishing the countdown is reported through the cancel callback; there is no
			// separate completion callback.
			if (OnCancelHarvestCallback != null)				
			{				
				OnCancelHarvestCallback();			
			}
        }

        /// <summary>
        /// Callback to run when the rush button has been clicked.
        /// </summary>
        public void OnRushButtonClicked()
        {
            if (OnRushHarvestCallback != null)
            {
                OnRushHarvestCallback();
            }
        }
    }
}
