/*
 * Lets the player drag a crop from the farm menu onto empty plots to plant it, paying its build
 * cost first. OnEnter opens the menu in the "Planting" state and highlights available plots.
 * Picking a crop subscribes to its drag events and hides the menu and HUD. While dragging, the
 * first plot hit by the sampled points is tried: it must be Available and allow that crop, and the
 * cost then decides between planting at once, a missing-coins popup, or a premium check.
 * ConfirmPlantHarvestable plants, charges and flags success, and release either brings the menu
 * back or completes.
 */
using Talrora.Analytics;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.NGUI;
using Talrora.Tracking;
using Talrora.UI.Popup;
using Talrora.Utils;
using UnityEngine;
using Core;
using gs;
using System;
using System.Collections.Generic;

namespace Talrora.GameStates.World.Actions
{
	public class PlantHarvestableFarmPlotAction : BaseFarmPlotAction
	{
		private const float HARVEST_TOOL_WORLD_CORNERS_SCALE = 0.25f;
		
		private FarmBuildingMenuGoodItem harvestableToPlant = null;
		private UIWidget harvestableItemWidget = null;
		/// <summary>
		/// Carries the target plot, crop id and cost from AttemptToPlantHarvestable to
		/// ConfirmPlantHarvestable, including across the popup callback; it is cleared and refilled
		/// on each attempt.
		/// </summary>
		private PropertyContainer harvestablePlantingData = new PropertyContainer();
		
		/// <summary>
		/// When set, planted plots start no timer and release keeps the action open until all plots
		/// are full; Complete then starts every plot's timer.
		/// </summary>
		private bool lockUntilAllPlotsFilled;
		
		/// <summary>
		/// Analytics event built when coins are missing, sent only if the premium purchase goes
		/// through.
		/// </summary>
		private AnalyticsTracking queuedTracking = null;
		
		private readonly gs.log.Logger logger = LoggerFactory.GetLogger<GameStateController>();
		
		
		/// <summary>
		/// Becomes true after any successful planting and lets release complete the action.
		/// </summary>
		private bool harvestablePlanted;

		public PlantHarvestableFarmPlotAction()
		{
		}
		
		public override void OnEnter()
		{
			base.OnEnter();
			
			GlobalEventDispatcher.DispatchEvent("EMPTY_FARM_PLOT_SELECTED", this.selectedFarmPlot);
			
			this.CreateFarmBuildingMenu("Planting");
			this.farmBuildingMenu.HarvestableItemDraggedEvent += OnHarvestableItemSelected;
			
			foreach(FarmPlot plot in this.selectedFarmPlot.Owner.FarmPlots)
			{
				plot.Clicked(plot.Model.PlotState == FarmPlotModel.PlotStates.Available);
			}
		}
		
		public override void OnExit()
		{
			base.OnExit();
			
			this.DestroyFarmBuildingMenu();
			
			this.Owner.Container.ShowHud(includeCurrency:true, immediate:true);
			
			if(this.harvestableToPlant != null)
			{
				this.harvestableToPlant.DragDropItem.DragDropReleasedEvent -= OnHarvestableItemDragDropReleased;
				this.harvestableToPlant.DragDropItem.DragDropMovedEvent -= OnHarvestableDragged;
				this.harvestableToPlant = null;
			}
		}
		
		public override void Dispose()
		{
			if(this.harvestableToPlant != null)
			{
				this.harvestableToPlant.DragDropItem.DragDropReleasedEvent -= OnHarvestableItemDragDropReleased;
				this.harvestableToPlant.DragDropItem.DragDropMovedEvent -= OnHarvestableDragged;
				this.harvestableToPlant = null;
			}
			
			base.Dispose ();
		}
		
		private void OnHarvestableItemSelected(FarmBuildingMenuGoodItem harvestableToPlant)
		{
			if (harvestableToPlant == null)
			{
				this.logger.Error ("harvestableToPlant is null.");
			}
			
			this.harvestableToPlant = harvestableToPlant;
			// Removed before added so picking the same item again does not double the handlers.
			this.harvestableToPlant.DragDropItem.DragDropReleasedEvent -= OnHarvestableItemDragDropReleased;
			this.harvestableToPlant.DragDropItem.DragDropReleasedEvent += OnHarvestableItemDragDropReleased;
			this.harvestableToPlant.DragDropItem.DragDropMovedEvent -= OnHarvestableDragged;
			this.harvestableToPlant.DragDropItem.DragDropMovedEvent += OnHarvestableDragged;
			
			this.harvestableItemWidget = this.harvestableToPlant.DragDropItem.GetComponent<UIWidget>();

			if(this.farmBuildingMenu != null && this.farmBuildingMenu.gameObject != null)
			{
				this.farmBuildingMenu.gameObject.SetActive(false);
			}

			this.Owner.Container.HideHud();
			
			GlobalEventDispatcher.DispatchEvent("FARMING_CROP_SELECTED", null);
		}
		
		private void OnHarvestableItemDragDropReleased(GameObject target)
		{
			GlobalEventDispatcher.DispatchEvent("FARMING_CROP_RELEASED", null);

			if(this.selectedFarmPlot.Owner.AllPlotsFull)
			{
				GlobalEventDispatcher.DispatchEvent("FARMING_ALL_PLOTS_FILLED", this.selectedFarmPlot.Owner);
			}

			// Same rule as harvesting: with the menu present and nothing planted, or with the lock
			// on while some plot is still not full, the menu comes back; otherwise the action
			// completes.
			if( (this.farmBuildingMenu != null && !this.harvestablePlanted) || 
				(this.lockUntilAllPlotsFilled && !this.selectedFarmPlot.Owner.AllPlotsFull))
			{
				// we didn't select a harvestable, reactivate menu for the user to try again
				this.farmBuildingMenu.gameObject.SetActive(true);
			}			
			else this.Complete ();
		}

		private void OnHarvestableDragged(Vector2 position)
		{
			FarmPlot plot = null;
			var LastPosition = InputManager.Instance.LastPosition;
			var screenPoints = new List<Vector2>();
			var worldCorners = WidgetUtils.ScaledWorldCorners(harvestableItemWidget, HARVEST_TOOL_WORLD_CORNERS_SCALE);
			foreach(Vector3 worldCorner in worldCorners)
				screenPoints.Add(TalroraUICamera.ActiveInstance.WorldToScreenPoint(worldCorner));
			screenPoints.Add(LastPosition);
			
			foreach(Vector2 point in screenPoints)
			{
				// Stops after the first plot hit, so one move tries to plant at most one plot.
				if(plot != null) break;
				plot = ManageFarmBuildingAction.GetRaycastedFarmPlot(point);
				if(plot != null)
					HarvestableDraggedOverPlot(plot, harvestableToPlant.GoodId);
			}
		}
		
		private void HarvestableDraggedOverPlot(FarmPlot targetFarmPlot, string harvestableGoodId)
		{
			if( targetFarmPlot.Model.PlotState != FarmPlotModel.PlotStates.Available ||
				(targetFarmPlot.Owner.Model as FarmBuildingModel).HarvestableGoodsIds.Contains(harvestableGoodId) == false)
			{
				return;
			}
			
			AttemptToPlantHarvestable(targetFarmPlot, harvestableGoodId);
		}
		
		private void AttemptToPlantHarvestable(FarmPlot targetFarmPlot, string harvestableGoodId)
		{
			GoodsDef harvestableDef = ItemManager.GetItemDef<GoodsDef>(harvestableGoodId);
			
			if(harvestableDef == null) return;

			// The container is reused, so old keys are dropped before this attempt's values go in.
			harvestablePlantingData.Clear();
			string currencyType;
			long currencyAmount;
			harvestableDef.GetBuildCostData(out currencyType, out currencyAmount);
			harvestablePlantingData.Add("targetFarmPlot", targetFarmPlot);
			harvestablePlantingData.Add("harvestableGoodId", harvestableGoodId);
			harvestablePlantingData.Add("costCurrencyType", currencyType);
			// From here: a zero cost plants at once, a soft cost is checked against the balance,
			// and any other currency plants only if UIUtil.PremiumCurrencyAvailable returns true
			// for the amount.
			harvestablePlantingData.Add("costCurrencyAmount", currencyAmount);

			// PAID: Show buy popup
			if(currencyAmount == 0)
			{
				// Purchase is free, plant away
				ConfirmPlantHarvestable();
			}

			else if(currencyType == "soft")
			{
				// If player does not have coin price,Open popup to allow player to buy at this expense
				// Otherwise let it go through
				long softCurrencyMissing = PlayerModel.Instance.CurrencyBalance(currencyType)
					- currencyAmount;
				// Example: a balance of 30 coins and a cost of 50 give 30 - 50 = -20, so 20 coins
				// are reported missing, while the premium price is derived from the full cost of
				// 50.
				if(softCurrencyMissing < 0)
				{
					int premiumCurrencyCost =
						EconomyManager.GetPremiumCurrencyCostForSoftCurrencyDelta(currencyAmount, harvestableDef.PremiumCurrencyCost);

					softCurrencyMissing = System.Math.Abs(softCurrencyMissing);

					// The crop can't be dragged while the popup is open;
					// PlantIfHaveAvailablePremiumCurrency enables it again.
					harvestableToPlant.DragDropItem.enabled = false;

					string softText = LocalizationUtils.Get("soft-currency");
					string missingText = LocalizationUtils.Get("farm-insufficient-currency", new Dictionary<string, string>()
						{
							{"{SOFT_CURRENCY_AMOUNT}", softCurrencyMissing.ToString()},
							{"{SOFT_CURRENCY}", softText}
						});

					// The stored cost switches to the premium price so ConfirmPlantHarvestable
					// charges premium currency instead of coins.
					harvestablePlantingData["costCurrencyType"] = "premium";
					harvestablePlantingData["costCurrencyAmount"] = (long)premiumCurrencyCost;
					queuedTracking = new BuyMissingCoinsTracking(harvestableDef.Id, 1, "Gems", (int)softCurrencyMissing, this.selectedFarmPlot.Owner.Model.BuildingDef.BuildingType);

					UIUtil.ShowMissingResourcesPopup(premiumCurrencyCost, new List<ResourceItem>(){
						new ResourceItem("soft", currencyAmount, true)
					}, missingText, PlantIfHaveAvailablePremiumCurrency, OnCancelPlanting);
				}
				else ConfirmPlantHarvestable();

			}
			else if(UIUtil.PremiumCurrencyAvailable(currencyAmount))
				ConfirmPlantHarvestable();

		}

		private void PlantIfHaveAvailablePremiumCurrency(BasePopup popup)
		{
			this.harvestableToPlant.DragDropItem.enabled = true;
			// Reads the premium price stored before the popup and plants only if that much is
			// available.
			long amount = (long)this.harvestablePlantingData["costCurrencyAmount"];
			if(UIUtil.PremiumCurrencyAvailable(amount))
			{
				// Handle Analytics for buy of coins
				if(this.queuedTracking != null)
				{
					AnalyticsManager.TrackEvent(this.queuedTracking);
					this.queuedTracking = null;
				}
				
				this.ConfirmPlantHarvestable();
			}
		}

		private void ConfirmPlantHarvestable()
		{
			FarmPlot targetFarmPlot = this.harvestablePlantingData["targetFarmPlot"] as FarmPlot;
			// The plot is planted with its grow timer held back while lockUntilAllPlotsFilled is
			// set.
			string harvestableGoodId = (string)this.harvestablePlantingData["harvestableGoodId"];

			// Tell plot to plant, start grow timer
			targetFarmPlot.PlantGood(harvestableGoodId, startTimer:!lockUntilAllPlotsFilled);

			// track planting
			ActionTracker.Track(ActionTracker.ConstructPath(harvestableGoodId, "goodplanted"), 1);

			string currencyType = (string)this.harvestablePlantingData["costCurrencyType"];
			long currencyAmount = (long)this.harvestablePlantingData["costCurrencyAmount"];

			// Zero-cost plantings skip the charge; the amount is cast to int for consumption and
			// tracking.
			if(currencyAmount > 0)
			{
				FarmPlotCoinSpendTracking tracking = new FarmPlotCoinSpendTracking(harvestableGoodId, (int)currencyAmount);
				PlayerModel.Instance.CurrencyConsume(currencyType, (int)currencyAmount, tracking).Apply();
			}
			
			GlobalEventDispatcher.DispatchEvent("FARMING_CROP_PLANTED", 
			                                    new ItemManager.ItemVO(targetFarmPlot.GoodId, 1));
			
			targetFarmPlot.Clicked(false);

			this.harvestablePlanted = true;
		}

		/// <summary>
		/// Cancelling the missing-coins popup ends the whole action.
		/// </summary>
		private void OnCancelPlanting(BasePopup popup)
		{
			this.Complete();
		}

		public override void Complete ()
		{
			base.Complete();

			// With the lock on, growth of all plots starts together when the action ends, through
			// TryStartPlantGoodTimer on each plot.
			if(lockUntilAllPlotsFilled && this.selectedFarmPlot != null)
			{
				// now start the timers for all plots
				FarmBuilding farm = this.selectedFarmPlot.Owner;
				
				for(int i=0; i<farm.FarmPlots.Length; ++i)
				{
					farm.FarmPlots[i].TryStartPlantGoodTimer();
				}
			}
		}

		public bool LockUntilAllPlotsFilled
		{
			get { return lockUntilAllPlotsFilled; }
			set { lockUntilAllPlotsFilled = value; }
		}
	}
}
