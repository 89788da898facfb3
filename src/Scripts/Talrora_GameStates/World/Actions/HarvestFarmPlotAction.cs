/*
 * Lets the player drag a harvest tool over ripe plots of a farm building to collect their goods.
 * OnEnter opens the menu in the "Harvesting" state and highlights plots ready to harvest. Picking
 * the tool hides the menu and subscribes to its move and release events. Each move raycasts
 * several screen points and harvests any ripe plot hit, adding one good to inventory and granting
 * XP after a delay. On release the menu returns for another try unless something was harvested and
 * no lock holds the action open.
 */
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
using System.Collections.Generic;

namespace Talrora.GameStates.World.Actions
{
	public class HarvestFarmPlotAction : BaseFarmPlotAction
	{
		public const float DOOBER_DELAY_TIME = 0.6f;
		private const float HARVEST_TOOL_WORLD_CORNERS_SCALE = 0.25f;
		
		private SGNUIDragDropItem harvestTool;
		private UIWidget harvestToolWidget;
		private Vector3 harvestToolOrigPos;
		
		/// <summary>
		/// When set, release keeps the action open until every plot of the building is empty.
		/// </summary>
		private bool lockUntilAllPlotsCleared;
		
		/// <summary>
		/// Set by the first successful harvest; once true, releasing the tool completes the action
		/// unless the lock above applies.
		/// </summary>
		private bool goodHarvested;
		
		public HarvestFarmPlotAction()
		{
			
		}
		
		public override void OnEnter()
		{
			base.OnEnter();
			
			GlobalEventDispatcher.DispatchEvent("FILLED_FARM_PLOT_SELECTED", this.selectedFarmPlot);
			
			this.CreateFarmBuildingMenu("Harvesting");
			this.farmBuildingMenu.HarvestToolDraggedEvent += OnHarvestToolSelected;
			
			foreach(FarmPlot plot in this.selectedFarmPlot.Owner.FarmPlots)
			{
				plot.Clicked(plot.Model.PlotState == FarmPlotModel.PlotStates.ReadyToHarvest);
			}
		}
		
		public override void OnExit()
		{
			base.OnExit();
			
			this.DestroyFarmBuildingMenu();
			
			this.Owner.Container.ShowHud(includeCurrency:true, immediate:true);
			
			if(this.harvestTool != null)
			{
				this.harvestTool.DragDropReleasedEvent -= OnHarvestToolDragDropReleased;
				this.harvestTool.DragDropMovedEvent -= OnHarvestToolDragged;
			}
		}
		
		public override void Dispose()
		{
			if(this.harvestTool != null)
			{
				this.harvestTool.DragDropReleasedEvent -= OnHarvestToolDragDropReleased;
				this.harvestTool.DragDropMovedEvent -= OnHarvestToolDragged;
			}
			
			base.Dispose ();
		}
		
		private void OnHarvestToolSelected(SGNUIDragDropItem harvestTool)
		{
			this.harvestTool = harvestTool;
			this.harvestTool.DragDropReleasedEvent -= OnHarvestToolDragDropReleased;
			this.harvestTool.DragDropReleasedEvent += OnHarvestToolDragDropReleased;
			this.harvestTool.DragDropMovedEvent -= OnHarvestToolDragged;
			this.harvestTool.DragDropMovedEvent += OnHarvestToolDragged;
			
			this.harvestToolWidget = this.harvestTool.GetComponent<UIWidget>();
			
			this.farmBuildingMenu.gameObject.SetActive(false);
			// Remembered so the tool can be put back here when a release should let the player try
			// again.
			this.harvestToolOrigPos = this.harvestTool.transform.position;

			GlobalEventDispatcher.DispatchEvent("FARMING_TOOL_SELECTED", this.harvestTool);
		}
		
		private void OnHarvestToolDragDropReleased(GameObject target)
		{
			GlobalEventDispatcher.DispatchEvent("FARMING_TOOL_RELEASED", this.harvestTool);
			
			if(this.selectedFarmPlot.Owner.AllPlotsEmpty)
			{
				GlobalEventDispatcher.DispatchEvent("FARMING_ALL_PLOTS_CLEARED", this.selectedFarmPlot.Owner);
			}

			// Example: menu present and nothing harvested yet, so the menu is shown again and the
			// tool reset. After one harvest with the lock off, the action completes. With the lock
			// on and some plot not yet empty, the menu comes back even though something was
			// harvested.
			if((farmBuildingMenu != null && !goodHarvested) || (lockUntilAllPlotsCleared && !selectedFarmPlot.Owner.AllPlotsEmpty))
			{
				// we didn't select a crop, reactivate menu for the user to try again
				this.farmBuildingMenu.gameObject.SetActive(true);
				this.harvestTool.transform.position = harvestToolOrigPos;
			}
			else this.Complete ();
		}
		
		private void OnHarvestToolDragged(Vector2 position)
		{
			FarmPlot plot = null;
			var LastPosition = InputManager.Instance.LastPosition;
			var screenPoints = new List<Vector2>();
			// Samples the tool widget's corners scaled by 0.25, plus the last pointer position, so
			// a plot under part of the tool counts as hit.
			var worldCorners = WidgetUtils.ScaledWorldCorners(harvestToolWidget, HARVEST_TOOL_WORLD_CORNERS_SCALE);
			foreach(Vector3 worldCorner in worldCorners)
				screenPoints.Add(TalroraUICamera.ActiveInstance.WorldToScreenPoint(worldCorner));
			screenPoints.Add(LastPosition);
			
			// There is no break here, so every sampled point that hits a plot gets a harvest
			// attempt in the same move.
			foreach(Vector2 point in screenPoints)
			{
				plot = ManageFarmBuildingAction.GetRaycastedFarmPlot(point);
				if(plot != null)
					HarvestToolDraggedOverPlot(plot);
			}
		}
		
		private void HarvestToolDraggedOverPlot(FarmPlot targetFarmPlot)
		{
			// Only plots in ReadyToHarvest go on to the harvest attempt.
			if( targetFarmPlot.Model.PlotState != FarmPlotModel.PlotStates.ReadyToHarvest) return;
			
			AttemptToHarvestPlot(targetFarmPlot);
		}
		
		private void AttemptToHarvestPlot(FarmPlot targetFarmPlot)
		{
			// Storage is checked first: with 100 goods stored and a capacity of 100, the tool is
			// hidden, the storage-full widget is shown at the plot and the action completes, so
			// nothing is harvested.
			if(InventoryManager.GetStorageInventoryCount("goods") >= PlayerModel.Instance.GoodsStorageCapacity)
			{
				this.harvestTool.gameObject.SetActive(false);
				StorageBuildingUpgradeManager.ShowStorageFullWidget(targetFarmPlot.transform.position, 
				                                                    BuildingManager.GoodsStorageBuilding);
				this.Complete();
			}
			else 
			{
				GoodsDef goodDef = ItemManager.GetItemDef<GoodsDef>(targetFarmPlot.GoodId);
				
				Vector3 farmPlotUISpace = DooberManager.WorldSpaceToUISpace(targetFarmPlot.transform.position);
				
				// track production rate for this plot
				
				ActionTracker.Track(
					ActionTracker.ConstructPath(
						targetFarmPlot.GoodId,
						"goodsproducedcollected"), 1);
				
				// Track harvesting totals
				ActionTracker.Track("totalcropsharvested", 1);
				
				// One unit of the plot's good is added to inventory before the plot is cleared;
				// the returned context feeds the goods doober later.
				IDeltaContext itemContext = InventoryManager.AddCollectedInventoryItem(targetFarmPlot.GoodId, 
				                                                                       1,
				                                                                       targetFarmPlot.Owner.FarmBuildingModel.BuildingDef);
				GlobalEventDispatcher.DispatchEvent("FARMING_CROP_HARVESTED", 
				                                    new ItemManager.ItemVO(targetFarmPlot.GoodId, 1));
				
				targetFarmPlot.HarvestGood();

				this.goodHarvested = true;
				
				targetFarmPlot.Clicked(false);
				
				// XP is computed now from the good's production XP, run through the building bonus
				// for the selected plot's building, and cast to long.
				long xpToGrant = (long)BuildingBonusManager.GetBonusModifiedValue(this.selectedFarmPlot.Owner.Id, 
				                                                            "production-increased-xp", 
				                                                            goodDef.ProductionXPGranted);
				// XP is only added to the player inside this delayed call, 0.6 seconds after the
				// harvest.
				LeanTween.delayedCall(DOOBER_DELAY_TIME, ()=>
				                      {
					// xp
					XpDeltaContext xpContext = PlayerModel.Instance.AddXp(xpToGrant);
					
					DooberManager.Instance.AddXPDoober(xpContext,
					                                   null,
					                                   "xp-icon",
					                                   startPosUIWorldSpace:DooberManager.RandomizeUIStartPoint(farmPlotUISpace));

					// Goods
					DooberManager.Instance.AddGoodsDoober(goodDef.Id, 
					                                      itemContext,
					                                      null,
					                                      goodDef.IconAssetId, 
					                                      farmPlotUISpace, 
					                                      WorldUI.Instance.GoodsStorageIcon);
				});
			}
		}

		public bool LockUntilAllPlotsCleared
		{
			set { this.lockUntilAllPlotsCleared = value; }
			get { return this.lockUntilAllPlotsCleared; }
		}
	}
}
