/*
 * Runs the fishing screen's UI for one FishingAction. Init must come first: it fits the fishing
 * camera to the game view, builds one tool element per fishing-tool item definition, and
 * subscribes to four global fishing events, inventory changes and the back button. HandleEvent
 * then switches tool colliders on tool select and deselect, and adds or removes fish markers that
 * follow CatchableViews. Fishing-tool inventory changes refresh every tool element. Dispose undoes
 * each subscription, destroys the tools and the markers still listed, and hides the object. The
 * exit button or back button completes the FishingAction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Core;
using Talrora.DataModel;
using Talrora.DataModel.Fishing;
using Talrora.GameStates.World.Actions;
using Talrora.Managers;
using Talrora.UI;
using Talrora.UI.Popup;
using UnityEngine;
using Talrora.Utils;

namespace Talrora.GameStates.World.Fishing
{
	/// <summary>
	/// Handles user input and updates UI widgets appropriately while the player is fishing.
	/// </summary>
	public class FishingUI : MonoBehaviour, IEventHandler
	{
		public const string ASSET_ID = "FishingUI";

	    //-------------------------------------------
	    // Inspector fields
	    //--------------------------------------------
        #pragma warning disable 0649

		[SerializeField]
        private UIWidget gameView;

		[SerializeField]
		private UIPanel markerParent;

		[SerializeField]
		private UILayout toolLayout;
		
		[SerializeField]
		private FishingToolElement fishingToolTemplate;

		[SerializeField]
		private RevealedFishMarker fishMarkerTemplate;

		[SerializeField]
		private Transform tweenItemToTransform;

		/// <summary>
		/// These three are set by Init and cleared by Dispose, so HandleEvent, UpdateView and the
		/// marker methods assume Init has run.
		/// </summary>
		private FishingAction fishingAction;
		private FishingToolElement[] fishingTools;
		private List<RevealedFishMarker> fishMarkers;

        #pragma warning restore 0649

	    //-------------------------------------------

	    /// <summary>
		/// Initializes the UI for the specified FishingAction.
		/// </summary>
		public void Init(FishingAction fishingAction)
		{
            gameObject.SetActive(true);

            this.fishingAction = fishingAction;
            // A fresh list per Init gives CreateFishMarker and DestroyFishMarker somewhere to
            // record markers; Dispose nulls it again.
            fishMarkers = new List<RevealedFishMarker>();

			// The fishing camera's viewport is fitted to gameView's bounds, so the 3D fishing
			// scene draws inside that widget's area.
			Core.WidgetUtils.SetCameraViewportToWidgetBounds(gameView, fishingAction.FishingView3D.FishingCamera);

			// Set up the a tool layout to automatically rearrange the tool elements
			toolLayout.sorting = UILayout.Sorting.Custom;
			// The custom sort orders elements by the tool's LevelReq, so array order does not
			// decide on-screen order.
			toolLayout.onCustomSort = OnToolElementSort;

			ItemDef[] itemDefs = ItemManager.GetItemDefs(ItemDef.ItemType.FishingTool).ToArray();
			fishingTools = new FishingToolElement[itemDefs.Length];
			for(int i=0; i < itemDefs.Length; i++)
			{
				FishingToolElement fishingTool = Instantiate(fishingToolTemplate) as FishingToolElement;
				fishingTool.Init((FishingToolDef)itemDefs[i]);
				// Passing false to SetParent keeps local rather than world values, and the local
				// position and rotation are then reset so the layout starts each clone from the
				// origin.
				fishingTool.transform.SetParent(toolLayout.transform, false);
				fishingTool.gameObject.SetActive(true);
				fishingTool.transform.localPosition = Vector3.zero;
				fishingTool.transform.rotation = Quaternion.identity;

				fishingTools[i] = fishingTool;
			}
            // Templates are hidden only after cloning; each clone was activated explicitly in the
            // loop, so hiding them does not hide the clones.
            fishingToolTemplate.gameObject.SetActive(false);
            fishMarkerTemplate.gameObject.SetActive(false);

            // Reposition runs once all clones are parented, so the level-requirement sort covers
            // every tool.
            toolLayout.Reposition();

            GlobalEventDispatcher.Subscribe("FISH_TOOL_SELECTED_EVENT", this, true);
			GlobalEventDispatcher.Subscribe("FISH_TOOL_DESELECTED_EVENT", this, true);
			GlobalEventDispatcher.Subscribe("FISH_CREATE_MARKER", this, true);
			GlobalEventDispatcher.Subscribe("FISH_DESTROY_MARKER", this, true);

			InventoryManager.OnInventoryModified += OnInventoryModified;

			InputManager.Instance.BackButtonPressed += OnBackButtonPressed;
        }

        void UpdateView()
        {
			foreach(FishingToolElement tool in fishingTools)
			{
				tool.UpdateView();
			}
        }

		public void Dispose()
		{
            // Subscriptions go first so no event or inventory callback reaches tools or markers
            // while they are being destroyed.
            InputManager.Instance.BackButtonPressed -= OnBackButtonPressed;

			InventoryManager.OnInventoryModified -= OnInventoryModified;
	
			GlobalEventDispatcher.Unsubscribe("FISH_DESTROY_MARKER", this);
			GlobalEventDispatcher.Unsubscribe("FISH_CREATE_MARKER", this);
			GlobalEventDispatcher.Unsubscribe("FISH_TOOL_DESELECTED_EVENT", this);
			GlobalEventDispatcher.Unsubscribe("FISH_TOOL_SELECTED_EVENT", this);

			// The null checks make a repeated Dispose, or one before Init, skip the destroy loops.
			if(fishingTools != null)
			{
				foreach(FishingToolElement tool in fishingTools)
				{
					tool.Dispose();
					Destroy(tool.gameObject);
				}
				fishingTools = null;
			}

            // Only markers still in the list are destroyed here; markers already removed by
            // DestroyFishMarker are left to their outro callback.
            if(fishMarkers != null)
            {
                foreach(RevealedFishMarker marker in fishMarkers)
                {
                    marker.Dispose();
                    Destroy(marker.gameObject);
                }
                fishMarkers.Clear();
                fishMarkers = null;
            }

			this.fishingAction = null;
            gameObject.SetActive(false);
		}

        /// <summary>
        /// Markers are matched to their CatchableView by reference, so a repeated create event for
        /// the same catchable returns the existing marker instead of adding a second one.
        /// </summary>
        private RevealedFishMarker CreateFishMarker(CatchableView catchable)
        {
		    //Don't create the same fish marker twice!
		    foreach(RevealedFishMarker existingMarker in fishMarkers)
		    {
		        if(existingMarker.TrackedTarget == catchable)
		        {
		            return existingMarker;
		        }
		    }
		
            RevealedFishMarker fishMarker = Instantiate(fishMarkerTemplate) as RevealedFishMarker;
            fishMarker.transform.SetParent(markerParent.transform, false);
            fishMarker.Init(catchable, fishingAction.FishingView3D.FishingCamera);

            fishMarkers.Add(fishMarker);
            return fishMarker;
		}

		/// <summary>
		/// If no marker tracks the catchable this does nothing. Otherwise the marker leaves the
		/// list at once, so a repeated destroy event finds nothing. Its GameObject lives on until
		/// the outro animation completes.
		/// </summary>
		private void DestroyFishMarker(CatchableView catchable)
		{
            RevealedFishMarker markerToDestroy = null;
            foreach(RevealedFishMarker existingMarker in fishMarkers)
            {
                if(existingMarker.TrackedTarget == catchable)
                {
                    markerToDestroy = existingMarker;
                    break;
                }
            }

            if (markerToDestroy != null)
            {
                fishMarkers.Remove(markerToDestroy);

                // The callback disposes and destroys the marker only after the outro finishes, so
                // the marker keeps its target for the outro's length.
                markerToDestroy.PlayAnimOutro(()=> {
                    markerToDestroy.Dispose();
                    Destroy(markerToDestroy.gameObject);
                });
            }
		}

		public void HandleEvent(string eventType, object eventData)
		{
			switch (eventType)
			{
				case "FISH_TOOL_SELECTED_EVENT":
				case "FISH_TOOL_DESELECTED_EVENT":
					// Deselect turns every tool's colliders on and select turns them all off, so
					// while a tool is selected no tool element takes collider input.
					bool collidersEnabled = (eventType == "FISH_TOOL_DESELECTED_EVENT");
					foreach(FishingToolElement tool in fishingTools)
					{
						tool.SetCollidersEnabled(collidersEnabled);
					}
					break;
				case "FISH_CREATE_MARKER":
				    // The event data is cast directly, so a payload that is not a CatchableView
				    // throws InvalidCastException.
				    CatchableView catchableC = (CatchableView)eventData;
					CreateFishMarker(catchableC);
					break;
				case "FISH_DESTROY_MARKER":
				    CatchableView catchableD = (CatchableView)eventData;
					DestroyFishMarker(catchableD);
					break;
			}
		}

		private void OnInventoryModified(ItemDef.ItemType itemType, string itemId, long itemQuantity, ItemDeltaContext context)
		{
			// Only fishing-tool changes refresh the tools; the item id, quantity and context are
			// ignored.
			if(itemType == ItemDef.ItemType.FishingTool)
			{
				UpdateView();
			}
		}

		public void OnExitPressed()
		{
            // The back-button handler is removed before Complete, so a further back press does not
            // call Complete again on this action.
            InputManager.Instance.BackButtonPressed -= OnBackButtonPressed;
            fishingAction.Complete();
		}

        public void OnFeedingMenuButtonClicked()
        {
            fishingAction.OpenFeedingMenu();
        }

		private int OnToolElementSort(Transform a, Transform b)
		{
			FishingToolElement aElement = a.GetComponent<FishingToolElement>();
			FishingToolElement bElement = b.GetComponent<FishingToolElement>();
			// Ascending comparison: a tool needing level 5 sorts before one needing level 10;
			// equal requirements compare as 0.
			return aElement.FishingToolDef.LevelReq.CompareTo(bElement.FishingToolDef.LevelReq);
		}

		public Transform TweenItemToTranform
		{
			get
			{
				return tweenItemToTransform;
			}
		}

		public void OnHowToFishButtonPressed()
		{
			// Queues a generic one-button popup whose title, body and button text are localized
			// from fixed keys.
			PopupManager.Queue.Push("generic", null, null, new PropertyContainer(
				"numButtons", 1,
				"titleText", LocalizationUtils.Get("fishing-howtoplay-title"),
				"bodyText", LocalizationUtils.Get("fishing-howtoplay-body"),
				"button1Text", LocalizationUtils.Get("ok"),
				"button1Style", GenericPopup.ButtonStyle.Neutral
			));
		}

        private void OnBackButtonPressed(object sender, System.EventArgs e)
        {
            OnExitPressed();
        }
	}
}
