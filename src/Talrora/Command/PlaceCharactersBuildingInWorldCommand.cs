/*
 * Starts a guided placement of a character's building. Start checks the shop item, building,
 * marker and character ids, points a bouncing arrow at the shop button, enables world input on the
 * action and then completes at once, leaving the placement to the player. AutoRun instead builds
 * and places the building itself at the first free grid cell, grants construction XP, and records
 * the marker id on the character. ShouldExecute and ShouldExecutePreviousCommands return true only
 * while no building with the data's building id exists.
 */
#region Using Definitions

using System.Collections.Generic;

using Core;

using Talrora.GameStates.World;
using Talrora.GameStates.World.Actions;
using Talrora.Managers;
using Talrora.Characters;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.Tracking;

#endregion

namespace Talrora.Command
{
	public class PlaceCharactersBuildingInWorldCommand : BaseCommand
	{
		private const string SHOP_BUTTON_OBJECT_ID = "worlduishopbutton";
		private const string SHOP_ITEM_ID = "shop-item-id";
		/// <summary>
		/// Data key for the marker id that AutoRun stores on the character model.
		/// </summary>
		private const string MARKER_ID = "marker-id";

		private string characterId;
		private string shopItemId;
		private string buildingId;
		private string markerId;

		/// <summary>
		/// Resolved from the character id; Start ends the command when no character is found.
		/// </summary>
		private Character character;

		#region BaseCommand override

		public override void Start()
		{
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

			markerId = gs.data.Data.Opt<string>(this.data, MARKER_ID, null);

			if(string.IsNullOrEmpty(markerId))
			{
				logger.Error("Missing marker id");
				Complete();
				return;
			}
				
			characterId = gs.data.Data.Opt<string>(this.data, CHARACTER_ID_KEY, null);

			if(string.IsNullOrEmpty(characterId))
			{
				logger.Error("Missing character id");
				Complete();
				return;
			}

			// A missing character is an error here, whereas AutoRun silently skips the marker step
			// in that case.
			character = CharacterManager.GetCharacter(characterId);

			if(character == null)
			{
				logger.Error("Unable to locate character " + characterId);
				Complete();
				return;
			}

			// Show the attention arrow over the shop button in the market
			UnityEngine.GameObject shopButton = ObjectIdManager.FindGameObjectByObjectId(SHOP_BUTTON_OBJECT_ID);

			// When the button is not found, no arrow is shown, but the input flags are still set
			// and the command still completes.
			if(shopButton != null)
			{
				// Allow some of these properties to be overriden via data blob
				Dictionary<string, object> bouncingArrowData = new Dictionary<string, object>(data);

				if(!bouncingArrowData.ContainsKey("arrow-position-offset"))
				{
					gs.data.Data.Set(bouncingArrowData, "arrow-position-offset", "160x160y0z");
				}

				if(!bouncingArrowData.ContainsKey("arrow-facing-direction"))
				{
					gs.data.Data.Set(bouncingArrowData, "arrow-facing-direction", "SW");
				}

				if(!bouncingArrowData.ContainsKey("bounce-distance"))
				{
					gs.data.Data.Set(bouncingArrowData, "bounce-distance", "0x15y");
				}

				if(!bouncingArrowData.ContainsKey("bounce-period"))
				{
					gs.data.Data.Set(bouncingArrowData, "bounce-period", 0.5f);
				}

				// Set without a ContainsKey check, so it is always true, overriding any value
				// given in the data.
				gs.data.Data.Set(bouncingArrowData, "destroy-on-any-click", true);

				// Create the bouncing arrow over the target placeable, need to do this before we disable other input
				ShowBouncingArrowCommand.CreateArrowFromCommandData(bouncingArrowData, shopButton.transform, true);
			}

			// The action's drag, zoom, building and placeable selection handling are switched on
			// before the command completes.
			action.HandlesWorldDrag = true;
			action.HandlesInput = true;
			action.HandlesBuildingSelection = true;
			action.HandlesWorldZoom = true;
			action.HandlesInput = true;
			action.HandlesPlaceableSelection = true;

			Complete();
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

			// An existing building means placement already happened, so nothing is created and no
			// XP is granted again.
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

			// Init gets the null grid; the real grid and cell come back through the out parameters
			// of the search below.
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
			placeable.CachedTransform.position = placeable.ParentGrid.GetSnappedPlaceablePosition(placeable);

			// On failure the command ends before the state change, XP and marker steps.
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
				// Each successful placement adds the def's ConstructionXpGranted and bumps three
				// counters by 1: all buildings, the def's group and the def itself.
				PlayerModel.Instance.AddXp(buildingDef.ConstructionXpGranted).Apply();

				ActionTracker.Track(ActionTracker.ConstructPath("buildings", "constructed"), 1);
				ActionTracker.Track(ActionTracker.ConstructPath("buildings", buildingDef.GroupId, "constructed"), 1);
				ActionTracker.Track(ActionTracker.ConstructPath("buildings", buildingDef.Id, "constructed"), 1);
			}

			markerId = gs.data.Data.Opt<string>(this.data, MARKER_ID, null);
			characterId = gs.data.Data.Opt<string>(this.data, CHARACTER_ID_KEY, null);

			character = CharacterManager.GetCharacter(characterId);

			// The marker is stored only when both the character and a non-empty marker id are
			// available; missing values are not logged here.
			if(character != null && !string.IsNullOrEmpty(markerId))
			{
				character.CharacterModel.MarkerId = markerId;
			}

			Complete();
		}

		public override void Complete()
		{
			base.Complete();
		}

		public override bool ShouldExecutePreviousCommands()
        {
			return this.ShouldExecute();
        }

        public override bool ShouldExecute()
        {
			buildingId = gs.data.Data.Opt<string>(this.data, BUILDING_ID_KEY, null);

			// True while the building is absent, for example on a first run; after AutoRun places
			// it, this returns false.
			return BuildingManager.GetBuilding(buildingId) == null;
        }

		#endregion BaseCommand override
	}
}
