/*
 * Drives the pop-up menu for a production building. It shows the goods the building can make, and
 * the player drags one onto a drop area to queue it in a row of production slots. Init builds
 * pools of hidden good items and queue slots. EnableMenu hooks the building's OnGoodProduced event
 * and defers InitProducableGoods to the end of the frame; that method takes items from the pool
 * for DisplayedGoods and lays out the slots through UpdateQueue. A drag ends in TryPlaceInQueue,
 * which reacts to the building's QueueGood result. Produced goods refresh the queue, collect the
 * good and slide the icons along. OnMenuDisabled unhooks the event and returns every item and slot
 * to the pools.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Talrora.Analytics;
using Talrora.Managers;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.GameStates.World.Buildings;
using Talrora.NGUI;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.UI.Tooltips;
using Talrora.Utils;
using UnityEngine;

namespace Talrora.GameStates.World
{
    /// <summary>
    /// Menu shown for a production building. The good items and queue slots it shows are borrowed
    /// from pools owned by this component and go back to those pools whenever the menu closes or is
    /// disposed.
    /// </summary>
    public class ProductionBuildingMenu : BaseBuildingMenu
    {
        /// <summary>
        /// Uses an as-cast on the inherited building field, so this is null when that field holds
        /// some other building type. The setter writes the same field, which is how OnMenuDisabled
        /// clears it.
        /// </summary>
        public ProductionBuilding Building { get { return building as ProductionBuilding; } set { building = value; } }

        public const string ASSET_ID                    = "productionbuildingmenu";
        public const string POPUP_UNLOCK_SLOT_INSTANCE_ID         = "UNLOCK_SLOT_POPUP";
        public const string PRODUCTION_SLOT_ANCHOR_STATE_PREFIX = "Anchor";
        /// <summary>
        /// Banner size states, chosen by goods count minus one and clamped to this array: 1 good
        /// gives OneItem, and 5 goods give index 2, ThreeItems.
        /// </summary>
        public static readonly string[] BANNER_UI_STATES = new string[] { "OneItem", "TwoItems", "ThreeItems" };
        // <num> indicates num of production slots, for example: Anchor1, Anchor2, ..., Anchor6
        public const int MIN_PRODUCTION_SLOTS = 1;
        /// <summary>
        /// Upper bound on the slots UpdateQueue shows, and so on the anchor state suffix and on the
        /// container index it reads.
        /// </summary>
        public const int MAX_PRODUCTION_SLOTS = 6;
        /// <summary>
        /// Duration in seconds of the LeanTween slide in AnimateQueue.
        /// </summary>
        private const float SLOT_TWEEN_SPEED  = 0.35f;
        #region UI Variable

        [Header("UI Variables for Production Building")]

        [SerializeField, Tooltip("Contains the goods the building can produce")]
        private GameObject goodsContainer;
        /// <summary>
        /// Sorted with ProductionItemsSort and repositioned after the goods are built. It is
        /// switched off during a drag so the dragged item is not snapped back into line.
        /// </summary>
        [SerializeField, Tooltip("Contains the goods the building can produce")]
        private UILayout producableGoodsUILayout;
        [SerializeField, Tooltip("Template for producable goods")]
        private ProductionBuildingMenuGoodItem producableGoodTemplate;
        [Tooltip("Contains the goods queue items")]
        [SerializeField]
        private GameObject productionQueueGO;
        /// <summary>
        /// Active only while a drag is in progress. Its widget bounds decide the hover highlight,
        /// and OnDragDropReleased compares its GameObject with the release surface.
        /// </summary>
        [Tooltip("The drag-drop destination transform")]
        [SerializeField]
        private Transform dropTransform;
        [Tooltip("Template for production slots")]
        [SerializeField]
        private ProductionBuildingMenuSlot productionSlotTemplate;
        
        /// <summary>
        /// Entry n-1 holds the anchor layout for n visible slots. Its children are named "1" to
        /// "n", and UpdateQueue finds them by those names.
        /// </summary>
        [SerializeField]
        private List<Transform> productionSlotAnchorPointContainers = new List<Transform>();

        [SerializeField, Tooltip("The transform of the notification that plays when the user clicks")]
        private Transform dragNotificationTransform;
        [Tooltip("The cutscene that plays when the user clicks")]
        [SerializeField]
        private CinemaDirector.Cutscene dragNotificationCutscene;
        [SerializeField, Tooltip("The state controller that sets the size of the banner")]
        private UIStateController bannerUIController;
        [SerializeField]
        private BuildingBonusButton buildingBonusButton;

        /// <summary>
        /// Switched to PRODUCTION_SLOT_ANCHOR_STATE_PREFIX plus the visible slot count, e.g.
        /// Anchor3.
        /// </summary>
        [SerializeField]
        private UIStateController productionSlotsAnchorUIController;
        #endregion

        #region Runtime Variables

        /// <summary>
        /// Items currently shown, in DisplayedGoods order. Index i here is used as index i into
        /// Building.Model.ProducableGoodsIds. Null while the menu is not populated.
        /// </summary>
        private ProductionBuildingMenuGoodItem[] producableGoodsItems;
        /// <summary>
        /// Visible queue slots. Index 0 is the good in production and later indices follow
        /// Building.Model.QueuedGoodIds. The list grows as UpdateQueue needs more slots and is
        /// emptied by ClearProductionSlots.
        /// </summary>
        private List<ProductionBuildingMenuSlot> productionSlots = new List<ProductionBuildingMenuSlot>();

        /// <summary>
        /// Drag state set in OnDragDropStarted and used until OnDragDropReleased sets
        /// currentDragItem back to null.
        /// </summary>
        private SGNUIDragDropItem currentDragItem;
        private GoodsDef currentDragGoodDef;
        /// <summary>
        /// These two flags make OnDragDropMoved change the slot highlight only once per enter or
        /// leave of the drop area, not on every move event.
        /// </summary>
        private bool draggedItemOverHandled;
        private bool draggedItemOutHandled;
        /// <summary>
        /// Good waiting on a missing-ingredients purchase. OnMissingResourcesBought retries it once
        /// and resets it to empty.
        /// </summary>
        private string pendingGoodId;

        /// <summary>
        /// Set true by each EnableMenu. Cleared after the first paid rush, so later rushes during
        /// the same opening skip the gem confirmation.
        /// </summary>
        private bool showConfirmGemSpendTooltip = true;
        private Transform cachedTransform;

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<ProductionBuildingMenu>();

        /// <summary>
        /// Pools of inactive instances parented under this transform. They are filled in Init and
        /// refilled by the Clear methods.
        /// </summary>
        private Stack<ProductionBuildingMenuGoodItem> availableProducableGoodItems = new Stack<ProductionBuildingMenuGoodItem>();
        private Stack<ProductionBuildingMenuSlot> availableProductionSlots = new Stack<ProductionBuildingMenuSlot>();

        /// <summary>
        /// World position the dragged item had at drag start. It is put back there on release
        /// whatever the outcome.
        /// </summary>
        private Vector3 returnToPosition;

        #endregion

        #region Init & Dispose

        /// <summary>
        /// Must run before the menu is enabled. It hides the templates, hooks the custom sort and
        /// fills both pools.
        /// </summary>
        public override void Init()
        {
            base.Init();
            cachedTransform = transform;
            producableGoodTemplate.gameObject.SetActive(false);
            productionSlotTemplate.gameObject.SetActive(false);
            pendingGoodId = string.Empty;
            producableGoodsUILayout.onCustomSort = this.ProductionItemsSort;

            DisableMenu(true);

            //Initialize a pool of these items and slots
            for (var goodItemCount = 0; goodItemCount < 10; goodItemCount++)
            {
                // Ten slots and ten good items go into the pools. At most MAX_PRODUCTION_SLOTS
                // slots are ever taken, and InstantiateProductionSlot pops without a check, so the
                // slot pool must stay at least that large. Good items are topped up on demand.
                ProductionBuildingMenuSlot goodSlot = GameObject.Instantiate(productionSlotTemplate);
                // Turning the copy on and then off lets Unity run its components' Awake once while
                // it stays hidden.
                goodSlot.gameObject.SetActive(true);
                goodSlot.gameObject.SetActive(false);
                goodSlot.transform.SetParent(cachedTransform, false); //This needs to be initially set to restore transform state
                availableProductionSlots.Push(goodSlot);

                AddProducableGoodItemToAvailableStack();
            }
        }

        private void AddProducableGoodItemToAvailableStack()
        {
            ProductionBuildingMenuGoodItem goodItem = GameObject.Instantiate(producableGoodTemplate);
            goodItem.gameObject.SetActive(true);
            goodItem.gameObject.SetActive(false);
            goodItem.transform.SetParent(cachedTransform, false);
            availableProducableGoodItems.Push(goodItem);
        }

        /// <summary>
        /// Orders layout children by their position in producableGoodsItems, so the layout follows
        /// the DisplayedGoods order. Before any items exist it treats all children as equal.
        /// </summary>
        int ProductionItemsSort(Transform a, Transform b)
        {
            if (producableGoodsItems == null)
            {
                return 0;
            }
            var aIndex = Core.ObjectUtils.IndexOf(producableGoodsItems, a.GetComponent<ProductionBuildingMenuGoodItem>());
            var bIndex = Core.ObjectUtils.IndexOf(producableGoodsItems, b.GetComponent<ProductionBuildingMenuGoodItem>());
            return aIndex < bIndex ? -1 : aIndex == bIndex ? 0 : 1;
        }

        /// <summary>
        /// Returns pooled items and slots and unhooks their events before the base teardown
        /// finishes.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            ClearProducableGoodsItems();
            ClearProductionSlots();
        }

        #endregion
        #region EnableDisable

        /// <summary>
        /// Per-opening setup: the gem confirmation is re-armed, OnGoodProduced is hooked, and the
        /// drop area stays hidden until a drag starts.
        /// </summary>
        public override void EnableMenu(BaseBuilding building, Transform placeableTransform)
        {
            base.EnableMenu(building, placeableTransform);
            showConfirmGemSpendTooltip = true;
            gameObject.SetActive(true);
            // Paired with the removal in OnMenuDisabled. Without that removal, a closed menu would
            // keep reacting to this building.
            Building.OnGoodProduced += this.OnGoodProduced;
            dropTransform.gameObject.SetActive(false);

            if (buildingBonusButton != null)
                buildingBonusButton.Init(Building.Id);

            // Building the goods waits for the end of the frame. OnMenuDisabled cancels this call,
            // so a menu closed within the same frame never fills in.
            DelayedCallController.WaitForEndOfFrame(InitProducableGoods);
        }

        /// <summary>
        /// Undoes EnableMenu in reverse. The pending deferred setup is cancelled, items and slots
        /// go back to the pools, and the building reference is dropped after it is unhooked.
        /// </summary>
        protected override void OnMenuDisabled()
        {
            base.OnMenuDisabled();
            DelayedCallController.CancelCall(InitProducableGoods);
            ClearProducableGoodsItems();
            ClearProductionSlots();

            if (buildingBonusButton != null)
                buildingBonusButton.Dispose();

            gameObject.SetActive(false);

            if (Building != null)
            {
                Building.OnGoodProduced -= this.OnGoodProduced;
                Building = null;
            }
        }

        #endregion

        /// <summary>
        /// Refreshes the in-production slot's countdown and rush cost each frame.
        /// </summary>
        void LateUpdate()
        {
            UpdateTimer();
        }

        /// <summary>
        /// Fills the goods row and then the queue, then broadcasts that the menu is ready.
        /// </summary>
        private void InitProducableGoods()
        {
            producableGoodsItems = DisplayedGoods().Select(goodsDef => InstantiateProducableGoodItem(goodsDef)).ToArray();
            producableGoodsUILayout.Reposition();

            bannerUIController.ChangeState(BANNER_UI_STATES[Mathf.Clamp(producableGoodsItems.Length - 1, 0, BANNER_UI_STATES.Length - 1)]);

            // With three or more goods the banner is at its largest state, and the layout gets a
            // second pass after that state change.
            if (producableGoodsItems.Length >= BANNER_UI_STATES.Length)
            {
                producableGoodsUILayout.Reposition();
            }
            UpdateQueue();

            GlobalEventDispatcher.DispatchEvent("PRODUCTION_MENU_QUEUE_INITIALIZED", this);
        }

        /// <summary>
        /// Yields the building's goods in list order, skipping ids with no definition. It stops
        /// right after the first good above the player's level, so one locked good is shown as a
        /// teaser. Example: required levels 1, 5, 10 at player level 3 yield the first two, and the
        /// second is shown locked.
        /// </summary>
        private IEnumerable<GoodsDef> DisplayedGoods()
        {
            if (Building == null)
            {
                logger.Error("Building is null in DisplayedGoods");
                yield break;
            }
            if (Building.Model == null)
            {
                logger.Error("Building {0} model is null in DisplayedGoods", Building.name);
                yield break;
            }
            foreach (var goodsDef in Building.Model.ProducableGoodsIds.Select(GoodsManager.GetGoodsDef).Where(goodsDef => goodsDef != null))
            {
                yield return goodsDef;
                if (goodsDef.RequiredAccountLevel > PlayerModel.Instance.Level)
                {
                    yield break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the slot row from the model. Example: QueueSize 2 with MaxQueueSize 4 shows 3
        /// slots, two usable and the third locked with its unlock price. A QueueSize of 0 is
        /// treated as 1, and once QueueSize reaches MaxQueueSize no locked slot is added.
        /// </summary>
        private void UpdateQueue()
        {
            int currentQueueSize = Math.Min(MAX_PRODUCTION_SLOTS, Math.Max(1, Building.Model.QueueSize));
            int numberOfSlotsToShow = currentQueueSize >= Building.Model.MaxQueueSize ? currentQueueSize : currentQueueSize + 1;

            productionSlotsAnchorUIController.ChangeState(PRODUCTION_SLOT_ANCHOR_STATE_PREFIX + numberOfSlotsToShow);

            // Picks the anchor layout made for exactly this many slots.
            Transform anchorContainerToParentTo = productionSlotAnchorPointContainers[numberOfSlotsToShow - 1];
            var queued = Building.Model.QueuedGoodIds;

            //Organize the Queue View
            for (var queuePositionIndex = 0; queuePositionIndex < numberOfSlotsToShow; queuePositionIndex ++)
            {
                // Anchors are looked up by the child names "1", "2" and so on, matching the slot's
                // 1-based position.
                Transform correctAnchorToParentTo = anchorContainerToParentTo.FindChild((queuePositionIndex  + 1).ToString());
                // Slots already in the list are re-parented. A new slot is only taken from the
                // pool when the row is longer than before.
                if (productionSlots.Count <= queuePositionIndex)
                {
                    productionSlots.Add(InstantiateProductionSlot(correctAnchorToParentTo));
                }
                else
                {
                    productionSlots[queuePositionIndex].transform.SetParent(correctAnchorToParentTo, false);
                }

                var slotItem = productionSlots[queuePositionIndex];
                //Animate - cancel current tweens
                LeanTween.cancel(slotItem.Texture.gameObject);

                //If slot is active
                if (queuePositionIndex < currentQueueSize)
                {
                    // Usable slots beyond the queued goods stay empty. They get no icon and their
                    // collider is disabled.
                    var good = queuePositionIndex < queued.Count ? GoodsManager.GetGoodsDef(queued[queuePositionIndex]) : null;
                    slotItem.Locked = false;
                    slotItem.InProduction = (queuePositionIndex == 0 && good != null);
                    slotItem.Texture.SetTextureAssetId(good != null ? good.IconAssetId : null);
                    // Marks the first empty usable slot, i.e. the one a newly dropped good would
                    // fill. With one good queued that is slot 1.
                    slotItem.NextToProduce = (queuePositionIndex == queued.Count);
                    slotItem.BoxCollider.enabled = (good != null);
                }
                else
                {
                    // The slot past the queue size is shown as a purchasable unlock with the
                    // model's currency type and amount.
                    slotItem.Locked = true;
                    slotItem.InProduction = false;
                    slotItem.SetUnlockData(Building.Model.SlotUnlockCurrencyType, Building.Model.SlotUnlockCurrencyAmount);
                }
            }
        }

        //Slide all images over in place
        private void AnimateQueue()
        {
            // Runs after UpdateQueue has already shifted the icons one slot forward. Each filled
            // icon is moved to the next slot's icon position and tweened back, so the row seems to
            // slide toward slot 0. The loop stops at the first empty slot.
            for (var i = 0; i+1 < productionSlots.Count; i++)
            {
                ProductionBuildingMenuSlot item = productionSlots[i];

                //if slot is empty, stop animating
                if (string.IsNullOrEmpty(item.Texture.TextureAssetId))
                {
                    break;
                }
                var nextInChain = productionSlots[i + 1];
                var nextPosition = item.Texture.transform.position;
                item.Texture.transform.position = nextInChain.Texture.transform.position;
                LeanTween.move(item.Texture.gameObject, nextPosition, SLOT_TWEEN_SPEED).setEase(LeanTweenType.easeInOutSine);
            }
        }

        /// <summary>
        /// Maps the hovered item back to its good id by array index. Goods above the player's level
        /// get the tooltip on the right side instead of the left.
        /// </summary>
        private void ShowProducableToolTip(GameObject tooltipTarget)
        {
            int position = GetProducableGoodArrayIndex(tooltipTarget);
            if (position == -1)
            {
                return;
            }

            string goodId = Building.Model.ProducableGoodsIds[position];
            GoodsDef goodsDef = GoodsManager.GetGoodsDef(goodId);

            var tooltipShowSide = TooltipManager.TooltipShowSide.LEFT;
            if (goodsDef.RequiredAccountLevel > PlayerModel.Instance.Level)
            {
                tooltipShowSide = TooltipManager.TooltipShowSide.RIGHT;
            }

            var tooltipArgs = new PropertyContainer();
            tooltipArgs.Add("good_id", goodId);
            tooltipArgs.Add("building", Building);
            TooltipManager.ShowTooltip(TooltipManager.TooltipType.RECIPE, tooltipShowSide, tooltipTarget.transform, tooltipArgs);
        }

        /// <summary>
        /// Linear search by GameObject. Returns -1 when the menu is empty or the object is not one
        /// of its items.
        /// </summary>
        private int GetProducableGoodArrayIndex(GameObject goodGO)
        {
            if (producableGoodsItems != null)
            {
                for (int i = 0; i < producableGoodsItems.Length; i++)
                {
                    if (producableGoodsItems[i] != null && producableGoodsItems[i].gameObject == goodGO)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Takes the last slot in the list, which UpdateQueue makes the locked one while the queue
        /// is below its maximum. Used to anchor the unlock confirmation tooltip.
        /// </summary>
        private ProductionBuildingMenuSlot GetLockedSlot()
        {
            return productionSlots[productionSlots.Count - 1];
        }

        /// <summary>
        /// Leaves the dragged item alone. When re-enabling, only Normal-state goods become
        /// interactable, so locked goods stay undraggable.
        /// </summary>
        private void SetDragDropInteractable(bool interactable)
        {
            foreach (var goodItem in producableGoodsItems)
            {
                if (goodItem.DragDropItem != currentDragItem && goodItem.enabled)
                {
                    goodItem.DragDropItem.interactable = interactable && goodItem.CurrentState == ProductionBuildingMenuGoodItem.State.Normal; 
                }
            }
        }

        /// <summary>
        /// Gets the drag going. It shows the drop area, resets the hover flags, resolves the good
        /// definition through the item's array index, and hooks move and release for this one drag.
        /// </summary>
        private void OnDragDropStarted(GameObject target)
        {
            dropTransform.gameObject.SetActive(true);
            draggedItemOverHandled = false;
            draggedItemOutHandled = false;
            target.transform.localScale = Vector3.one;
            currentDragItem = target.GetComponent<SGNUIDragDropItem>();
            int producableGoodsItemIndex = GetDragDropItemsIndex(currentDragItem);
            currentDragGoodDef = GoodsManager.GetGoodsDef(Building.Model.ProducableGoodsIds[producableGoodsItemIndex]);
            currentDragItem.DragDropMovedEvent += this.OnDragDropMoved;
            currentDragItem.DragDropReleasedEvent += this.OnDragDropReleased;
            // The item moves under the goods container and the layout is switched off, so its
            // position is free during the drag and can be restored exactly on release.
            currentDragItem.transform.SetParent(goodsContainer.transform);
            returnToPosition = currentDragItem.transform.position;
            producableGoodsUILayout.enabled = false;
            SetDragDropInteractable(false);
            GlobalEventDispatcher.DispatchEvent("PRODUCTION_MENU_DRAG_BEGIN", currentDragGoodDef.Id);
        }

        /// <summary>
        /// A plain click does not queue anything. It lines the drag hint up horizontally with the
        /// clicked item and plays the hint cutscene.
        /// </summary>
        private void OnProducableGoodClicked(ProductionBuildingMenuGoodItem item)
        {
            if (dragNotificationTransform != null && dragNotificationCutscene != null)
            {
                Vector3 newPos = dragNotificationTransform.position;
                newPos.x = item.transform.position.x;
                dragNotificationTransform.position = newPos;
                dragNotificationCutscene.Play();
            }
        }

        /// <summary>
        /// Returns the index used to look up the good id. It gives -1 if the drag item belongs to
        /// no shown item.
        /// </summary>
        private int GetDragDropItemsIndex(SGNUIDragDropItem dragItem)
        {
            for (int itemIndex = 0; itemIndex < producableGoodsItems.Length; itemIndex++)
            {
                if (producableGoodsItems[itemIndex].DragDropItem == dragItem)
                {
                    return itemIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// Highlights the slot the good would land in while the dragged item's centre is over the
        /// drop area. That slot's index equals the number already queued, e.g. slot 2 with two
        /// queued. A full queue gets no highlight.
        /// </summary>
        private void OnDragDropMoved(Vector2 delta)
        {
            if (Building.Model.QueuedGoodIds.Count >= Building.Model.QueueSize)
            {
                return;
            }
            Bounds absoluteItemBounds = NGUIMath.CalculateAbsoluteWidgetBounds(currentDragItem.transform);
            Bounds dropItemBounds = NGUIMath.CalculateAbsoluteWidgetBounds(dropTransform);
            var nextSlotIndex = Building.Model.QueuedGoodIds.Count;
            if (dropItemBounds.Contains(absoluteItemBounds.center))
            {
                if (!draggedItemOverHandled)
                {
                    productionSlots[nextSlotIndex].Highlighted = true;
                    draggedItemOverHandled = true;
                }
                draggedItemOutHandled = false;
            }
            else
            {
                if (!draggedItemOutHandled)
                {
                    productionSlots[nextSlotIndex].Highlighted = false;
                    draggedItemOutHandled = true;
                }
                draggedItemOverHandled = false;
            }
        }

        /// <summary>
        /// Ends every drag the same way whatever happens with the queue: tooltip hidden, drop area
        /// hidden, item back at its start position, handlers unhooked and other items made
        /// draggable again.
        /// </summary>
        private void OnDragDropReleased(GameObject surface)
        {
            TooltipManager.HideTooltip();
            dropTransform.gameObject.SetActive(false);
            // Clears the highlight only when a free slot exists, because OnDragDropMoved never
            // sets one on a full queue.
            if (Building != null && Building.Model.QueuedGoodIds.Count < Building.Model.QueueSize)
            {
                productionSlots[Building.Model.QueuedGoodIds.Count].Highlighted = false;
            }
            // Only a release on the drop area tries to queue. Any other surface counts as a
            // failure for listeners.
            if (surface == dropTransform.gameObject)
            {
                TryPlaceInQueue(currentDragGoodDef.Id);
            }
            else
            {
                GlobalEventDispatcher.DispatchEvent("PRODUCTION_MENU_QUEUE_FAILURE", currentDragGoodDef.Id);
            }
            currentDragItem.transform.position = returnToPosition;
            currentDragItem.DragDropMovedEvent -= this.OnDragDropMoved;
            currentDragItem.DragDropReleasedEvent -= this.OnDragDropReleased;
            currentDragItem.ResetTouchState();
            currentDragItem = null;
            SetDragDropInteractable(true);
        }

        /// <summary>
        /// Asks the building to queue the good. Success redraws the queue, jiggles the building and
        /// plays a sound. Missing ingredients opens the buy-through. A full queue shows a generic
        /// popup. Every failure dispatches PRODUCTION_MENU_QUEUE_FAILURE.
        /// </summary>
        private void TryPlaceInQueue(string goodId)
        {
            var result = Building.QueueGood(goodId);
            switch (result)
            {
                case ProductionBuilding.QueueResults.Success:
                    UpdateQueue();
                    Building.Jiggle(null);
                    GlobalEventDispatcher.DispatchEvent("PRODUCTION_MENU_QUEUE_SUCCESS", goodId);
                    AudioManager.PlayAudio("sfx_start_production_item");
                    break;
                case ProductionBuilding.QueueResults.MissingIngredients:
                    // Kept so that a successful purchase leads OnMissingResourcesBought to retry
                    // this good.
                    pendingGoodId = goodId;
                    GlobalEventDispatcher.DispatchEvent("PRODUCTION_MENU_QUEUE_FAILURE", goodId);
                    UIUtil.CreateAndShowMissingResourcesBuyThrough
                    (
                        curSoftCost: 0L,
                        premiumCurrencyCost: 0L,
                        requiredResources: currentDragGoodDef.IngredientsRequirement,
                        intention: UIUtil.MissingResourceIntention.BUY_MISSING,
                        groupId: Building.Model.BuildingDef.BuildingType,
                        src: Building.Model.BuildingDef.Id,
                        gainedItemId: currentDragGoodDef.Id,
                        OnSuccess: OnMissingResourcesBought
                    );
                    break;
                case ProductionBuilding.QueueResults.QueueFull:
                    GlobalEventDispatcher.DispatchEvent("PRODUCTION_MENU_QUEUE_FAILURE", goodId);
                    PopupManager.Queue.Push("generic", null, null, new PropertyContainer(new object[]
                    {
                        "numButtons", 1,
                        "titleText", LocalizationUtils.Get("oh-no"),
                        "bodyText", LocalizationUtils.Get("production-queue-is-full"),
                        "button1Text", LocalizationUtils.Get("ok"),
                    }));
                    break;
            }
        }

        /// <summary>
        /// Ignores events from other buildings. Otherwise it redraws the queue, collects the
        /// finished good from slot 0 if storage has room, and plays the slide.
        /// </summary>
        private void OnGoodProduced(ProductionBuilding building, string goodId)
        {
            if (building != this.Building)
                return;

            UpdateQueue();
            // Collection is skipped while goods storage is at or above capacity.
            if (InventoryManager.GetStorageInventoryCount("goods") < PlayerModel.Instance.GoodsStorageCapacity)
            {
                Building.ForceCollectGood(productionSlots[0].Texture.transform);
            }
            AnimateQueue();

            // Any gem-spend confirmation tooltip still open, such as a rush confirmation, is
            // closed once a good completes.
            var tooltip = TooltipManager.ActiveTooltip as HardCurrencySpendConfirmationTooltip;
            if (tooltip != null)
            {
                TooltipManager.HideTooltip();
            }
        }

        /// <summary>
        /// Premium unlocks need enough premium currency; without it nothing happens here. With gem
        /// confirmation on and a non-zero price, the player must confirm. Other currencies go
        /// through TrySpendResources, which may finish through its OnSuccess callback, and a direct
        /// true result unlocks at once.
        /// </summary>
        public void OnClickedUnlockQueueSlot()
        {
            string slotUnlockCurrencyType = Building.Model.SlotUnlockCurrencyType;
            var slotUnlockCurrencyAmount = Building.Model.SlotUnlockCurrencyAmount;

            if (slotUnlockCurrencyType == "premium")
            {
                if (UIUtil.PremiumCurrencyAvailable(slotUnlockCurrencyAmount))
                {
                    if (PlayerModel.Instance.ConfirmGemSpend && slotUnlockCurrencyAmount > 0)
                    {
                        ProductionBuildingMenuSlot locked = GetLockedSlot();
                        TooltipManager.ShowGemSpendConfirmTooltip(locked.transform, TooltipManager.TooltipShowSide.TOP, ConfirmUnlockSlot);
                    }
                    else
                    {
                        ConfirmUnlockSlot();
                    }
                }
            }
            else
            {
                BuildingDef buildingDef = Building.Model.BuildingDef;
                // In this branch the type is never "premium", so cost is the full amount and
                // premiumCost is 0.
                var cost = slotUnlockCurrencyType == "premium" ? 0 : slotUnlockCurrencyAmount;
                var premiumCost = slotUnlockCurrencyType == "premium" ? slotUnlockCurrencyAmount : 0;
                bool consumeSuccess = UIUtil.TrySpendResources(softCurrencyCost: cost, premiumCurrencyCost: premiumCost, requiredResources: null, intention: UIUtil.MissingResourceIntention.CONSUME_REMAINING, category: buildingDef.GroupId, src: buildingDef.Id, gainedItemId: null, OnSuccess: OnUnlockSlotSuccess);

                if (consumeSuccess)
                {
                    OnUnlockSlotSuccess();
                }
            }
        }

        /// <summary>
        /// Takes the premium price and then unlocks. Reached from the confirmation tooltip or
        /// directly when no confirmation is needed.
        /// </summary>
        private void ConfirmUnlockSlot()
        {
            PlayerModel.Instance.CurrencyConsume("premium", Building.Model.SlotUnlockCurrencyAmount).Apply();
            OnUnlockSlotSuccess();
        }

        /// <summary>
        /// Adds one usable slot and redraws. This moves the locked slot one step right, or removes
        /// it once the queue reaches its maximum.
        /// </summary>
        private void OnUnlockSlotSuccess()
        {
            ++Building.Model.QueueSize;
            UpdateQueue();
        }

        #region Event Handlers

        /// <summary>
        /// Retries the pending good once. The id is cleared first, so the pending state is not kept
        /// across the retry.
        /// </summary>
        private void OnMissingResourcesBought()
        {
            if (!string.IsNullOrEmpty(pendingGoodId))
            {
                var lastGoodId = pendingGoodId;
                pendingGoodId = string.Empty;
                TryPlaceInQueue(lastGoodId);
            }
        }

        #endregion


        /// <summary>
        /// Rushes all queued goods only when the player can afford the building's rush cost, and
        /// reports whether the rush went through.
        /// </summary>
        private bool TryRushProduction()
        {
            if (UIUtil.PremiumCurrencyAvailable(Building.GetRushProductionCost()))
            {
                if (Building.TryRushAllGoodsProduction())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Runs only while a good is in production and slots exist. Now plus the remaining seconds
        /// minus Now yields those seconds as a TimeSpan, e.g. 90 gives 1:30. The rush cost is
        /// recomputed from the same remaining time.
        /// </summary>
        private void UpdateTimer()
        {
            if (Building != null
                && Building.ActiveGoodSecondsToCompletion > 0
                && productionSlots.Count > 0
                )
            {
                productionSlots[0].TimeRemaining = Managers.ServerTimestampManager.Now.AddSeconds(building.Timer.SecondsRemaining) - Managers.ServerTimestampManager.Now;
                productionSlots[0].RushCost = EconomyManager.GetRushCost("production", building.Timer.SecondsRemaining);
            }
        }

        /// <summary>
        /// Takes a pooled item and sets it up for one good. Once the pool is empty, one more item
        /// is created and the error is logged before popping.
        /// </summary>
        private ProductionBuildingMenuGoodItem InstantiateProducableGoodItem(GoodsDef goodsDef)
        {
            if (availableProducableGoodItems.Count == 0)
            {
                // This should never happen
                AddProducableGoodItemToAvailableStack();
                logger.Error("Production Building Menu for building '{0}' ran out of availableProducableGoodItems", building.name);
            }
            ProductionBuildingMenuGoodItem goodItem = availableProducableGoodItems.Pop();
            goodItem.gameObject.SetActive(true);
            // Parenting beside the template puts the item inside the goods layout.
            goodItem.transform.SetParent(producableGoodTemplate.transform.parent, false);
            goodItem.DragDropItem.DragDropStartedEvent += this.OnDragDropStarted;
            goodItem.GoodItemClickedEvent += OnProducableGoodClicked;
            TooltipReceiver toolTipReceiver = goodItem.GetComponent<TooltipReceiver>();
            toolTipReceiver.Init();
            toolTipReceiver.ShowTooltipEvent += this.ShowProducableToolTip;
            // Goods above the player's level are shown Locked, and SetDragDropInteractable keeps
            // Locked items undraggable.
            goodItem.CurrentState = goodsDef.RequiredAccountLevel <= PlayerModel.Instance.Level ? ProductionBuildingMenuGoodItem.State.Normal : ProductionBuildingMenuGoodItem.State.Locked;
            goodItem.Texture.TextureAssetId = goodsDef.IconAssetId;
            return goodItem;
        }

        /// <summary>
        /// Pops without checking the pool. The icon is cleared, and the rush event is hooked until
        /// ClearProductionSlots removes it.
        /// </summary>
        private ProductionBuildingMenuSlot InstantiateProductionSlot(Transform parent)
        {
            ProductionBuildingMenuSlot goodSlot = availableProductionSlots.Pop();
            goodSlot.gameObject.SetActive(true);
            goodSlot.Texture.TextureAssetId = null;
            goodSlot.Rushed += OnProductionSlotRushed;
            goodSlot.transform.SetParent(parent, false);
            return goodSlot;
        }

        /// <summary>
        /// Unhooks every event that InstantiateProducableGoodItem added, resets touch state and
        /// disposes the tooltip receiver before putting each item back in the pool. Nulling the
        /// array marks the menu as empty.
        /// </summary>
        private void ClearProducableGoodsItems()
        {
            if (producableGoodsItems != null)
            {
                foreach (ProductionBuildingMenuGoodItem goodItem in producableGoodsItems)
                {
                    goodItem.gameObject.SetActive(false);
                    goodItem.transform.SetParent(cachedTransform, false);
                    goodItem.DragDropItem.DragDropStartedEvent -= this.OnDragDropStarted;
                    goodItem.GoodItemClickedEvent -= OnProducableGoodClicked;
                    goodItem.DragDropItem.ResetTouchState();
                    goodItem.GetComponent<TooltipReceiver>().Dispose();
                    availableProducableGoodItems.Push(goodItem);
                }
                producableGoodsItems = null;
            }
        }

        /// <summary>
        /// Stops running slides before returning slots to the pool, so a reused slot does not start
        /// with a stale tween.
        /// </summary>
        private void ClearProductionSlots()
        {
            foreach (ProductionBuildingMenuSlot slot in productionSlots)
            {
                LeanTween.cancel(slot.Texture.gameObject);
                slot.Rushed -= OnProductionSlotRushed;
                slot.gameObject.SetActive(false);
                slot.transform.SetParent(cachedTransform, false);
                availableProductionSlots.Push(slot);
            }
            productionSlots.Clear();
        }

        /// <summary>
        /// Rushing needs enough premium currency, else the missing-currency popup opens. A non-zero
        /// cost asks for confirmation only while the player wants gem confirmations and this
        /// opening has not yet confirmed a paid rush.
        /// </summary>
        private void OnProductionSlotRushed(object sender, EventArgs e)
        {
            var cost = EconomyManager.GetRushCost("production", building.Timer.SecondsRemaining);
            if (PlayerModel.Instance.CurrencyBalance("premium") >= cost)
            {
                if (PlayerModel.Instance.ConfirmGemSpend && cost > 0 && showConfirmGemSpendTooltip)
                {
                    TooltipManager.ShowGemSpendConfirmTooltip(productionSlots[0].transform, TooltipManager.TooltipShowSide.TOP, ConfirmProductionSlotRushed);
                }
                else
                {
                    ConfirmProductionSlotRushed();
                }
            }
            else
            {
                UIUtil.ShowMissingHardCurrencyPopup(cost);
            }
        }

        /// <summary>
        /// Recomputes the cost at confirmation time, since the timer has kept running while the
        /// tooltip was open. It charges, tracks the rush and completes the active good.
        /// </summary>
        private void ConfirmProductionSlotRushed()
        {
            var cost = EconomyManager.GetRushCost("production", building.Timer.SecondsRemaining);
            PlayerModel.Instance.CurrencyConsume("premium", cost).Apply();
            ProductionBuilding productionBuilding = building as ProductionBuilding;
            AnalyticsManager.TrackEvent(new ItemHurryTracking(productionBuilding.ActiveGoodId, 1, "Gems", cost, productionBuilding.Model.BuildingDef.BuildingType, productionBuilding.Model.BuildingDef.Id));
            Tracking.ActionTracker.Track(Tracking.ActionTracker.ConstructPath(productionBuilding.ActiveGoodId, "goodrushed"), 1);
            productionBuilding.ForceCompleteActiveGood();
            // After the first paid rush, later rushes during this opening skip the confirmation
            // tooltip.
            if (cost > 0)
            {
                showConfirmGemSpendTooltip = false;
            }
        }

        /// <summary>
        /// Get the Good item by id.
        /// </summary>
        /// <param name="goodId">Good identifier.</param>
        /// <returns>The good item</returns>
        public ProductionBuildingMenuGoodItem GetGoodItem(string goodId)
        {
            if (producableGoodsItems == null)
                return null;

            // An item's array index matches its good's index in ProducableGoodsIds. An id past the
            // displayed goods, or not in the list, gives null.
            var index = Building.Model.ProducableGoodsIds.IndexOf(goodId);
            if (index != -1 && index < producableGoodsItems.Length)
            {
                return producableGoodsItems[index];
            }

            return null;
        }

        /// <summary>
        /// Get all the producable good items.
        /// </summary>
        /// <returns>The good items.</returns>
        public ProductionBuildingMenuGoodItem[] GetGoodItems()
        {
            // Returns the live array, not a copy, and it is null while the menu is not populated.
            return producableGoodsItems;
        }
    }
}
