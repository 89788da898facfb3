#region Using Statements


using UnityEngine;

using Core;
using Core.AssetManager;

using Talrora.GameStates;
using Talrora.GameStates.World;
using Talrora.GameStates.World.UI;
using Talrora.GameStates.World.Buildings;
using Talrora.GameStates.World.Actions;
using Talrora.Managers;

#endregion

namespace Talrora.Command
{
	/// <summary>
	/// Handles process for showing FTUE information to the user for how to do production in the world
	/// e.g. Bakery => Bread; Coop => Egg; Farm => Milk; Mill => Flour; Stable => Horse Collar
	/// </summary>
	public class ProductionFTUECommand : BaseCommand, IEventHandler
	{
		/// <summary>
		/// Data keys read in Start. BUILDING_ID_KEY and DRAG_ASSET_ID_KEY are required; the others
		/// are optional, and CONTINUE_DELAY_KEY defaults to 0.
		/// </summary>
		public const string DRAG_ASSET_ID_KEY = "drag-asset-id";
		public const string GOOD_ID_KEY = "good-id";
		public const string OPEN_MENU_KEY = "open-building-menu";
		public const string CONTINUE_DELAY_KEY = "continue-delay";

		protected string buildingId;
		protected string dragAssetId;
		protected string dialogId;
		protected string dialogAnchoring;
		protected string goodId;
		protected float continueDelay;

		private AssetLoadProxy ftueDragLoadProxy;
		private FTUEDragView ftueDragView;

		private BaseBuilding building;
		private BaseBuildingMenu buildingMenu;

		private ManageBuildingAction buildingAction;

		#region BaseCommand override

		/// <summary>
		/// Every failed check ends in Complete(), which turns the action's input back on. That is
		/// why input can be switched off before any validation runs.
		/// </summary>
		public override void Start()
		{
			// Turn off World state input for this command
			action.HandlesInput = false;

			// Make sure we have a building id
			if(!gs.data.Data.Has<string>(this.data, BUILDING_ID_KEY))
			{
				logger.Error("Missing building id");
				Complete();
				return;
			}

			// Make sure we have a drag asset id
			if(!gs.data.Data.Has<string>(this.data, DRAG_ASSET_ID_KEY))
			{
				logger.Error("{Missing Drag Asset ID Key");
				Complete();
				return;
			}

			buildingId = gs.data.Data.Get<string>(this.data, BUILDING_ID_KEY);
			dragAssetId = gs.data.Data.Get<string>(this.data, DRAG_ASSET_ID_KEY);
			goodId = gs.data.Data.Opt<string>(this.data, GOOD_ID_KEY, null);

			dialogId = gs.data.Data.Opt<string>(this.data, DIALOG_ID_KEY, null);
			dialogAnchoring = gs.data.Data.Opt<string>(this.Data, DIALOG_ANCHORING_KEY, null);

			continueDelay = gs.data.Data.Opt<float>(this.data, CONTINUE_DELAY_KEY, 0f);

			// Gather an array of all of the goods from the production building menu
			building = BuildingManager.GetBuilding(buildingId);
			if(building == null)
			{
				logger.Error("{0} is not a production buildling in the world", buildingId);
				Complete();
				return;
			}

			// The drag view is created in DragViewLoaded, so it may not exist yet when the menu
			// events below arrive.
			ftueDragLoadProxy = AssetManager.Instance.LoadAssetAsync(dragAssetId, DragViewLoaded);

			// This is a super hacky way to accomplish this, but it for now works for this use case
			if(action.Owner.ActionStateMachine.CurrentState is ManageProductionBuildingAction)
			{
				// A production menu that is already open gets its colliders restricted right away.
				// Otherwise this waits for PRODUCTION_MENU_QUEUE_INITIALIZED.
				buildingMenu = WorldUI.Instance.ProductionBuildingMenu;
				HandleBuildingMenu();
			}
			else if(action.Owner.ActionStateMachine.CurrentState is ManageAnimalProductionBuildingAction)
			{
				buildingMenu = WorldUI.Instance.AnimalProductionBuildingMenu;
				HandleBuildingMenu();
			}
			else if(gs.data.Data.Opt<bool>(data, OPEN_MENU_KEY, false))
			{
				// The building menu is opened only when OPEN_MENU_KEY is true. The pushed action
				// does not take input, so only the colliders enabled for this step respond.
				buildingAction = action.GetManageBuildingAction(building);
				buildingAction.HandlesInput = false;
				action.Owner.ActionStateMachine.PushState(buildingAction, new PropertyContainer() {{"building", building}});
			}

			GlobalEventDispatcher.Subscribe("PRODUCTION_MENU_QUEUE_SUCCESS", this, true);
			GlobalEventDispatcher.Subscribe("PRODUCTION_MENU_QUEUE_INITIALIZED", this, true);
		}

		private void DragViewLoaded(AssetLoadProxy loadProxy)
        {
			// Complete() nulls the proxy. A load that finishes after the command has completed
			// therefore creates no view.
			if(ftueDragLoadProxy != null)
            {
				ftueDragView = AssetManager.Instance.Instantiate<GameObject>(dragAssetId).GetComponent<FTUEDragView>();
                ftueDragView.transform.SetParent(TalroraGameStateController.Instance.UIRootTransform, false);
                ftueDragView.Init(ItemManager.GetIconAssetKey(goodId), dialogId, dialogAnchoring, new string[] { "PRODUCTION_MENU_DRAG_BEGIN" } , new string[] { "PRODUCTION_MENU_QUEUE_FAILURE" });
            }
		}

		public override void Complete()
		{
			base.Complete();

			building = null;
			buildingMenu = null;
			buildingAction = null;

			if(ftueDragLoadProxy != null)
			{
				AssetManager.Instance.UnloadAssets(ftueDragLoadProxy.LoadId);
				ftueDragLoadProxy = null;
			}

			if(ftueDragView != null)
			{
				ftueDragView.Dispose();
				UnityEngine.Object.Destroy(ftueDragView.gameObject);
				ftueDragView = null;
			}

			GlobalEventDispatcher.Unsubscribe("PRODUCTION_MENU_QUEUE_INITIALIZED", this);
			GlobalEventDispatcher.Unsubscribe("PRODUCTION_MENU_QUEUE_SUCCESS", this);

			// Restores world colliders and input. If another action (such as the building action
			// pushed in Start) is still on top, it is completed so control returns to this action.
			if(action != null)
			{
				action.ReturnCollidersToPreviousState();
				action.HandlesInput = true;

				if(action.Owner.ActionStateMachine.CurrentState != action)
				{
					action.Owner.ActionStateMachine.CurrentState.Complete();
				}
			}
		}

		#endregion BaseCommand override

		#region Utility methods

		/// <summary>
		/// Disables every world collider, then re-enables only the menu items this step needs.
		/// </summary>
		private void HandleBuildingMenu()
		{
			action.DisableAllColliders();

			if(buildingMenu != null)
			{
				(action.Owner.ActionStateMachine.CurrentState as BaseAction).HandlesInput = false;

				if(buildingMenu is ProductionBuildingMenu)
				{
					ProductionBuildingMenu pbMenu = (ProductionBuildingMenu)buildingMenu;
					ProductionBuildingMenuGoodItem[] goodItems = pbMenu.GetGoodItems();

					if(goodItems != null)
					{
						// Only enable the colliders that we care about for this FTUE step
						foreach(ProductionBuildingMenuGoodItem goodItem in goodItems)
						{
							// Every good item stays touchable, but only the item for goodId keeps
							// dragging and touch scaling.
							goodItem.GetComponent<Collider>().enabled = true;

							if(pbMenu.GetGoodItem(goodId) != goodItem) // If this is not the target good item then it should not be draggable or scalable
							{
								goodItem.DragDropItem.interactable = false;
								goodItem.DragDropItem.scaleUpOnTouch = false;
							}
						}
					}
				}
				else if(buildingMenu is AnimalProductionBuildingMenu)
				{
					// This logic assumes the AnimalProductionItem has one collider in it's heirarchy to turn on!
					(buildingMenu as AnimalProductionBuildingMenu).IngredientItem.GetComponentInChildren<Collider>().enabled = true;
				}
			}
		}

		#endregion Utility methods

		#region IEventHandler

		public void HandleEvent(string eventType, object eventData)
		{
			switch(eventType)
			{
			case "PRODUCTION_MENU_QUEUE_INITIALIZED":
				// The event carries the menu that finished initializing. A menu for a different
				// building is dropped, so a later SUCCESS event skips the per-menu collider
				// handling.
				buildingMenu = (BaseBuildingMenu)eventData;

				// Make sure the building menu we just initialized is the one tied to the building on which this command instance is operating
				if(buildingMenu != null && buildingMenu.BaseBuilding == building)
				{
					HandleBuildingMenu();
				}
				else
				{
					buildingMenu = null;
				}

				break;
			case "PRODUCTION_MENU_QUEUE_SUCCESS":
				// Null when the drag asset has not finished loading.
				if(ftueDragView != null)
				{
					ftueDragView.Pause();
				}

				if(buildingMenu is ProductionBuildingMenu)
				{
					ProductionBuildingMenuGoodItem goodItem = (buildingMenu as ProductionBuildingMenu).GetGoodItem(goodId);

					if(goodItem != null)
					{
						goodItem.GetComponentInChildren<Collider>().enabled = false;
					}
				}
				else if(buildingMenu is AnimalProductionBuildingMenu)
				{
					(buildingMenu as AnimalProductionBuildingMenu).CancelDrag();
					// This logic assumes the AnimalProductionItem has one collider in it's heirarchy to turn off!
					(buildingMenu as AnimalProductionBuildingMenu).IngredientItem.GetComponentInChildren<Collider>().enabled = false;
				}

				// Blocks further world touches while the continue delay runs.
				action.DisableAllColliders();

				// Add delay and complete
				DelayedCallController.DelayCall(continueDelay, () => {
					// Runs after continueDelay, or with no delay when the key is absent.
					Complete();
				});

				break;
			}
		}

		#endregion IEventHandler
	}
}
