/*
 * Guides the player through buying and placing one building from the placeable shop, or places it
 * directly when the command is auto-run. Start reads the shop item and building ids from the
 * command data and whitelists only the shop button's collider. HandleEvent then reacts to global
 * UI events: it first narrows clicks to the chosen shop item, and once the building is placed, to
 * that building alone. AutoRun skips the UI, creates the placeable at the first free grid cell,
 * commits it and grants construction XP. ShouldExecute and ShouldExecutePreviousCommands both
 * report true only while no building with the data's building id exists.
 */
#region Using Statements

using System.Collections.Generic;

using Core;

using Talrora.GameStates.World;
using Talrora.GameStates.World.Actions;
using Talrora.Managers;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.Tracking;
using System;

#endregion

namespace Talrora.Command
{
	public class PlaceBuildingInWorldCommand : BaseCommand, IEventHandler
	{
		/// <summary>
		/// Object id of the world UI shop button, the only collider whitelisted by Start while
		/// waiting for the player to open the shop.
		/// </summary>
		private const string SHOP_BUTTON_OBJECT_ID = "worlduishopbutton";
		private const string SHOP_ITEM_ID = "shop-item-id";

		private string shopItemId;
		private string buildingId;

		/// <summary>
		/// Captured when the shop opens, from the shop entry whose id matches shopItemId.
		/// </summary>
		private UnityEngine.Transform shopItemTransform;

		#region BaseCommand override

		public override void Start()
		{
			// Subscriptions are made before any validation, so every early exit below goes through
			// Complete, whose override removes all five again.
			GlobalEventDispatcher.Subscribe("ACTION_CHANGED_EVENT", this, true);
			GlobalEventDispatcher.Subscribe("PLACEABLE_SHOP_OPENED", this, true);
			GlobalEventDispatcher.Subscribe("EDIT_PLACEABLE_MENU_OPENED", this, true);
			GlobalEventDispatcher.Subscribe("BUILDING_PLACED_IN_WORLD", this, true);
			GlobalEventDispatcher.Subscribe("BUILDING_CONSTRUCTED", this, true);

			shopItemId = gs.data.Data.Opt<string>(this.data, SHOP_ITEM_ID, null);

			if(string.IsNullOrEmpty(shopItemId))
			{
				logger.Error("Missing shop item id");
				Complete();
				return;
			}

			buildingId = gs.data.Data.Opt<string>(this.data, BUILDING_ID_KEY, null);

			if(string.IsNullOrEmpty(buildingId))
			{
				logger.Error("Missing building id");
				Complete();
				return;
			}

			// Put a whitelist on the action for the shop button
			action.WhitelistCollidersByObjectId(new List<string>() { SHOP_BUTTON_OBJECT_ID });
		}

		public override void AutoRun()
		{
			buildingId = gs.data.Data.Opt<string>(this.data, BUILDING_ID_KEY, null);

			if(string.IsNullOrEmpty(buildingId))
			{
				logger.Error("Missing building id");
				Complete();
				return;
			}

			// A building with this id already exists, so the placement was done earlier; finish
			// without creating a second one or granting XP again.
			if(BuildingManager.GetBuilding(buildingId) != null)
			{
				Complete();
				return;
			}

			shopItemId = gs.data.Data.Opt<string>(this.data, SHOP_ITEM_ID, null);

			if(string.IsNullOrEmpty(shopItemId))
			{
				logger.Error("Missing shop item id");
				Complete();
				return;
			}

			// Construct and place building
			ShopItemDef shopItemDef = ShopManager.GetShopItemDef(shopItemId);

			if(shopItemDef == null)
			{
				logger.Error("Missing shop item for item id {0}", shopItemId);
				Complete();
				return;
			}

			// The shop item only links to a building id, which is resolved here to the placeable
			// definition used to create the object.
			PlaceableDef placeableDef = PlaceableManager.GetPlaceableDefFromBuildingId(shopItemDef.BuildingId);

			if(placeableDef == null)
			{
				logger.Error("Missing placeable def {0}", shopItemDef.BuildingId);
				Complete();
				return;
			}

			Placeable placeable;
			PlaceableModel placeableModel;

			PlaceableManager.CreatePlaceable(placeableDef, out placeable, out placeableModel);

			if(placeable == null)
			{
				logger.Error("Placeable could not be created {0}.", placeableDef.Id);
				Complete();
				return;
			}

			// Find first available place for the placeable
			Grid currentGrid = null;
			int newCellIndex = -1;

			// currentGrid must hold a value before Init receives it; the real grid and cell index
			// are then written through the out parameters of GetFirstAvailableGridPosition.
			placeable.Init(placeableModel, currentGrid);

			if(!WorldManager.CurrentWorld.GetFirstAvailableGridPosition(placeable, out currentGrid, out newCellIndex))
			{
				logger.Error("There is nowwhere to place this placeable {0}.", placeableDef.Id);
				Complete();
				return;
			}

			// Place!
			placeable.Editing = true;
			placeable.ParentGrid = currentGrid;
			placeable.AnchorCellIndex = newCellIndex;
			// The world position is snapped from the grid and anchor cell just assigned, so both
			// must be set before this line.
			placeable.CachedTransform.position = placeable.ParentGrid.GetSnappedPlaceablePosition(placeable);

			// ConfirmEdit must succeed for the placement to count; on failure the command ends
			// before the state change, XP or tracking.
			if(!placeable.ConfirmEdit())
			{
				logger.Error("Cannot confirm editing for placeable {0}.", placeableDef.Id);
				Complete();
				return;
			}

			placeable.Building.Model.BuildingState = BaseBuildingModel.BuildingStates.Idling;

			// Give them that xp!
			BuildingDef buildingDef = BuildingManager.GetBuildingDef(placeable.Building.Id);
			if (buildingDef != null)
			{
				// XP and the three tracking counters are applied only when a building def exists;
				// each counter rises by 1, under a general path, a path with the def's GroupId and
				// a path with its Id.
				PlayerModel.Instance.AddXp(buildingDef.ConstructionXpGranted).Apply();

				ActionTracker.Track(ActionTracker.ConstructPath("buildings", "constructed"), 1);
				ActionTracker.Track(ActionTracker.ConstructPath("buildings", buildingDef.GroupId, "constructed"), 1);
				ActionTracker.Track(ActionTracker.ConstructPath("buildings", buildingDef.Id, "constructed"), 1);
			}

			Complete();
		}

		public override bool ShouldExecutePreviousCommands()
		{
			// Uses the same test as ShouldExecute, so the answer depends only on whether the
			// building exists yet.
			return ShouldExecute();
		}

        public override bool ShouldExecute()
        {
			// buildingId is re-read here so the check does not depend on Start or AutoRun having
			// set the field first.
			buildingId = gs.data.Data.Opt<string>(this.data, BUILDING_ID_KEY, null);

			return BuildingManager.GetBuilding(buildingId) == null;
        }

		public override void Complete()
		{
			GlobalEventDispatcher.Unsubscribe("ACTION_CHANGED_EVENT", this);
			GlobalEventDispatcher.Unsubscribe("PLACEABLE_SHOP_OPENED", this);
			GlobalEventDispatcher.Unsubscribe("EDIT_PLACEABLE_MENU_OPENED", this);
			GlobalEventDispatcher.Unsubscribe("BUILDING_PLACED_IN_WORLD", this);
			GlobalEventDispatcher.Unsubscribe("BUILDING_CONSTRUCTED", this);

			base.Complete();
		}

		#endregion BaseCommand override

		#region IEventHandler

		public void HandleEvent(string eventId, object eventData)
		{
			switch (eventId)
			{
			case "ACTION_CHANGED_EVENT":
				// If the add placeable action is starting then make sure the player cannot move the camera
				if(eventData is AddPlaceableAction)
				{
					// Cast to BaseAction to reach HandlesInput; with it off, the add action
					// ignores player input.
					BaseAction addAction = eventData as BaseAction;
					addAction.HandlesInput = false;
				}
				else if(eventData is EditPlaceableAction) // This is to prevent clicking on the placeable after it is placed
				{
					(eventData as EditPlaceableAction).HandleClick = false;
				}
				break;
			case "PLACEABLE_SHOP_OPENED":
				// The shop must be open and list the chosen item; otherwise the command ends here,
				// and return skips the break.
				PlaceableShop shop = WorldUI.Instance.PlaceableShop;

				if(shop == null)
				{
					logger.Error("Placeable shop is not open");
					Complete();
					return;
				}

				PlaceableShopItem placeableShopItem = shop.GetShopItemById(shopItemId);

				if(placeableShopItem == null)
				{
					logger.Error(string.Format("Shop item {0} is not valid", shopItemId));
					Complete();
					return;
				}

				shopItemTransform = placeableShopItem.transform;

				// Put a whitelist on the action for the shop items
				action.WhitelistCollidersByShopItemId(new string[] { shopItemId });

				break;
			case "EDIT_PLACEABLE_MENU_OPENED":
				// Without a cancel button the player cannot back out of the placement menu.
				WorldUI.Instance.EditPlaceableMenu.DisableCancelButton();
				break;
			case "BUILDING_PLACED_IN_WORLD":
				// Close placeable shop to remove xface
				WorldUI.Instance.ClosePlaceableShop(false);

				// Remove whitelist on the action
				action.WhitelistCollidersByObjectId(null);

				// The as cast gives a string, so == compares text; non-string data becomes null,
				// which never matches because Start required a non-empty buildingId.
				if(eventData as string == buildingId)
				{
					// Only allow the placed building to be clickable
					action.WhitelistCollidersByBuildingId(new string[] { buildingId });
				}

				break;
			}
		}

		/// <summary>
		/// Shows the bouncing arrow over shop item.
		/// </summary>
		private void ShowBouncingArrowOverShopItem()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            UIWidget shopItemWidget = shopItemTransform.GetComponent<UIWidget>();

            gs.data.Data.Set(data, "targetTransform", shopItemTransform);
            gs.data.Data.Set(data, "isTargetUIObject", true);
            gs.data.Data.Set(data, "offset", new UnityEngine.Vector3(shopItemWidget.width / 2f, 100, 0));
            gs.data.Data.Set(data, "facingDirection", Talrora.UI.UIBouncingArrow.FacingDirections.S);
            gs.data.Data.Set(data, "bounceDistance", new UnityEngine.Vector2(0, 10));
            gs.data.Data.Set(data, "bouncePeriod", 1f);

            Talrora.Managers.UIBouncingArrowManager.Create(data);
        }

        #endregion IEventHandler
    }
}
