/*
 * Runs the menu for a production building that turns one ingredient good into one produced good.
 * The player drags the ingredient icon over a row of queue slots, and each time it passes over the
 * "Ready" slot the building is asked to queue the good. EnableMenu reads the building's first
 * producible good and that good's first ingredient, creates the ingredient item, fills the labels,
 * lays out the slots through UpdateQueue, and subscribes to inventory and production events.
 * OnMenuDisabled removes those subscriptions and hands the slots back to a pool built in Init, so
 * Init must run before EnableMenu. Unlocking a slot or rushing production spends currency, and may
 * first show a gem-spend confirmation tooltip.
 */
using Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.UI.Tooltips;
using Talrora.NGUI;
using Talrora.Utils;
using Talrora.Tracking;
using Talrora.Managers;
using Talrora.Analytics;
using Talrora.DataModel;
using Talrora.GameStates.World.Buildings;
using UnityEngine;

namespace Talrora.GameStates.World
{
    /// <summary>
    /// Animal production building menu.
    /// </summary>
    public class AnimalProductionBuildingMenu : BaseBuildingMenu
    {
        /// <summary>
        /// Keeps every slot it has created in allInstances and the idle ones on the
        /// availableInstances stack. Idle instances are inactive, and an instance is activated when
        /// it is handed out. Retreive creates a new instance whenever the stack is empty, so the
        /// pool grows past initialCount when needed.
        /// </summary>
        public class ProductionSlotPool
        {
            private AnimalProductionBuildingMenuSlot prefab;
            private List<AnimalProductionBuildingMenuSlot> allInstances;
            private Stack<AnimalProductionBuildingMenuSlot> availableInstances;

            /// <summary>
            /// Creates initialCount inactive instances ahead of time and marks all of them as
            /// available.
            /// </summary>
            public ProductionSlotPool(AnimalProductionBuildingMenuSlot prefab, int initialCount)
            {
                this.prefab = prefab;

                allInstances = new List<AnimalProductionBuildingMenuSlot>(initialCount);
                availableInstances = new Stack<AnimalProductionBuildingMenuSlot>(initialCount);

                for (int i = 0; i < initialCount; i++)
                {
                    availableInstances.Push(Create());
                }
            }

            /// <summary>
            /// Destroys every instance the pool has created, including any still handed out, and
            /// then empties both collections.
            /// </summary>
            public void Dispose()
            {
                for (int i = 0; i < allInstances.Count; i++)
                {
                    var instance = allInstances[i];
                    GameObject.Destroy(instance.gameObject);
                }
                allInstances.Clear();
                availableInstances.Clear();
            }

            /// <summary>
            /// Pops an idle instance, or creates one if none is left, and activates it before
            /// returning it.
            /// </summary>
            public AnimalProductionBuildingMenuSlot Retreive()
            {
                bool instanceAvailable = (availableInstances.Count > 0);
                var instance = instanceAvailable ? availableInstances.Pop() : Create();
                instance.gameObject.SetActive(true);
                return instance;
            }

            /// <summary>
            /// The stack is cleared before every known instance is pushed back, so an instance that
            /// was already idle is not stacked twice. Callers may still hold references to these
            /// instances, but the instances are now inactive and may be handed out again.
            /// </summary>
            public void ReturnAll()
            {
                availableInstances.Clear();
                for (int i = 0; i < allInstances.Count; i++)
                {
                    var instance = allInstances[i];
                    instance.gameObject.SetActive(false);
                    availableInstances.Push(instance);
                }
            }

            /// <summary>
            /// Registers the clone in allInstances but does not push it onto the available stack. A
            /// direct caller therefore owns the instance until the next ReturnAll.
            /// </summary>
            public AnimalProductionBuildingMenuSlot Create()
            {
                var instance = GameObjectUtils.InstantiateByComponent<AnimalProductionBuildingMenuSlot>(prefab);
                instance.gameObject.SetActive(false);
                allInstances.Add(instance);
                return instance;
            }
        }

        public const string ASSET_ID = "animalproductionbuildingmenu";

        /// <summary>
        /// The id to use when popuping a popup for showing UI to unlock more production slots.
        /// </summary>
        public const string POPUP_UNLOCK_SLOT_INSTANCE_ID = "UNLOCK_SLOT_POPUP";

        /// <summary>
        /// The name of the UI state for the ingredient quantity state when there are enough.
        /// </summary>
        public const string UI_STATE_INGREDIENT_ENOUGH_IN_INVENTORY = "EnoughInInventory";

        /// <summary>
        /// The name of the UI state for the ingredient quantity state when there are not enough.
        /// </summary>
        public const string UI_STATE_INGREDIENT_NOT_ENOUGH_IN_INVENTORY = "NotEnoughInInventory";

        /// <summary>
        /// Localization postfix for instruction text.
        /// </summary>
        public const string INSTRUCTIONS_LOC_POSTFIX_DEFAULT = "production-use";

        /// <summary>
        /// Localization postfix for instruction text for singular.
        /// </summary>
        public const string INSTRUCTIONS_LOC_POSTFIX_SINGULAR = "production-use-singular";

        /// <summary>
        /// Localization postfix for instruction text for plural.
        /// </summary>
        public const string INSTRUCTIONS_LOC_POSTFIX_PLURAL = "production-use-plural";

        /// <summary>
        /// The anchor ui state prefix for production slot anchors.
        /// </summary>
        public const string PRODUCTION_SLOT_ANCHOR_STATE_PREFIX = "Anchor";

        /// <summary>
        /// The minimum amount of production slots.
        /// </summary>
        public const int MIN_PRODUCTION_SLOTS = 1;

        /// <summary>
        /// The maximum amount of production slots.
        /// </summary>
        public const int MAX_PRODUCTION_SLOTS = 6;

        /// <summary>
        /// UpdateIngredientQuantity switches this controller between the two ingredient states
        /// declared above.
        /// </summary>
        [Tooltip("UI State controller for the inventoryQuantity")]
        [SerializeField]
        [Header("UI Variables for Animal Production Building Menu")]
        private UIStateController ingredientQuantityUIStateController;

        [Tooltip("Contains the ingredient the building uses to produce a good")]
        [SerializeField]
        private GameObject ingredientContainer;

        [Tooltip("The ingredient good item grid")]
        [SerializeField]
        private UIGrid ingredientItemGrid;

        [Tooltip("The ingredient good item template")]
        [SerializeField]
        private AnimalProductionBuildingMenuIngredientItem ingredientItemTemplate;

        [Tooltip("Contains the goods queue items")]
        [SerializeField]
        private GameObject productionQueueGO;

        /// <summary>
        /// The template is kept inactive. The pool clones it, so the template itself never shows as
        /// a slot.
        /// </summary>
        [Tooltip("Template for production slots")]
        [SerializeField]
        private AnimalProductionBuildingMenuSlot productionSlotTemplate;

        [SerializeField]
        private BuildingBonusButton buildingBonusButton;
        
        /// <summary>
        /// HighlightNextAvailableSlot tweens the single Ready slot to this scale over
        /// productionSlotScaleUpTime seconds.
        /// </summary>
        [Tooltip("Scale up amount for the next fillable bucket")]
        [SerializeField]
        private Vector3 productionSlotScaleUpAmount = new Vector3(1.3f, 1.3f, 1.3f);

        [Tooltip("Scale up time for the next fillable bucket")]
        [SerializeField]
        private float productionSlotScaleUpTime = 0.15f;

        [SerializeField]
        private TMPro.TextMeshPro instructionsLabel;

        [SerializeField]
        private TMPro.TextMeshPro ingredientQuantityLabel;

        /// <summary>
        /// Takes the state PRODUCTION_SLOT_ANCHOR_STATE_PREFIX plus the number of shown slots, for
        /// example "Anchor4" for four slots.
        /// </summary>
        [SerializeField]
        private UIStateController productionSlotsAnchorUIController;

        /// <summary>
        /// Indexed by the shown slot count minus one. Each container must have children named "1"
        /// up to that count, which UpdateQueue uses as parent transforms for the slots.
        /// </summary>
        [SerializeField]
        private List<Transform> productionSlotAnchorPointContainers = new List<Transform>();

        /// <summary>
        /// Set when a drag starts. It is cleared on release, on cancel and when a failed queue
        /// attempt ends the drag.
        /// </summary>
        private SGNUIDragDropItem currentDragItem;

        private AnimalProductionBuildingMenuIngredientItem ingredientItem;

        public AnimalProductionBuildingMenuIngredientItem IngredientItem
        {
            get { return ingredientItem; }
        }

        private GoodsDef currentDragGoodDef;

        private GoodsDef producableGoodDef;

        private GoodsDef ingredientGoodDef;

        /// <summary>
        /// Ordered by queue position. Index 0 is the slot of the good currently in production. When
        /// the queue is below its maximum size, the last entry is the extra Locked slot that offers
        /// an unlock.
        /// </summary>
        private List<AnimalProductionBuildingMenuSlot> productionSlots = new List<AnimalProductionBuildingMenuSlot>();

        private ProductionSlotPool productionSlotPool;

        /// <summary>
        /// Reset on every EnableMenu, so the building jiggles only for the first good queued each
        /// time the menu is opened.
        /// </summary>
        private bool itemDraggedInSlot;

        /// <summary>
        /// Reset to true on every EnableMenu. It is set to false after a paid rush, so later rushes
        /// while the menu stays open skip the confirmation tooltip.
        /// </summary>
        private bool showConfirmGemSpendTooltip = true;

        /// <summary>
        /// Building the menu belongs to.
        /// </summary>
        public ProductionBuilding Building
        {
            // Returns null when the stored building is not a ProductionBuilding.
            get { return building as ProductionBuilding; }

            set { building = value; }
        }

        /// <summary>
        /// Hides both templates so only their clones appear. It sizes the pool for the largest slot
        /// count and starts the menu disabled.
        /// </summary>
        public override void Init()
        {
            base.Init();
            productionSlotTemplate.gameObject.SetActive(false);
            ingredientItemTemplate.gameObject.SetActive(false);
            productionSlotPool = new ProductionSlotPool(productionSlotTemplate, MAX_PRODUCTION_SLOTS);

            DisableMenu(true);
        }

        /// <summary>
        /// Drops the slot list and its Rushed handlers, destroys the ingredient item and stops
        /// listening to inventory changes.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            ClearProductionSlots();
            DestroyIngredientItem();
            InventoryManager.OnInventoryModified -= new InventoryManager.InventoryModifiedHandler(OnInventoryChanged);
        }

        public override void EnableMenu(BaseBuilding building, Transform placeableTransform)
        {
            base.EnableMenu(building, placeableTransform);

            // Resets the per-opening flags before any slot can be rushed or filled.
            showConfirmGemSpendTooltip = true;

            gameObject.SetActive(true);

            itemDraggedInSlot = false;

            Building.OnGoodProduced += OnGoodProduced;

            // Uses only the first producible good id and the first ingredient key of that good, so
            // the model needs at least one producible good with at least one ingredient.
            producableGoodDef = GoodsManager.GetGoodsDef(Building.Model.ProducableGoodsIds[0]);
            ingredientGoodDef = GoodsManager.GetGoodsDef(producableGoodDef.IngredientsRequirement.First().Key);

            if (buildingBonusButton != null)
            {
                buildingBonusButton.Init(Building.Id);
            }

            CreateIngredientItem();
            // Passes ProducedItemsGranted as the count along with the singular, plural and default
            // postfixes. The {QUANTITY} placeholder is replaced with the same number.
            instructionsLabel.text = LocalizationUtils.Get(
                                    producableGoodDef.ProducedItemsGranted,
                                    ingredientGoodDef.Id,
                                    INSTRUCTIONS_LOC_POSTFIX_SINGULAR,
                                    INSTRUCTIONS_LOC_POSTFIX_PLURAL,
                                    INSTRUCTIONS_LOC_POSTFIX_DEFAULT,
                                    new Dictionary<string, string>()
                                    {
                                        { "{QUANTITY}", producableGoodDef.ProducedItemsGranted.ToString() }
                                    });

            UpdateIngredientQuantity();
            UpdateQueue();

            // Removing a handler with a new delegate instance still works, because C# delegates
            // compare equal by target and method.
            InventoryManager.OnInventoryModified += new InventoryManager.InventoryModifiedHandler(OnInventoryChanged);

            GlobalEventDispatcher.DispatchEvent("PRODUCTION_MENU_QUEUE_INITIALIZED", this);
        }

        protected override void OnMenuDisabled()
        {
            base.OnMenuDisabled();

            // OnGoodProduced must be removed while Building is still set, because the next line
            // clears the reference that removal needs.
            if (Building != null)
            {
                Building.OnGoodProduced -= OnGoodProduced;
                Building = null;
            }

            if (buildingBonusButton != null)
            {
                buildingBonusButton.Dispose();
            }

            // Unhooks the Rushed handlers before ReturnAll deactivates every pooled slot for reuse
            // by the next opening.
            ClearProductionSlots();
            productionSlotPool.ReturnAll();

            DestroyIngredientItem();
            InventoryManager.OnInventoryModified -= new InventoryManager.InventoryModifiedHandler(OnInventoryChanged);

            gameObject.SetActive(false);
        }

        /// <summary>
        /// Only one ingredient item exists at a time. A second call does nothing until
        /// DestroyIngredientItem clears the field.
        /// </summary>
        private void CreateIngredientItem()
        {
            if (ingredientItem != null)
            {
                return;
            }

            ingredientItem = GameObjectUtils.InstantiateByComponent<AnimalProductionBuildingMenuIngredientItem>(ingredientItemTemplate);
            ingredientItem.gameObject.SetActive(true);
            // Parents the clone next to the template inside the grid. repositionNow then asks the
            // NGUI grid to lay its children out again.
            ingredientItem.transform.SetParent(ingredientItemTemplate.transform.parent, worldPositionStays: false);
            ingredientItem.Init(ingredientGoodDef);
            ingredientItemGrid.repositionNow = true;
            // These subscriptions are removed again in DestroyIngredientItem before the object is
            // destroyed.
            ingredientItem.DragDropItem.DragDropStartedEvent += OnDragDropStarted;

            TooltipReceiver tooltip = ingredientItem.GetComponent<TooltipReceiver>();
            tooltip.Init();
            tooltip.ShowTooltipEvent += ShowIngredientTooltip;
        }

        private void DestroyIngredientItem()
        {
            if (ingredientItem != null)
            {
                TooltipReceiver tooltip = ingredientItem.GetComponent<TooltipReceiver>();
                tooltip.ShowTooltipEvent -= ShowIngredientTooltip;
                ingredientItem.DragDropItem.DragDropStartedEvent -= OnDragDropStarted;
                GameObject.Destroy(ingredientItem.gameObject);
                ingredientItem = null;
            }
        }

        /// <summary>
        /// Ignores which item changed and refreshes the ingredient count after any inventory
        /// change.
        /// </summary>
        private void OnInventoryChanged(ItemDef.ItemType itemType, string itemId, long itemQuantity, ItemDeltaContext context)
        {
            UpdateIngredientQuantity();
        }

        private void UpdateIngredientQuantity()
        {
            // The state depends only on whether the count is zero, not on how much the recipe
            // requires. A count of 1 shows "EnoughInInventory" even if one unit is not enough to
            // queue the good.
            long itemCount = InventoryManager.InventoryItemCount(ingredientGoodDef.Id);
            if (itemCount == 0)
            {
                ingredientQuantityUIStateController.ChangeState(UI_STATE_INGREDIENT_NOT_ENOUGH_IN_INVENTORY);
            }
            else
            {
                ingredientQuantityUIStateController.ChangeState(UI_STATE_INGREDIENT_ENOUGH_IN_INVENTORY);
            }
            ingredientQuantityLabel.text = itemCount.ToString();
        }

        /// <summary>
        /// Runs every frame while the menu is active and refreshes the timer and rush cost of the
        /// slot in production.
        /// </summary>
        private void LateUpdate()
        {
            UpdateTimer();
        }

        private void UpdateQueue()
        {
            // Clamps the unlocked slot count to 1..6. One extra slot is shown as Locked unless the
            // model is already at MaxQueueSize. For example, QueueSize 3 and MaxQueueSize 5 give
            // queueSize 3 and anchorIndex 4, so the state is "Anchor4", the container is at index
            // 3, and slots 1 to 3 are unlocked while slot 4 is Locked.
            int queueSize = Mathf.Min(MAX_PRODUCTION_SLOTS, Mathf.Max(MIN_PRODUCTION_SLOTS, Building.Model.QueueSize));
            int anchorIndex = (queueSize >= Building.Model.MaxQueueSize) ? queueSize : (queueSize + 1);
            productionSlotsAnchorUIController.ChangeState(PRODUCTION_SLOT_ANCHOR_STATE_PREFIX + anchorIndex);
            Transform anchorContainer = productionSlotAnchorPointContainers[anchorIndex - 1];

            AnimalProductionBuildingMenuSlot lastInstance = null;

            List<string> goodsInQueue = Building.Model.QueuedGoodIds;

            for (int i = 0; i < anchorIndex; i++)
            {
                Transform anchorTransform = anchorContainer.FindChild((i + 1).ToString());
                // Existing slots are reparented and reused. Missing ones are taken from the pool
                // and get the Rushed handler once, when they are added to the list.
                if (productionSlots.Count <= i)
                {
                    AnimalProductionBuildingMenuSlot instance = productionSlotPool.Retreive();
                    instance.transform.SetParent(anchorTransform, worldPositionStays: false);
                    instance.Rushed += OnProductionSlotRushed;

                    productionSlots.Add(instance);
                }
                else
                {
                    productionSlots[i].transform.SetParent(anchorTransform, worldPositionStays: false);
                }

                AnimalProductionBuildingMenuSlot slot = productionSlots[i];
                // The collider starts disabled and is enabled only for InProduction and Filled
                // slots.
                slot.BoxCollider.enabled = false;

                if (i < queueSize)
                {
                    GoodsDef queuedGood = (i < goodsInQueue.Count) ? GoodsManager.GetGoodsDef(goodsInQueue[i]) : null;
                    // An empty slot becomes Ready only if it is the first slot or follows an
                    // InProduction or Filled slot, so only the first empty slot after the queued
                    // goods accepts a drop. For example, two queued goods in four slots give
                    // InProduction, Filled, Ready and Unfilled.
                    if (queuedGood == null)
                    {
                        if (i == 0)
                        {
                            slot.SetState("Ready");
                        }
                        else
                        {
                            if (lastInstance != null && (lastInstance.CurrentState == "InProduction" || lastInstance.CurrentState == "Filled"))
                            {
                                slot.SetState("Ready");
                            }
                            else
                            {
                                slot.SetState("Unfilled");
                            }
                        }
                    }
                    else if (i == 0)
                    {
                        // The front queued good is the one being produced, and its slot shows how
                        // many items it will grant.
                        slot.SetState("InProduction");
                        slot.RewardQuantity = producableGoodDef.ProducedItemsGranted;
                        slot.BoxCollider.enabled = true;
                    }
                    else if (i < goodsInQueue.Count)
                    {
                        slot.SetState("Filled");
                        slot.BoxCollider.enabled = true;
                    }
                    else if (i == goodsInQueue.Count)
                    {
                        slot.SetState("Ready");
                    }
                    else
                    {
                        slot.SetState("Unfilled");
                    }
                }
                else
                {
                    // Slots past queueSize show the cost of unlocking one more queue slot.
                    slot.SetState("Locked");
                    slot.SetUnlockData(Building.Model.SlotUnlockCurrencyType, Building.Model.SlotUnlockCurrencyAmount);
                }

                // Remembers this slot so the next iteration can apply the Ready rule.
                lastInstance = slot;
            }
        }

        /// <summary>
        /// Passes both good ids and the building to the animal production tooltip, which is shown
        /// to the left of the ingredient item.
        /// </summary>
        private void ShowIngredientTooltip(GameObject tooltipTarget)
        {
            TooltipManager.TooltipShowSide side = TooltipManager.TooltipShowSide.LEFT;
            PropertyContainer prop = new PropertyContainer();
            prop.Add("ingredient_good_id", ingredientGoodDef.Id);
            prop.Add("produced_good_id", producableGoodDef.Id);
            prop.Add("building", Building);

            TooltipManager.ShowTooltip(TooltipManager.TooltipType.ANIMAL_PRODUCTION_BUILDING, side, tooltipTarget.transform, prop);
        }

        /// <summary>
        /// Resets the dragged object's scale, listens for its moves and release, parents it under
        /// the ingredient container, and highlights the Ready slot.
        /// </summary>
        private void OnDragDropStarted(GameObject target)
        {
            target.transform.localScale = Vector3.one;

            currentDragItem = target.GetComponent<SGNUIDragDropItem>();
            currentDragItem.DragDropMovedEvent += OnDragDropMoved;
            currentDragItem.DragDropReleasedEvent += OnDragDropReleased;
            currentDragItem.transform.SetParent(ingredientContainer.transform);

            GlobalEventDispatcher.DispatchEvent("PRODUCTION_MENU_DRAG_BEGIN", producableGoodDef.Id);

            HighlightNextAvailableSlot();
        }

        /// <summary>
        /// Runs on every move event, so one drag can queue several goods. After each success
        /// UpdateQueue makes the next empty slot Ready, and passing over it queues again until the
        /// queue is full.
        /// </summary>
        private void OnDragDropMoved(Vector2 delta)
        {
            // Check for sufficient slots available
            if (Building.Model.QueuedGoodIds.Count >= Building.Model.QueueSize)
            {
                return;
            }

            AnimalProductionBuildingMenuSlot slot = GetSlotByTransform(currentDragItem.transform);

            if (slot != null && slot.CurrentState == "Ready")
            {
                TryPlaceInQueue(producableGoodDef.Id);
            }
        }

        /// <summary>
        /// A release outside all slots is reported as a queue failure. Successes were already
        /// reported while the item moved, so a release over a slot dispatches nothing here.
        /// </summary>
        private void OnDragDropReleased(GameObject surface)
        {
            UnhighlightAllSlots();

            AnimalProductionBuildingMenuSlot slot = GetSlotByTransform(currentDragItem.transform);
            if (slot == null)
            {
                GlobalEventDispatcher.DispatchEvent("PRODUCTION_MENU_QUEUE_FAILURE", producableGoodDef.Id);
            }

            currentDragItem.DragDropMovedEvent -= OnDragDropMoved;
            currentDragItem.DragDropReleasedEvent -= OnDragDropReleased;
            currentDragItem = null;
        }

        /// <summary>
        /// Unlike DestroyDragDropItem, this destroys the dragged object outright instead of
        /// stopping the drag.
        /// </summary>
        public void CancelDrag()
        {
            UnhighlightAllSlots();
            if (currentDragItem != null)
            {
                currentDragItem.DragDropMovedEvent -= OnDragDropMoved;
                currentDragItem.DragDropReleasedEvent -= OnDragDropReleased;
                Destroy(currentDragItem.gameObject);
                currentDragItem = null;
            }
        }

        /// <summary>
        /// Tests the centre of the dragged item's absolute widget bounds against each slot in queue
        /// order. The first slot that contains it wins.
        /// </summary>
        private AnimalProductionBuildingMenuSlot GetSlotByTransform(Transform trans)
        {
            // Use the dragged item's widget bounds to determine if it's over a slot
            Bounds dragBounds = NGUIMath.CalculateAbsoluteWidgetBounds(currentDragItem.transform);

            foreach (AnimalProductionBuildingMenuSlot slot in productionSlots)
            {
                if (slot.ContainsPoint(dragBounds.center))
                {
                    return slot;
                }
            }

            return null;
        }

        /// <summary>
        /// Success refreshes the slots, moves the highlight if a drag is still going on, plays a
        /// sound and jiggles the building once per opening. A MissingIngredients or QueueFull
        /// result reports a failure, shows a popup and ends the current drag. Any other result does
        /// nothing.
        /// </summary>
        private void TryPlaceInQueue(string goodId)
        {
            var result = Building.QueueGood(goodId);
            switch (result)
            {
                case ProductionBuilding.QueueResults.Success:
                    GlobalEventDispatcher.DispatchEvent("PRODUCTION_MENU_QUEUE_SUCCESS", goodId);
                    UpdateQueue();
                    if (currentDragItem != null)
                    {
                        HighlightNextAvailableSlot();
                    }
                    AudioManager.PlayAudio("sfx_start_production_item");

                    if (!itemDraggedInSlot)
                    {
                        Building.Jiggle(null);
                        itemDraggedInSlot = true;
                    }

                    break;
                case ProductionBuilding.QueueResults.MissingIngredients:
                    GlobalEventDispatcher.DispatchEvent("PRODUCTION_MENU_QUEUE_FAILURE", goodId);
                    // The buy-through popup gets OnMissingResourcesBought, so a completed purchase
                    // retries queueing the same good.
                    UIUtil.CreateAndShowMissingResourcesBuyThrough(
                        0,
                        0,
                        producableGoodDef.IngredientsRequirement,
                        UIUtil.MissingResourceIntention.BUY_MISSING,
                        building.Model.BuildingDef.BuildingType,
                        building.Model.BuildingDef.Id,
                        producableGoodDef.Id,
                        OnMissingResourcesBought);

                    DestroyDragDropItem();
                    UnhighlightAllSlots();
                    break;
                case ProductionBuilding.QueueResults.QueueFull:
                    GlobalEventDispatcher.DispatchEvent("PRODUCTION_MENU_QUEUE_FAILURE", goodId);
                    PopupManager.Queue.Push(
                        "generic",
                        null,
                        null,
                        new PropertyContainer(
                            "numButtons", 1,
                            "titleText", LocalizationUtils.Get("oh-no", null),
                            "bodyText", LocalizationUtils.Get("production-queue-is-full", null),
                            "button1Text", LocalizationUtils.Get("ok", null)));

                    DestroyDragDropItem();
                    UnhighlightAllSlots();
                    break;
            }
        }

        /// <summary>
        /// Removes this menu's handlers before stopping the drag, so events the item raises while
        /// it stops do not reach this menu.
        /// </summary>
        private void DestroyDragDropItem()
        {
            if (currentDragItem != null)
            {
                currentDragItem.DragDropMovedEvent -= OnDragDropMoved;
                currentDragItem.DragDropReleasedEvent -= OnDragDropReleased;
                currentDragItem.StopDragging(currentDragItem.gameObject);
                currentDragItem = null;
            }
        }

        /// <summary>
        /// Ignores events from other production buildings. If goods storage is below capacity, it
        /// collects the produced good at the front slot's position.
        /// </summary>
        private void OnGoodProduced(ProductionBuilding building, string goodId)
        {
            if (building != Building)
                return;

            UpdateQueue();

            long currentGoodsInCapacity = InventoryManager.GetStorageInventoryCount("goods");
            int goodsStorageCapacity = PlayerModel.Instance.GoodsStorageCapacity;

            if (currentGoodsInCapacity < goodsStorageCapacity)
            {
                Building.ForceCollectGood(productionSlots[0].transform);
            }

            // A gem-spend confirmation open for a rush no longer applies once the good has
            // finished, so it is hidden.
            if (TooltipManager.ActiveTooltip is HardCurrencySpendConfirmationTooltip)
            {
                TooltipManager.HideTooltip();
            }
        }

        /// <summary>
        /// A premium cost is charged only if enough premium currency is available, and only after
        /// confirmation when the player has ConfirmGemSpend on and the amount is above zero. Any
        /// other currency type goes through TrySpendResources as a soft amount. For example, a cost
        /// of 50 becomes soft 50 and premium 0.
        /// </summary>
        public void OnClickedUnlockQueueSlot()
        {
            string currencyType = Building.Model.SlotUnlockCurrencyType;
            int currencyAmount = Building.Model.SlotUnlockCurrencyAmount;

            if (currencyType == "premium")
            {
                if (UIUtil.PremiumCurrencyAvailable(currencyAmount))
                {
                    if (PlayerModel.Instance.ConfirmGemSpend && currencyAmount > 0)
                    {
                        var slot = GetLockedSlot();
                        TooltipManager.ShowGemSpendConfirmTooltip(slot.transform, TooltipManager.TooltipShowSide.TOP, ConfirmUnlockSlot);
                    }
                    else
                    {
                        ConfirmUnlockSlot();
                    }
                }
            }
            else
            {
                int softCurrencyAmount = currencyType == "premium" ? 0 : currencyAmount;
                int premiumCurrencyAmount = currencyType == "premium" ? currencyAmount : 0;

                // OnUnlockSlotSuccess is called here when spending succeeds at once, and is also
                // passed as the callback for a purchase made through the missing-resources flow.
                if (UIUtil.TrySpendResources(
                    softCurrencyAmount,
                    premiumCurrencyAmount,
                    null,
                    UIUtil.MissingResourceIntention.CONSUME_REMAINING,
                    building.Model.BuildingDef.BuildingType,
                    building.Model.BuildingDef.Id,
                    null,
                    OnUnlockSlotSuccess))
                {
                    OnUnlockSlotSuccess();
                }
            }
        }

        /// <summary>
        /// Charges the premium unlock cost and then adds the slot.
        /// </summary>
        private void ConfirmUnlockSlot()
        {
            PlayerModel.Instance.CurrencyConsume(
                "premium",
                Building.Model.SlotUnlockCurrencyAmount).Apply();
            OnUnlockSlotSuccess();
        }

        /// <summary>
        /// The last slot is the Locked one whenever the queue is below MaxQueueSize, and it serves
        /// as the tooltip anchor.
        /// </summary>
        private AnimalProductionBuildingMenuSlot GetLockedSlot()
        {
            return productionSlots[productionSlots.Count - 1];
        }

        /// <summary>
        /// At most one slot is scaled up: the first one in the Ready state.
        /// </summary>
        private void HighlightNextAvailableSlot()
        {
            UnhighlightAllSlots();

            foreach (AnimalProductionBuildingMenuSlot slot in productionSlots)
            {
                if (slot.CurrentState == "Ready")
                {
                    LeanTween.scale(slot.gameObject, productionSlotScaleUpAmount, productionSlotScaleUpTime);
                    return;
                }
            }
        }

        /// <summary>
        /// Cancels any running tween before resetting the scale, so a running tween cannot scale
        /// the slot up again.
        /// </summary>
        private void UnhighlightAllSlots()
        {
            foreach (AnimalProductionBuildingMenuSlot slot in productionSlots)
            {
                LeanTween.cancel(slot.gameObject);
                slot.CachedTransform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Increments the model's QueueSize and lays the slots out again. For example, going from 3
        /// to 4 with MaxQueueSize 5 makes anchorIndex 5, with a new Locked slot at the end.
        /// </summary>
        private void OnUnlockSlotSuccess()
        {
            Building.Model.QueueSize++;
            UpdateQueue();
        }

        /// <summary>
        /// Retries after a purchase. The drag has already ended by then, so a success does not move
        /// the highlight.
        /// </summary>
        private void OnMissingResourcesBought()
        {
            TryPlaceInQueue(producableGoodDef.Id);
        }

        private bool TryRushProduction()
        {
            if (UIUtil.PremiumCurrencyAvailable(Building.GetRushProductionCost())
                && Building.TryRushAllGoodsProduction())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The front slot shows a TimeSpan equal to the building timer's remaining seconds, and a
        /// rush cost priced from those same seconds.
        /// </summary>
        private void UpdateTimer()
        {
            // only update if currently producing
            if (Building != null && Building.ActiveGoodSecondsToCompletion > 0 && productionSlots.Count > 0)
            {
                productionSlots[0].TimeRemaining = ServerTimestampManager.Now.AddSeconds(building.Timer.SecondsRemaining) - ServerTimestampManager.Now;
                productionSlots[0].RushCost = EconomyManager.GetRushCost("production", building.Timer.SecondsRemaining);
            }
        }

        /// <summary>
        /// Only unhooks and forgets the slots. Returning them to the pool is left to the caller.
        /// </summary>
        private void ClearProductionSlots()
        {
            foreach (var slot in productionSlots)
            {
                slot.Rushed -= OnProductionSlotRushed;
            }
            productionSlots.Clear();
        }


        /// <summary>
        /// Prices the rush from the seconds remaining now. It asks for confirmation only when the
        /// player has ConfirmGemSpend on, the cost is above zero and no paid rush has happened
        /// since the menu opened. Without enough premium currency, it shows the missing-currency
        /// popup instead.
        /// </summary>
        private void OnProductionSlotRushed(object sender, EventArgs e)
        {
            int rushCost = EconomyManager.GetRushCost("production", building.Timer.SecondsRemaining);

            if (PlayerModel.Instance.CurrencyBalance("premium") >= rushCost)
            {
                if (PlayerModel.Instance.ConfirmGemSpend && rushCost > 0 && showConfirmGemSpendTooltip)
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
                UIUtil.ShowMissingHardCurrencyPopup(rushCost);
            }
        }

        private void ConfirmProductionSlotRushed()
        {
            // The cost is computed again at confirmation time, so it reflects any time that passed
            // while the tooltip was open.
            int rushCost = EconomyManager.GetRushCost("production", building.Timer.SecondsRemaining);

            ProductionBuilding producer = building as ProductionBuilding;

            // Records one hurried item of the active good, paid in gems, for the producer's
            // building type and id.
            AnalyticsManager.TrackEvent(
                new ItemHurryTracking(
                    producer.ActiveGoodId,
                    1,
                    "Gems",
                    rushCost,
                    producer.Model.BuildingDef.BuildingType,
                    producer.Model.BuildingDef.Id));

            ActionTracker.Track(ActionTracker.ConstructPath(producer.ActiveGoodId, "goodrushed"), 1);

            PlayerModel.Instance.CurrencyConsume(
                    "premium",
                    rushCost).Apply();
            producer.ForceCompleteActiveGood();
            // A free rush leaves the confirmation enabled. Only a paid rush turns it off for the
            // rest of this opening.
            if (rushCost > 0)
            {
                showConfirmGemSpendTooltip = false;
            }
        }
    }
}
