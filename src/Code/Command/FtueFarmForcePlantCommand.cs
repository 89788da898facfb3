/*
 * Forces the player to plant one crop on every plot of a farm, guided by the animated hand.
 * CacheData resolves the crop and its menu entry and whitelists only that entry. It then
 * subscribes to farming events and creates the hand and spline. Unless the step waits for a
 * building click, it also pauses plot timers and starts the animation. HandleEvent hides and shows
 * the hand as the crop is picked up or released, records planted items with a negative soft-coin
 * entry, and completes once all plots are filled. Completion unsubscribes first and then disposes.
 */
using System.Collections.Generic;
using Core;
using Core.AssetManager;
using gs;
using Talrora.DataModel;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.UI;

namespace Talrora.Command
{
	public class FtueFarmForcePlantCommand : FtueFarmForceActionBaseCommand
	{
		private const string SPLINE_ANIMATION_ID = "SplineAnimation_FtueFarmForcePlantCommand";
		public const string PLANT_CROP_KEY = "plant-crop";

		protected GoodsDef goodDefToPlant;
		protected FarmBuildingMenuGoodItem menuGoodItem;
		protected string plantCropId;
		/// <summary>
		/// Filled from FARMING_CROP_PLANTED events; Complete walks this list to offset each
		/// soft-coin entry.
		/// </summary>
		protected List<ItemManager.ItemVO> plantedItems = new List<ItemManager.ItemVO>();

		public FtueFarmForcePlantCommand() : base() { }

		public override void Start()
		{
			base.Start();
		}

		public override void Complete()
		{
			// NOTE: We need to unscribe from events first to prevent race-conditions from creeping in.
			UnscribeFromAllEvents();

			base.Complete();

			// Adds back each cost that planting booked as negative. For example, a cost of 10 on
			// three plots gives -10 three times and then +10 three times, so these entries sum to
			// zero.
			for (int i = 0; i < plantedItems.Count; ++i)
			{
				// Items enter this list only when their ItemDef is a GoodsDef, so this cast yields
				// a def.
				var goodDef = plantedItems[i].ItemDef as GoodsDef;

				// NOTE: Revert coin cost if the crop has a cost.
				string coinType;
				long coinValue;
				goodDef.GetBuildCostData(out coinType, out coinValue);

				if (coinType == "soft" && coinValue > 0)
				{
					ItemReverterManager.AddCoinItem( (int) coinValue);
				}
			}

			Dispose();
		}

		protected override void CacheData()
		{
			base.CacheData();

			if (failedToInit)
			{
				return;
			}

			plantCropId = gs.data.Data.Opt<string>(Data, PLANT_CROP_KEY);

			// An empty crop id leaves goodDefToPlant null, which fails the step below.
			if (!string.IsNullOrEmpty(plantCropId))
			{
				goodDefToPlant = GoodsManager.GetGoodsDef(plantCropId);
			}

			if (goodDefToPlant == null)
			{
				logger.Error("The GoodsDef with id '{0}' for farm '{1}' is null or couldn't be found!", this.plantCropId, this.farmId);
				FailedComplete();
				return;
			}

			// CacheMenuGoodItem looks the crop up again and fails the step when the menu has no
			// entry for it.
			CacheFarmBuildingMenu();
			CacheMenuGoodItem();

			// Stops setup when the crop has no menu entry; FailedComplete has already run in that
			// case.
			if (menuGoodItem == null)
			{
				return;
			}

			// NOTE: Whitelist only the valid crop items so that we can prevent the forced-flow from getting hampered by others.
			farmBuildingMenu.WhitelistMenuItem(menuGoodItem);

			// Subscriptions happen only once the menu entry is known, while UnscribeFromAllEvents
			// runs on both exit paths whether or not they were made.
			GlobalEventDispatcher.Subscribe("FARMING_ALL_PLOTS_FILLED", this, true);
			GlobalEventDispatcher.Subscribe("FARMING_CROP_SELECTED", this, true);
			GlobalEventDispatcher.Subscribe("FARMING_CROP_RELEASED", this, true);
			GlobalEventDispatcher.Subscribe("FARMING_CROP_PLANTED", this, true);

			// The hand is parented to the items panel, one depth above the crop entry, and takes
			// that entry's width and height.
			handWidget = CreateFTUEHandWidget(farmBuildingMenu.HarvestableItemsPanel.transform, menuGoodItem.GetComponent<UIWidget>().depth + 1, goodDefToPlant.IconAssetId, menuGoodItem.GetComponent<UIWidget>().width, menuGoodItem.GetComponent<UIWidget>().height);
			splineAnimation = CreateSplineAnimation(SPLINE_ANIMATION_ID);

			if (gs.data.Data.Has<string>(Data, DIALOG_ID_KEY))
			{
				CreateNarrativeDialog();
			}

			// With startFtueOnBuildingClick set, this method neither pauses the timers nor starts
			// the animation.
			if (!startFtueOnBuildingClick)
			{
				PausePlotVisualTimers();
				StartSplineAnimation();
			}
		}

		/// <summary>
		/// Re-resolves goodDefToPlant from plantCropId and finds the matching menu item; either
		/// miss logs an error and fails the step.
		/// </summary>
		protected void CacheMenuGoodItem()
		{
			goodDefToPlant = GoodsManager.GetGoodsDef(plantCropId);

			if (goodDefToPlant == null)
			{
				logger.Error("The GoodsDef with id '{0}' for farm '{1}' is null or couldn't be found!", plantCropId, farmId);
				FailedComplete();
				return;
			}

			menuGoodItem = farmBuildingMenu.GetMenuGoodItem(goodDefToPlant.Id);
			
			if (menuGoodItem == null)
			{
				logger.Error("The crop of type '{0}' can not be produced at farm '{1}'!", plantCropId, farmId);
				FailedComplete();
				return;
			}
		}

		/// <summary>
		/// The base failure path reaches this class's Complete, which already unsubscribes and
		/// disposes, before the owner's action state is completed.
		/// </summary>
		public override void FailedComplete()
		{
			UnscribeFromAllEvents();
			base.FailedComplete();
			Dispose();
		}

		/// <summary>
		/// Applies the outcome without player input: it charges the soft-coin cost once per plot
		/// and fills every plot with the crop. For example, a cost of 10 on a 4-plot farm consumes
		/// 40.
		/// </summary>
		public override void AutoRun()
		{
			plantCropId = gs.data.Data.Opt<string>(Data, PLANT_CROP_KEY);

			if (!string.IsNullOrEmpty(plantCropId))
			{
				goodDefToPlant = GoodsManager.GetGoodsDef(plantCropId);
			}
			
			farmId = gs.data.Data.Opt<string>(Data, BUILDING_ID_KEY);
			
			if (!string.IsNullOrEmpty(farmId))
			{
				BaseBuilding building = BuildingManager.GetBuilding (farmId);
				
				if (building != null && building is FarmBuilding)
				{
					farmBuilding = building as FarmBuilding;
				}
			}
			
			if (farmBuilding != null && goodDefToPlant != null)
			{
				// NOTE: Need to apply these now so that the xp and the bar icon stuff is in sync with the simulated situation.
				string coinType;
				long coinValue;
				goodDefToPlant.GetBuildCostData(out coinType, out coinValue);

				if (coinType == "soft" && coinValue > 0)
				{
					PlayerModel.Instance.CurrencyConsume(coinType, (int) coinValue * farmBuilding.FarmPlots.Length).Apply();
				}

				farmBuilding.FillPlots(goodDefToPlant.Id);
			}

			base.AutoRun();
		}

		/// <summary>
		/// Freezes every plot's visual timer while the hand demonstrates planting; Dispose resumes
		/// them whenever a farm was resolved.
		/// </summary>
		private void PausePlotVisualTimers()
		{
			for (int i = 0; i < farmBuilding.FarmPlots.Length; ++i)
			{
				var plot = farmBuilding.FarmPlots[i];
				plot.PauseVisualTimer();
			}
		}

		private void ResumePlotVisualTimers()
		{
			for (int i = 0; i < farmBuilding.FarmPlots.Length; ++i)
			{
				var plot = farmBuilding.FarmPlots[i];
				plot.ResumeVisualTimer();
			}
		}

		/// <summary>
		/// While the hand is visible, each empty plot it reaches shows the crop in the
		/// PlantingTutorial state; plots in other states, and points with no matching plot, are
		/// left alone.
		/// </summary>
		protected override void OnSplineAnimationPointReached(SplineAnimationManager.SplineAnimationPoint splinePoint)
		{
			base.OnSplineAnimationPointReached(splinePoint);

			if (handWidget == null || !handWidget.gameObject.activeInHierarchy)
			{
				return;
			}

			FarmPlot plot = farmBuilding.GetPlotById(splinePoint.Id);

			if (plot != null && plot.PlotVisualState == FarmPlot.PlotVisualStates.Empty)
			{
				plot.Visual.ChangeState(goodDefToPlant.Id, FarmPlot.StateToStringMap[FarmPlot.PlotVisualStates.PlantingTutorial]);
			}
		}
		
		/// <summary>
		/// Plot and start points for this step are expressed in the items panel's space, the same
		/// parent the hand uses.
		/// </summary>
		protected override UnityEngine.Transform GetSplineRelativeTransform()
		{
			return farmBuildingMenu.HarvestableItemsPanel.transform;
		}

		protected override SplineAnimationManager.SplineAnimationPoint GetStartingSplinePoint()
		{
			UnityEngine.Vector3 refPoint = GetRelativeUIPoint(farmBuildingMenu.HarvestableItemsPanel.transform, menuGoodItem.transform.position, false);
			// The null id keeps the starting point from matching any plot in
			// OnSplineAnimationPointReached.
			var startingPoint = new SplineAnimationManager.SplineAnimationPoint(null, refPoint);
			return startingPoint;
		}

		protected override void OnSplineAnimationComplete()
		{
			// NOTE: If the hand widget isn't active, it means that the FTUE was completed by plotting the seed.
			if (!handWidget.gameObject.activeInHierarchy)
			{
				return;
			}

			// Refreshes plot visuals once a pass ends while the hand is still shown.
			farmBuilding.UpdatePlotVisuals();
		}

		public override void HandleEvent(string eventType, object eventData)
		{
			switch (eventType)
			{
				case "FARMING_ALL_PLOTS_FILLED":
					Complete();
					break;

				// Picking up the crop hides the hand, refreshes plot visuals and closes the
				// dialog; releasing the crop brings the hand back but not the dialog.
				case "FARMING_CROP_SELECTED":
					StopSplineAnimation();
					farmBuilding.UpdatePlotVisuals();
					DestroyNarrativeDialog();
					break;

				case "FARMING_CROP_RELEASED":
					StartSplineAnimation();
					farmBuilding.UpdatePlotVisuals();
					break;

				// Data that is not an ItemVO is ignored. A GoodsDef item is recorded and its
				// soft-coin cost is booked as negative, which Complete later offsets.
				case "FARMING_CROP_PLANTED":
					if (eventData != null && eventData is ItemManager.ItemVO)
					{
						ItemManager.ItemVO itemVO = eventData as ItemManager.ItemVO;

						if (itemVO.ItemDef is GoodsDef)
						{
							plantedItems.Add(itemVO);

							// NOTE: Revert coin cost if the crop has a cost.
							GoodsDef goodDef = (itemVO.ItemDef as GoodsDef);
							string coinType;
							long coinValue;
							goodDef.GetBuildCostData(out coinType, out coinValue);

							if (coinType == "soft" && coinValue > 0)
							{
								ItemReverterManager.AddCoinItem( (int) -coinValue);
							}
						}
						else
						{
							logger.Error("Expecting a GoodsDef for ItemVO with id '{0}' but receieved null or another type!", itemVO.Id);
						}
					}
					break;
			}
		}

		private void UnscribeFromAllEvents()
		{
			GlobalEventDispatcher.Unsubscribe("FARMING_ALL_PLOTS_FILLED", this);
			GlobalEventDispatcher.Unsubscribe("FARMING_CROP_SELECTED", this);
			GlobalEventDispatcher.Unsubscribe("FARMING_CROP_RELEASED", this);
			GlobalEventDispatcher.Unsubscribe("FARMING_CROP_PLANTED", this);
		}

		public override void Dispose()
		{
			if (handWidget != null)
			{
				handWidget.Dispose();
				// Detaching takes the hand out of the hierarchy at once, because Unity defers
				// Object.Destroy to the end of the frame.
				handWidget.transform.SetParent(null);
				UnityEngine.Object.Destroy(handWidget.gameObject);
			}

			if (splineAnimation != null)
			{
				SplineAnimationManager.DestroySplineAnimation(SPLINE_ANIMATION_ID);
			}

			// Resumes timers only when a farm was resolved, because ResumePlotVisualTimers reads
			// its plots.
			if (farmBuilding != null)
			{
				ResumePlotVisualTimers();
			}
		}
	}
}
