using System.Collections.Generic;
using Core;
using gs;
using Talrora.DataModel;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;

namespace Talrora.Command
{
	/// <summary>
	/// Forces the player to harvest every plot of the farm. A hand moves from the harvest tool
	/// across the plots. Harvested goods and XP are recorded in ItemReverterManager and backed out
	/// again on Complete.
	/// </summary>
	public class FtueFarmForceHarvestCommand : FtueFarmForceActionBaseCommand
	{
		private const string SPLINE_ANIMATION_ID = "SplineAnimation_FtueFarmForceHarvestCommand";
		
		private long xpGranted;
		private List<ItemManager.ItemVO> harvestedItems = new List<ItemManager.ItemVO>();
		
		private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<FtueFarmForceHarvestCommand>();

		public FtueFarmForceHarvestCommand() : base() {}
		
		public override void Start()
		{
			base.Start();

			// FailedComplete has already run, so no events or widgets may be set up.
			if (failedToInit)
			{
				return;
			}

			GlobalEventDispatcher.Subscribe("FARMING_ALL_PLOTS_CLEARED", this, true);
			GlobalEventDispatcher.Subscribe("FARMING_TOOL_SELECTED", this, true);
			GlobalEventDispatcher.Subscribe("FARMING_TOOL_RELEASED", this, true);
			GlobalEventDispatcher.Subscribe("FARMING_CROP_HARVESTED", this, true);
			
			UITexture texture = farmBuildingMenu.HarvestTool.GetComponent<UITexture>();
			UI2DSprite spriteWidget = CreateUI2DSprite(texture.mainTexture);
			// The hand carries a copy of the harvest tool's texture at the tool's size. It sits
			// one depth above the tool so it draws over it.
			handWidget = CreateFTUEHandWidget(farmBuildingMenu.transform, farmBuildingMenu.HarvestTool.GetComponent<UIWidget>().depth + 1, spriteWidget, texture.width, texture.height);
			splineAnimation = CreateSplineAnimation(SPLINE_ANIMATION_ID);
			StartSplineAnimation();
			
			if (gs.data.Data.Has<string>(Data, DIALOG_ID_KEY))
			{
				CreateNarrativeDialog();
			}
		}
		
		public override void Complete()
		{
			// NOTE: We need to unscribe from events first to prevent race-conditions from creeping in.
			UnscribeFromAllEvents();

			// Because the events were unsubscribed first, a late FARMING_ALL_PLOTS_CLEARED cannot
			// call Complete a second time.
			base.Complete();
			
			// NOTE: Revert all the items so that we don't have more of an item than this command claims, we wont know if these new items have been
			//		 added by the player or was added by something else (expansions introducing new plots which are not visited etc.)
			for (int i = 0; i < harvestedItems.Count; ++i)
			{
				// This cancels the matching +Quantity recorded in HandleEvent. For example, +3 at
				// harvest and -3 here nets zero.
				ItemReverterManager.AddGoodItem(harvestedItems[i].Id, -harvestedItems[i].Quantity);
			}
			
			// The total is cast to int, so a sum above int.MaxValue wraps.
			ItemReverterManager.AddXpItem(-(int)xpGranted);	
			Dispose();
		}

		public override void FailedComplete()
		{
			UnscribeFromAllEvents();
			base.FailedComplete ();
			Dispose();
		}
		
		public override void AutoRun()
		{
			// Resolves the farm without the failure path. When no farm is found the harvest
			// simulation is skipped and only base.AutoRun runs.
			farmId = gs.data.Data.Opt<string>(Data, BUILDING_ID_KEY);
			
			if (!string.IsNullOrEmpty(farmId))
			{
				BaseBuilding building = BuildingManager.GetBuilding (farmId);
				
				if (building != null && building is FarmBuilding)
				{
					farmBuilding = building as FarmBuilding;
				}
			}
			
			if (farmBuilding != null)
			{
				for (int i = 0; i < farmBuilding.FarmPlots.Length; ++i)
				{
					FarmPlot plot = farmBuilding.FarmPlots[i];
					GoodsDef goodsDef = GoodsManager.GetGoodsDef(plot.GoodId);

					if (goodsDef == null)
					{
						continue;
					}

					// NOTE: Need to apply these now so that the xp and the bar icon stuff is in sync with the simulated situation.
					IDeltaContext itemAddFailureContext = InventoryManager.AddInventoryItem(goodsDef.Id, 1);

					if (itemAddFailureContext != null)
					{
						itemAddFailureContext.Apply();
					}

					long xp = (long)BuildingBonusManager.GetBonusModifiedValue(farmBuilding.Id, "production-increased-xp", goodsDef.ProductionXPGranted);

					// NOTE: This is to add the new reward to sync up any UI items which we want to see change (bar icons got moved so inventory bar had to change without dirtying the world)
					PlayerModel.Instance.AddXp(xp).Apply();
				}

				// The plots are cleared only after the loop, because the loop reads plot.GoodId.
				farmBuilding.ClearPlots();
			}
			
			base.AutoRun();
		}

		protected override SplineAnimationManager.SplineAnimationPoint GetStartingSplinePoint()
		{
			// The path starts at the harvest tool. It is projected through the UI camera because
			// the tool is a UI element.
			UnityEngine.Vector3 refPoint = GetRelativeUIPoint(farmBuildingMenu.transform, farmBuildingMenu.HarvestTool.transform.position, false);
			// A null id marks this as the start point, not a plot.
			var startingPoint = new SplineAnimationManager.SplineAnimationPoint(null, refPoint);
			return startingPoint;
		}
		
		public override void HandleEvent(string eventType, object eventData)
		{
			switch (eventType)
			{
				case "FARMING_ALL_PLOTS_CLEARED":
					Complete();
					break;

				case "FARMING_TOOL_SELECTED":
					// While the tool is being dragged the hand is hidden. The dialog is removed
					// for good and is not restored on release.
					StopSplineAnimation();
					DestroyNarrativeDialog();
					break;

				case "FARMING_TOOL_RELEASED":
					StartSplineAnimation();
					break;

				case "FARMING_CROP_HARVESTED":
					// Only harvested goods are counted. Any other item id is logged and ignored.
					if (eventData != null && eventData is ItemManager.ItemVO)
					{
						ItemManager.ItemVO itemVO = eventData as ItemManager.ItemVO;
						GoodsDef goodsDef = GoodsManager.GetGoodsDef(itemVO.Id);

						if (goodsDef != null)
						{
							harvestedItems.Add(itemVO);
							ItemReverterManager.AddGoodItem(goodsDef.Id, itemVO.Quantity);
							long xp = (long)BuildingBonusManager.GetBonusModifiedValue(farmBuilding.Id, "production-increased-xp", goodsDef.ProductionXPGranted);
							xpGranted += xp;
							// Uses the same bonus-modified XP as the AutoRun path, cast to int
							// here.
							ItemReverterManager.AddXpItem((int)xp);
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
			GlobalEventDispatcher.Unsubscribe("FARMING_ALL_PLOTS_CLEARED", this);
			GlobalEventDispatcher.Unsubscribe("FARMING_TOOL_SELECTED", this);
			GlobalEventDispatcher.Unsubscribe("FARMING_TOOL_RELEASED", this);
			GlobalEventDispatcher.Unsubscribe("FARMING_CROP_HARVESTED", this);
		}

		public override void Dispose()
		{
			if (handWidget != null)
			{
				handWidget.Dispose();
				UnityEngine.Object.Destroy(handWidget.gameObject);
			}

			if (splineAnimation != null)
			{
				SplineAnimationManager.DestroySplineAnimation(SPLINE_ANIMATION_ID);
			}
		}
	}
}
