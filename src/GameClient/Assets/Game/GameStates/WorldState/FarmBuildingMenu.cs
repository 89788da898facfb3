/*
 * Drives the context menu of a farm building in one of two states. In the planting state, Init
 * fills goods slots from the building's harvestable goods and shows active, locked or hidden slots
 * according to the player's level. In the harvesting state, it wires the harvest tool's drag
 * event. Drag starts are forwarded through the public Action fields to whoever listens, and
 * tooltips explain each good or its level requirement. Hide calls Dispose first and then plays the
 * outgoing transition, so drags and the dragged copy are cleaned up before the menu animates away.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Core;
using gs.log;
using Talrora;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.GameStates;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.NGUI;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.UI.Tooltips;
using Talrora.Utils;

namespace Talrora.GameStates.World
{
	public class FarmBuildingMenu : MonoBehaviour
	{
		public const string ASSET_ID = "FarmBuildingUI";
		public const string STATE_PLANTING = "Planting";
		public const string STATE_HARVESTING = "Harvesting";

		/// <summary>
		/// Indexed by the number of goods minus one, clamped, so one good selects OneItem and five
		/// select ThreePlus.
		/// </summary>
		public static readonly string[] BANNER_UI_STATES = new string[] { "OneItem", "TwoItems", "ThreePlus" };

		public UIPanel HarvestableItemsPanel
		{
			get
			{
				return harvestableItemsPanel;
			}
		}

		public SGNUIDragDropItem HarvestTool
		{
			get
			{
				return harvestTool;
			}
		}

		[SerializeField]
		[Header("UI Variables")]
		private UIGrid harvestableItemsGrid;

		[SerializeField]
		private UIStateController uiStateController;

		[SerializeField]
		private SGNUIDragDropItem harvestTool;

		UIPanel harvestableItemsPanel;
		FarmBuilding building;
		/// <summary>
		/// Eight slots, filled in grid-child order in the planting state. In the harvesting state
		/// it stays null, which GetMenuGoodItem checks for.
		/// </summary>
		FarmBuildingMenuGoodItem[] harvestableGoodsItems;

		public Action <FarmBuildingMenuGoodItem> HarvestableItemDraggedEvent;
		public Action<SGNUIDragDropItem> HarvestToolDraggedEvent;

		[SerializeField]
		Talrora.UI.MenuTransition menuTransition;

		[SerializeField]
		protected SelectedBuildingCircle selectedBuildingCircle;

		[SerializeField]
		private UIContentSizeFitter contentSizeFitter;

		[SerializeField]
		[Tooltip("The state controller that sets the size of the banner")]
		private UIStateController bannerUIController;

		[SerializeField]
		protected TMPro.TextMeshPro buildingNameAndTierLabel;

		[SerializeField]
		private BuildingBonusButton buildingBonusButton;

		/// <summary>
		/// The copy that is currently being dragged out of a goods slot, destroyed in Dispose.
		/// </summary>
		GameObject currentHarvestableDragGO;

		public void Init(FarmBuilding building, string menuState)
		{
			this.building = building;
			harvestableItemsPanel = NGUITools.FindInParents<UIPanel>(harvestableItemsGrid.gameObject);
			
			if (menuTransition == null)
			{
				// Adds a transition component when none is assigned, so TransitionIn always has
				// one to call.
				menuTransition = NGUITools.AddMissingComponent<Talrora.UI.MenuTransition>(gameObject);
			}

			menuTransition.TransitionIn(null);
			
			uiStateController.ChangeState(menuState);
			// Resets the banner to the one-item size; the planting path then sets it from the
			// goods count.
			bannerUIController.ChangeState(BANNER_UI_STATES[0]);

			if (menuState == STATE_PLANTING)
			{
				harvestableGoodsItems = new FarmBuildingMenuGoodItem[8];
				InitHarvestableGoods();
			}
			else
			{
				InitHarvestTool();
			}

			if (selectedBuildingCircle != null)
			{
				selectedBuildingCircle.Building = building;
			}

			if (buildingNameAndTierLabel != null)
			{
				buildingNameAndTierLabel.gameObject.SetActive(true);
				BuildingDef def = BuildingManager.GetBuildingDef(building.Model.BuildingDefId);
				buildingNameAndTierLabel.text = LocalizationUtils.Get(def.DisplayNameId);
			}
			
			if (buildingBonusButton != null)
			{
				buildingBonusButton.Init(building.Id);
			}
		}

		/// <summary>
		/// onComplete runs after the transition out, or at once when there is no transition.
		/// </summary>
		public void Hide(Action onComplete)
		{
			Dispose();

			if(menuTransition != null)
			{
				menuTransition.TransitionOut(onComplete);
			}
			else if(onComplete != null)
			{
				onComplete();
			}
		}

		public void Dispose()
		{
			// Safe in the planting state too, where the handler was never added, because removing
			// an absent handler does nothing.
			harvestTool.DragDropStartedEvent -= OnHarvestToolDragStarted;
			harvestTool.StopDragging(harvestTool.gameObject);

			if(currentHarvestableDragGO != null)
			{
				Destroy(currentHarvestableDragGO);
				currentHarvestableDragGO = null;
			}

			if (selectedBuildingCircle != null)
			{
				selectedBuildingCircle.Building = null;
			}

			if (buildingBonusButton != null)
			{
				buildingBonusButton.Dispose();
			}
		}
			
		private void InitHarvestableGoods ()
		{
			int index = 0;
			// Each grid child needs a FarmBuildingMenuGoodItem, a TooltipReceiver and an
			// SGNUIDragDropItem. The slot index follows the child order.
			foreach (Transform t in harvestableItemsGrid.transform)
			{
				FarmBuildingMenuGoodItem goodItem = t.GetComponent<FarmBuildingMenuGoodItem> ();
				goodItem.DragDropItem.DragDropStartedEvent += OnHarvestableItemDragStarted;
				goodItem.gameObject.SetActive(false);
				harvestableGoodsItems [index] = goodItem;

				TooltipReceiver tooltipReceiver = goodItem.GetComponent<TooltipReceiver> ();
				tooltipReceiver.Init ();
				tooltipReceiver.ShowTooltipEvent += ShowHarvestableToolTip;
				
				SGNUIDragDropItem dragDropItem = t.GetComponent<SGNUIDragDropItem>();
				// Dragging produces a copy while the slot stays in place;
				// OnHarvestableItemDragStarted later strips the clone suffix from the copy's name.
				dragDropItem.cloneOnDrag = true;

				index++;
			}



			List<string> goodsIconAssetIds = new List<string>();
			List<GoodsDef> goodsDefsUnlocked = new List<GoodsDef> ();
			FarmBuildingModel farmBuildingModel = building.Model as FarmBuildingModel;

			//add the goods' assetIds that can be harvested from our farming building
			for (int i = 0; i < farmBuildingModel.HarvestableGoodsIds.Count; i++)
			{
				GoodsDef goodsDef = GoodsManager.GetGoodsDef (farmBuildingModel.HarvestableGoodsIds [i]);
				
				if (goodsDef == null)
					continue;
				
				goodsDefsUnlocked.Add (goodsDef);
				goodsIconAssetIds.Add (goodsDef.IconAssetId);
			}

			int lastActiveIndex = -1;
			//for each harvestable goods slot, show the goods icon that corresponds to this building and disable all the others
			for (int i = 0; i < harvestableGoodsItems.Length; i++)
			{
				harvestableGoodsItems [i].gameObject.SetActive (false);
				harvestableGoodsItems [i].enabled = false;

				if (i >= goodsIconAssetIds.Count)
				{
					continue;
				}

				// With required levels 1, 3, 5 and 7 and a player at level 4, slots 0 and 1 are
				// active and lastActiveIndex becomes 1. Slot 2 is shown locked because 2 − 1
				// equals 1, and slot 3 is hidden.
				bool playerMeetsLevelReq = goodsDefsUnlocked [i].RequiredAccountLevel <= PlayerModel.Instance.Level;

				if (playerMeetsLevelReq)
				{
					harvestableGoodsItems[i].Init (goodsDefsUnlocked [i].Id, FarmBuildingMenuGoodItem.UI_STATE_ACTIVE);
					lastActiveIndex = i;
					harvestableGoodsItems [i].gameObject.SetActive (true);
					harvestableGoodsItems [i].enabled = true;
					harvestableGoodsItems [i].DragDropItem.interactable = true;
					harvestableGoodsItems [i].DragDropItem.scaleUpOnTouch = true;
					harvestableGoodsItems [i].AsyncTexture.TextureAssetId = goodsIconAssetIds [i];
				}
				else if (i - 1 == lastActiveIndex) //ensure that only 1 locked icon is present at any given time
				{
					harvestableGoodsItems [i].Init (goodsDefsUnlocked [i].Id, FarmBuildingMenuGoodItem.UI_STATE_LOCKED);
					harvestableGoodsItems [i].gameObject.SetActive (true);
					harvestableGoodsItems [i].enabled = false;
					harvestableGoodsItems [i].DragDropItem.interactable = false;
					harvestableGoodsItems [i].DragDropItem.scaleUpOnTouch = false;
					harvestableGoodsItems [i].AsyncTexture.TextureAssetId = goodsIconAssetIds [i];
				}
				else
				{
					harvestableGoodsItems [i].gameObject.SetActive (false);
				}

			}
			
			// Uses the raw id count rather than the number of slots shown: two ids select
			// TwoItems, and zero ids clamp to OneItem.
			bannerUIController.ChangeState (
				BANNER_UI_STATES[Mathf.Clamp (farmBuildingModel.HarvestableGoodsIds.Count - 1, 0, BANNER_UI_STATES.Length - 1)]);

			harvestableItemsGrid.Reposition ();
			// Run after the grid repositions so the fitter sizes itself to the new layout.
			contentSizeFitter.Update ();
		}

		private void InitHarvestTool()
		{
			harvestTool.DragDropStartedEvent += OnHarvestToolDragStarted;
		}

		void OnHarvestableItemDragStarted (GameObject dragDropObject)
		{
			if (HarvestableItemDraggedEvent != null)
			{
				HarvestableItemDraggedEvent( dragDropObject.GetComponent<FarmBuildingMenuGoodItem>() );
			}
			
			// Removing "(Clone)" makes the copy's name match its source slot, which
			// GetHarvestableGoodArrayIndex compares by name.
			dragDropObject.name = dragDropObject.name.Replace("(Clone)", string.Empty);
			
			currentHarvestableDragGO = dragDropObject;

			ShowHarvestableToolTip(dragDropObject);
		}

		void OnHarvestToolDragStarted (GameObject dragDropObject)
		{
			if (HarvestToolDraggedEvent != null)
			{
				HarvestToolDraggedEvent(harvestTool);
			}
		}
		
		/// <summary>
		/// A good above the player's level gets a header-and-body tooltip on the right that names
		/// the required level; otherwise the harvestable tooltip opens on the left.
		/// </summary>
		void ShowHarvestableToolTip (GameObject tooltipTarget)
		{
			//grab the goodId from the graph using this item's index in the grid
			int arrayIndex = GetHarvestableGoodArrayIndex (tooltipTarget);
			// The slot index found by name is used directly as an index into the model's id list.
			string goodId = (building.Model as FarmBuildingModel).HarvestableGoodsIds [arrayIndex];
			GoodsDef goodsDef = GoodsManager.GetGoodsDef (goodId);
			PropertyContainer tooltipData = new PropertyContainer ();
			tooltipData.Add ("good_id", goodId);

			if (goodsDef.RequiredAccountLevel > PlayerModel.Instance.Level)
			{
				Dictionary<string, string> bodyLocReplacements = new Dictionary<string, string>
				{
					{ "{ACCOUNT_LEVEL}", LocalizationUtils.Get(goodsDef.RequiredAccountLevel.ToString())}
				};
				tooltipData.Add ("header_loc_id", goodsDef.DisplayNameId);
				tooltipData.Add ("body_loc_id", "dialog-building-must-be-level");
				tooltipData.Add ("body_loc_replacements", bodyLocReplacements);
				TooltipManager.ShowTooltip (TooltipManager.TooltipType.HEADER_BODY, TooltipManager.TooltipShowSide.RIGHT,
					tooltipTarget.transform, tooltipData);
			}
			else
			{
				TooltipManager.ShowTooltip (TooltipManager.TooltipType.HARVESTABLE, TooltipManager.TooltipShowSide.LEFT,
					tooltipTarget.transform, tooltipData);
			}
		}

		/// <summary>
		/// Locks every slot except the given one; Lock itself leaves inactive slots alone.
		/// </summary>
		public void WhitelistMenuItem (FarmBuildingMenuGoodItem whitelistItem)
		{
			foreach (var goodsUI in harvestableGoodsItems)
			{
				if (goodsUI != whitelistItem)
				{
					goodsUI.Lock();
				}
			}
		}

		/// <summary>
		/// Matches by GameObject name, so a renamed drag copy resolves to its source slot. When
		/// nothing matches, it returns 0, the first slot.
		/// </summary>
		int GetHarvestableGoodArrayIndex (GameObject goodGO)
		{
			for (int i = 0; i < harvestableGoodsItems.Length; i++)
			{
				if (harvestableGoodsItems [i].gameObject.name == goodGO.name)
				{
					return i;
				}
			}

			return 0;
		}

		/// <summary>
		/// Returns null when there are no planting slots or when no slot holds that good.
		/// </summary>
		public FarmBuildingMenuGoodItem GetMenuGoodItem (string goodId)
		{
			if (harvestableGoodsItems == null)
			{
				return null;
			}

			for (int i = 0; i < harvestableGoodsItems.Length; i++)
			{
				if (harvestableGoodsItems[i].GoodId == goodId)
				{
					return harvestableGoodsItems[i];
				}
			}

			return null;
		}
	}
}
