/*
 * Shows one order's load panel: the required good's icon with an owned/required count, the load
 * button's state, and XP and coin rewards with any bonus. When the order carries a cooldown timer
 * id, it shows a countdown and the premium-currency cost of skipping it instead. The owner fills
 * an OrderRequirements struct and calls Init, or assigns OrderModel later, and both pick the view
 * from CooldownTimerId. Button handlers spend goods or currency and then report back through the
 * struct's callbacks, passing LoadTarget so the owner can tell which order acted. LateUpdate
 * refreshes the countdown and its cost each frame once a cooldown timer has been fetched.
 */
using System;
using System.Collections.Generic;
using Core;
using Talrora.Analytics;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using static Talrora.DataModel.TrainModel;
using Talrora.Managers;
using Talrora.UI;
using Talrora.UI.Popup;
using Talrora.UI.State;
using Talrora.UI.Tooltips;
using Talrora.Utils;
using TMPro;
using UnityEngine;

namespace Talrora.GameStates.World {
    /// <summary>
    /// A MonoBehaviour, so Unity calls LateUpdate; the serialized fields below are assigned in the
    /// inspector.
    /// </summary>
    public class NewOrderSystemLoadingPanel : MonoBehaviour {
        public static readonly string ASSET_ID = "NewOrderSystemLoadingPanel";

        /// <summary>
        /// State names passed to the UIStateController fields. Any DefaultUIState the owner
        /// supplies goes to mainStateController unchanged, so it should be one of these placement
        /// names.
        /// </summary>
        public const string UI_STATE_ON_TOP_TALL = "OnTopTall";
        public const string UI_STATE_ON_BOTTOM_TALL = "OnBottomTall";
        public const string UI_STATE_ON_TOP = "OnTop";
        public const string UI_STATE_ON_TOP_NO_ARROWS_NO_TRASH = "OnTopNoArrowsNoTrash";
        public const string UI_STATE_ON_BOTTOM = "OnBottom";
        public const string UI_STATE_COOLDOWN_ON_TOP = "CoolDownOnTop";
        public const string UI_STATE_COOLDOWN_ON_BOTTOM = "CoolDownOnBottom";
        public const string UI_STATE_AFFORDABLE = "Affordable";
        public const string UI_STATE_UNAFFORDABLE = "Unaffordable";
        public const string UI_STATE_BTN_FILLABLE = "BtnFillable";
        public const string UI_STATE_BTN_NOT_FILLABLE = "BtnNotFillable";
        public const string UI_STATE_BTN_TXT_COSTS_GEMS = "CostsGems";
        public const string UI_STATE_BTN_TXT_COSTS_FREE = "Free";
        public const string UI_STATE_BONUS = "Bonus";
        public const string UI_STATE_NO_BONUS = "NoBonus";

        private const string LOAD_BUTTON_CHECKMARK_RICH_TEXT = "<sprite=\"TextInLine\" name=\"checkmark\">";

        [Header("UI Variables")]
        [SerializeField]
        private UIAsyncTexture requiredItemTexture;
        [SerializeField]
        private TextMeshPro requiredItemValueLabel;
        [SerializeField]
        private TextMeshPro loadButtonLabel;
        [SerializeField]
        private TextMeshPro refreshTimerLabel;
        [SerializeField]
        private TextMeshPro refreshButtonLabel;
        /// <summary>
        /// Read by callers through TargetNextOrderDelay; this panel only exposes the value.
        /// </summary>
        [SerializeField]
        private float targetNextOrderDelay = 0.5f;
        [SerializeField]
        private float targetNextOrderCameraMoveDuration = 0.5f;
        /// <summary>
        /// Shown or hidden as a whole by EnableArrowButtons.
        /// </summary>
        [SerializeField]
        private GameObject arrowButtonsContainer;

        [SerializeField]
        private UIStateController mainStateController;
        [SerializeField]
        private UIStateController requirementsTextStateController;
        [SerializeField]
        private UIStateController loadButtonStateController;
        [SerializeField]
        private UIStateController refreshButtonTextStateController;

        [SerializeField]
        private TooltipReceiver requiredItemTooltip;

        [SerializeField]
        private UIButton ctaButton;

        /// <summary>
        /// Both the base and override XP labels are filled on every refresh, and this controller's
        /// Bonus or NoBonus state decides how they appear.
        /// </summary>
        [SerializeField]
        private UIStateController xpValueStateController;
        [SerializeField]
        private TextMeshPro baseXPLabel;
        [SerializeField]
        private TextMeshPro overrideXPLabel;
        [SerializeField]
        private UIStateController softCurrencyValueStateController;
        [SerializeField]
        private TextMeshPro baseSoftCurrencyLabel;
        [SerializeField]
        private TextMeshPro overrideSoftCurrencyLabel;

        private Transform cachedTransform;
        /// <summary>
        /// Held by value because OrderRequirements is a struct, so the OrderModel setter changes
        /// only this copy and not the caller's.
        /// </summary>
        private OrderRequirements orderRequirements;
        /// <summary>
        /// Snapshot taken in InitLoadView. The load button state and OnLoadButtonClicked both rely
        /// on it, and it is not re-read until the load view is rebuilt.
        /// </summary>
        private int numRequiredGoodsInInventory;
        /// <summary>
        /// Null until InitCooldownView runs, which keeps UpdateTimer idle. The refresh handlers
        /// read it, so they need the cooldown view to have been shown.
        /// </summary>
        private WorldTimerManager.WorldTimer cooldownTimer;
        /// <summary>
        /// Built on each load click and sent from ConfirmLoadItems; a later click replaces it.
        /// </summary>
        private OrderBoardCoinsEarnedTracking queuedCoinRewardTracking;

        /// <summary>
        /// Everything the owner supplies: the order, the object handed back to every callback, and
        /// the callbacks themselves. Any callback may be null and is then skipped.
        /// </summary>
        public struct OrderRequirements {
            public BaseOrderModel OrderModel { get; set; }
            public GameObject LoadTarget { get; set; }
            /// <summary>
            /// Receives the load target plus the deltas from adding XP and coins, in that order.
            /// </summary>
            public Action<GameObject, List<IDeltaContext>> OrderFilledCallback { get; set; }
            public Action<GameObject> OrderTrashedCallback { get; set; }
            public Action<GameObject> OrderRefreshedCallback { get; set; }
            public Action<GameObject> LeftArrowClickedCallback { get; set; }
            public Action<GameObject> RightArrowClickedCallback { get; set; }
            public Transform CoinDooberTweenDesintation { get; set; }
            public Transform ParentTransform { get; set; }
            public Vector3 PositionOffset { get; set; }
            public string DefaultUIState { get; set; }
        }

        /// <summary>
        /// An empty or null CooldownTimerId selects the load view, and any other value selects the
        /// cooldown view. OrderModel must be set, since it is read right away.
        /// </summary>
        public void Init(OrderRequirements orderRequirements) {
            this.orderRequirements = orderRequirements;

            if (string.IsNullOrEmpty(orderRequirements.OrderModel.CooldownTimerId)) {
                InitLoadView();
            }
            else {
                InitCooldownView();
            }
        }

        /// <summary>
        /// Removes the tooltip handler that InitLoadView added, so the receiver no longer calls
        /// into this panel.
        /// </summary>
        public void Dispose() {
            requiredItemTooltip.ShowTooltipEvent -= OnShowTooltip;
        }

        private void InitLoadView() {
        // A hard-currency spend confirmation tooltip that is open is closed whenever the load view
        // is built; other tooltip types stay open.
        if (TooltipManager.ActiveTooltip is HardCurrencySpendConfirmationTooltip) {
            TooltipManager.HideTooltip();
        }

        // Falls back to OnTop when the owner gave no DefaultUIState.
        string desiredDefaultState = !string.IsNullOrEmpty(orderRequirements.DefaultUIState) ? orderRequirements.DefaultUIState : UI_STATE_ON_TOP;
        mainStateController.ChangeState(desiredDefaultState);

        GoodsDef requiredItemDef = ItemManager.GetItemDef<GoodsDef>(orderRequirements.OrderModel.RequiredGoodId);
        requiredItemTexture.SetTextureAssetId(requiredItemDef.IconAssetId);

        numRequiredGoodsInInventory = (int)InventoryManager.InventoryItemCount(orderRequirements.OrderModel.RequiredGoodId);

        // For example, 3 owned against 5 required gives Unaffordable and the label "3/5". Owning 5
        // or more gives Affordable.
        if (numRequiredGoodsInInventory >= orderRequirements.OrderModel.RequiredGoodCount) {
            requirementsTextStateController.ChangeState(UI_STATE_AFFORDABLE);
        }
        else {
            requirementsTextStateController.ChangeState(UI_STATE_UNAFFORDABLE);
        }

        requiredItemValueLabel.text = string.Format("{0}/{1}", numRequiredGoodsInInventory, orderRequirements.OrderModel.RequiredGoodCount);
        
        SetLoadButtonText();
        SetRewardsText();

        // Removing before adding keeps a single subscription when InitLoadView runs again through
        // the OrderModel setter. Removing a handler that is not attached does nothing.
        requiredItemTooltip.ShowTooltipEvent -= OnShowTooltip;
        requiredItemTooltip.ShowTooltipEvent += OnShowTooltip;
    }

        /// <summary>
        /// Fetching the timer is what starts the per-frame countdown in UpdateTimer. The load
        /// labels are left as they were.
        /// </summary>
        private void InitCooldownView() {
            cooldownTimer = WorldTimerManager.GetTimer(orderRequirements.OrderModel.CooldownTimerId);

            mainStateController.ChangeState(UI_STATE_COOLDOWN_ON_TOP);
            requirementsTextStateController.ChangeState(UI_STATE_COOLDOWN_ON_TOP);
        }

        /// <summary>
        /// Uses the same owned-versus-required test as the requirements text, so the button and the
        /// count label always agree.
        /// </summary>
        private void SetLoadButtonText() {
            loadButtonLabel.text = LocalizationUtils.Get("load");

            if (numRequiredGoodsInInventory >= orderRequirements.OrderModel.RequiredGoodCount) {
                loadButtonStateController.ChangeState(UI_STATE_BTN_FILLABLE);
            }
            else {
                loadButtonStateController.ChangeState(UI_STATE_BTN_NOT_FILLABLE);
            }
        }

        public void EnableArrowButtons(bool enable) {
            arrowButtonsContainer.SetActive(enable);
        }

        /// <summary>
        /// Both labels of each pair are always written. The Bonus state is chosen only when the
        /// modified value differs from the base value.
        /// </summary>
        private void SetRewardsText() {
            int baseXp;
            int modifiedXp;
            if (GetRewardXPValue(out baseXp, out modifiedXp)) {
                xpValueStateController.ChangeState(UI_STATE_BONUS);
            }
            else {
                xpValueStateController.ChangeState(UI_STATE_NO_BONUS);
            }
            baseXPLabel.text = LocalizationUtils.Get("icon_value", new Dictionary<string, string> {{ "{ICON}", "xp-icon"}, {"{VALUE}", baseXp.ToString()}});
            overrideXPLabel.text = LocalizationUtils.Get("icon_value", new Dictionary<string, string> { { "{ICON}", "xp-icon" }, { "{VALUE}", modifiedXp.ToString() } });

            int baseCoins;
            int modifiedCoins;
            if (GetRewardCoinValue(out baseCoins, out modifiedCoins)) {
                softCurrencyValueStateController.ChangeState(UI_STATE_BONUS);
            }
            else {
                softCurrencyValueStateController.ChangeState(UI_STATE_NO_BONUS);
            }
            baseSoftCurrencyLabel.text = LocalizationUtils.Get("icon_value", new Dictionary<string, string> { { "{ICON}", "soft-currency-icon" }, { "{VALUE}", baseCoins.ToString() } });
            overrideSoftCurrencyLabel.text = LocalizationUtils.Get("icon_value", new Dictionary<string, string> { { "{ICON}", "soft-currency-icon" }, { "{VALUE}", modifiedCoins.ToString() } });
        }

        /// <summary>
        /// Applies the kitten bonus first (ceiled), then the building bonus keyed by the required
        /// good, and truncates the result to int. For example, if the kitten step turns 10 into 11
        /// and the building step returns 12.7, the result is 12.
        /// </summary>
        public int GetRewardXPValue() {
            int kittenModifiedXpValue = KittenBonusManager.GetCeiledBonusModifiedItemValue(orderRequirements.OrderModel.XpReward, "kitten-bonus-train-xp");
            int buildingModifiedXpValue = (int) BuildingBonusManager.GetBonusModifiedItemValue(orderRequirements.OrderModel.RequiredGoodId, "order-increased-xp", kittenModifiedXpValue);
            return buildingModifiedXpValue;
        }

        /// <summary>
        /// Same computation as the overload above, plus the base value. ConfirmLoadItems pays out
        /// through that overload while SetRewardsText displays this one, so the two must stay in
        /// step.
        /// </summary>
        public bool GetRewardXPValue(out int baseXP, out int modifiedXP) {
            baseXP = orderRequirements.OrderModel.XpReward;
            int kittenModifiedXpValue = KittenBonusManager.GetCeiledBonusModifiedItemValue(orderRequirements.OrderModel.XpReward, "kitten-bonus-train-xp");
            modifiedXP = (int)BuildingBonusManager.GetBonusModifiedItemValue(orderRequirements.OrderModel.RequiredGoodId, "order-increased-xp", kittenModifiedXpValue);
            return baseXP != modifiedXP;
        }

        /// <summary>
        /// Coin counterpart of GetRewardXPValue: kitten bonus first, then building bonus, then
        /// truncation to int.
        /// </summary>
        public int GetRewardCoinValue() {
            int kittenModifiedCoinValue = KittenBonusManager.GetCeiledBonusModifiedItemValue(orderRequirements.OrderModel.CoinReward, "kitten-bonus-train-coin");
            int buildingModifiedCoinValue = (int) BuildingBonusManager.GetBonusModifiedItemValue(orderRequirements.OrderModel.RequiredGoodId, "order-increased-currency", kittenModifiedCoinValue);
            return buildingModifiedCoinValue;
        }

        /// <summary>
        /// Returns true when the bonuses changed the coin reward; this drives the Bonus state in
        /// SetRewardsText.
        /// </summary>
        public bool GetRewardCoinValue(out int baseCoins, out int modifiedCoins) {
            baseCoins = orderRequirements.OrderModel.CoinReward;
            int kittenModifiedCoins = KittenBonusManager.GetCeiledBonusModifiedItemValue(baseCoins, "kitten-bonus-train-coin");
            modifiedCoins = (int)BuildingBonusManager.GetBonusModifiedItemValue(orderRequirements.OrderModel.RequiredGoodId, "order-increased-currency", kittenModifiedCoins);
            return baseCoins != modifiedCoins;
        }

        /// <summary>
        /// Train car orders report the train station's group id and timed-order cargo reports the
        /// timed orders building's group id. Any other order type reports "unknown".
        /// </summary>
        public string GetTrackingCategory() {
            if (orderRequirements.OrderModel is TrainCarModel) {
                return BuildingManager.TrainStationBuilding.Model.BuildingDef.GroupId;
            }
            else if (orderRequirements.OrderModel is TimedOrdersCargoModel) {
                return BuildingManager.TimedOrdersBuilding.Model.BuildingDef.GroupId;
            }
            else {
                return "unknown";
            }
        }

        /// <summary>
        /// Delegates to the concrete order model, with "unknown" for any other type.
        /// </summary>
        public string GetTrackingSource() {
            if (orderRequirements.OrderModel is TrainCarModel) {
                return (orderRequirements.OrderModel as TrainCarModel).GetTrackingSource();
            }
            else if (orderRequirements.OrderModel is TimedOrdersCargoModel) {
                return (orderRequirements.OrderModel as TimedOrdersCargoModel).GetTrackingSource();
            }
            else {
                return "unknown";
            }
        }

        /// <summary>
        /// Runs either directly or as the success continuation of TrySpendResources. Its order is:
        /// send the queued coin event, remove the full required count of goods, grant XP and coins,
        /// then hand the collected deltas to the owner.
        /// </summary>
        private void ConfirmLoadItems() {
            if (queuedCoinRewardTracking != null) {
                AnalyticsManager.TrackEvent(queuedCoinRewardTracking);
            }

            InventoryManager.RemoveConsumedItem(orderRequirements.OrderModel.RequiredGoodId, orderRequirements.OrderModel.RequiredGoodCount, GetTrackingCategory(), GetTrackingSource(), null);

            List<IDeltaContext> loadEarnedResults = new List<IDeltaContext>();
            // XP is granted as uint, so the bonus-modified value is cast here.
            loadEarnedResults.Add(PlayerModel.Instance.AddXp((uint) GetRewardXPValue())); 
            loadEarnedResults.Add(PlayerModel.Instance.CurrencyAdd("soft", GetRewardCoinValue(), "soft", true, null));

            if (orderRequirements.OrderFilledCallback != null) {
                orderRequirements.OrderFilledCallback(orderRequirements.LoadTarget, loadEarnedResults);
            }
        }

        /// <summary>
        /// Runs every frame after Update.
        /// </summary>
        private void LateUpdate() {
            UpdateTimer();
        }

        private void UpdateTimer() {
            if (cooldownTimer != null) {
                // Produces a span of about SecondsRemaining seconds for the countdown formatter.
                TimeSpan timeSpan = ServerTimestampManager.Now.AddSeconds(cooldownTimer.SecondsRemaining) - ServerTimestampManager.Now;
                refreshTimerLabel.text = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", timeSpan);
                // The rush cost depends on the remaining seconds, so it is recomputed on every
                // tick.
                SetRefreshCost();
            }
        }

        /// <summary>
        /// A cost of zero or less shows the free label; otherwise the gem cost is shown with the
        /// hard-currency icon.
        /// </summary>
        private void SetRefreshCost() {
            int refreshCooldownCost = EconomyManager.GetRushCost("train-cooldown", cooldownTimer.SecondsRemaining);

            if (refreshCooldownCost > 0) {
                refreshButtonTextStateController.ChangeState(UI_STATE_BTN_TXT_COSTS_GEMS);

                refreshButtonLabel.text = LocalizationUtils.Get("get-now-value-icon", 
                    new Dictionary<string, string> { { "{ICON}", "hard-currency-icon" },{"{VALUE}", refreshCooldownCost.ToString()} });
            } else {
                refreshButtonTextStateController.ChangeState(UI_STATE_BTN_TXT_COSTS_FREE);
                refreshButtonLabel.text = LocalizationUtils.Get("cost-free");
            }
        }

        /// <summary>
        /// Looks up the transform on first read and reuses it afterwards.
        /// </summary>
        public Transform CachedTransform {
            get {
                if (cachedTransform == null) {
                    cachedTransform = transform;
                }

                return cachedTransform;
            }
        }

        /// <summary>
        /// Write-only. It swaps the order while keeping the callbacks and target, then rebuilds the
        /// view the same way Init does.
        /// </summary>
        public BaseOrderModel OrderModel {
            set {
                orderRequirements.OrderModel = value;

                if (string.IsNullOrEmpty(orderRequirements.OrderModel.CooldownTimerId)) {
                    InitLoadView();
                }
                else {
                    InitCooldownView();
                }
            }
        }

        public float TargetNextOrderDelay {
            get {
                return targetNextOrderDelay;
            }
        }

        public float TargetNextOrderCameraMoveDuration {
            get {
                return targetNextOrderCameraMoveDuration;
            }
        }

        /// <summary>
        /// The coin tracking event is built here but sent only from ConfirmLoadItems. When the
        /// snapshot count is short, the goods go through TrySpendResources with the buy-missing
        /// intention and ConfirmLoadItems as its continuation. Otherwise the load is confirmed at
        /// once.
        /// </summary>
        public void OnLoadButtonClicked() {
            string trackingCategory = GetTrackingCategory();
            string trackingSource = GetTrackingSource();

            queuedCoinRewardTracking = new OrderBoardCoinsEarnedTracking(trackingSource, 1, "Coins", GetRewardCoinValue(), trackingCategory);

            if (numRequiredGoodsInInventory < orderRequirements.OrderModel.RequiredGoodCount) {
                Dictionary<string, long> missingInventoryResources = new Dictionary<string, long>() { { orderRequirements.OrderModel.RequiredGoodId, orderRequirements.OrderModel.RequiredGoodCount } };
                UIUtil.TrySpendResources(0, 0, missingInventoryResources, UIUtil.MissingResourceIntention.BUY_MISSING, trackingCategory, trackingSource,
                    orderRequirements.OrderModel.RequiredGoodId, ConfirmLoadItems);
            }
            else {
                ConfirmLoadItems();
            }
        }

        /// <summary>
        /// Opens a two-button confirmation popup. ConfirmTrashOrder is queued as its callback, and
        /// nothing is removed here.
        /// </summary>
        public void OnTrashOrderButtonClicked() {
            PropertyContainer confirmTrashProps = new PropertyContainer(new object[] {
                "numButtons", 2,
                "titleText", LocalizationUtils.Get("trash-train-car-header"),
                "bodyText", LocalizationUtils.Get("trash-train-car-body"),
                "button1Text", LocalizationUtils.Get("yes"),
                "button1Style", GenericPopup.ButtonStyle.Neutral,
                "button2Text", LocalizationUtils.Get("no"),
                "button2Style", GenericPopup.ButtonStyle.Positive });

            PopupManager.Queue.Push("generic", ConfirmTrashOrder, null, confirmTrashProps, string.Empty);
        }

        /// <summary>
        /// The popup argument is ignored; the owner does the actual trashing through
        /// OrderTrashedCallback.
        /// </summary>
        private void ConfirmTrashOrder(BasePopup popup) {

            if (orderRequirements.OrderTrashedCallback != null) {
                orderRequirements.OrderTrashedCallback(orderRequirements.LoadTarget);
            }
        }

        /// <summary>
        /// Needs cooldownTimer to be set. When PremiumCurrencyAvailable returns false, this method
        /// does nothing more. With gem-spend confirmation on and a positive cost, a tooltip under
        /// ctaButton asks first. Otherwise the refresh is confirmed immediately.
        /// </summary>
        public void OnRefreshOrderbuttonClicked() {
            int refreshCooldownCost = EconomyManager.GetRushCost("train-cooldown", cooldownTimer.SecondsRemaining);

            if (UIUtil.PremiumCurrencyAvailable(refreshCooldownCost)) {
                if (PlayerModel.Instance.ConfirmGemSpend && refreshCooldownCost > 0) {
                    TooltipManager.ShowGemSpendConfirmTooltip(ctaButton.transform, TooltipManager.TooltipShowSide.BOTTOM, ConfirmRefreshOrder);
                } else {
                    ConfirmRefreshOrder();
                }
            }
        }

        /// <summary>
        /// The cost is recomputed at confirm time because time passes while the tooltip is open.
        /// The event is tracked, the premium currency is consumed and applied, and then the owner
        /// is notified.
        /// </summary>
        private void ConfirmRefreshOrder() {
            int refreshCooldownCost = EconomyManager.GetRushCost("train-cooldown", cooldownTimer.SecondsRemaining);
            BuildingDef trainStationBuildingDef = BuildingManager.TrainStationBuilding.Model.BuildingDef;
            AnalyticsManager.TrackEvent(new ItemHurryTracking("Train cooldown", 1, "Gems", refreshCooldownCost, trainStationBuildingDef.Id));

            PlayerModel.Instance.CurrencyConsume("premium", refreshCooldownCost, null).Apply();

            if (orderRequirements.OrderRefreshedCallback != null) {
                orderRequirements.OrderRefreshedCallback(orderRequirements.LoadTarget);
            }
        }

        /// <summary>
        /// Each arrow only forwards the load target to the owner's callback, if one is set.
        /// </summary>
        public void OnLeftArrowButtonClicked() {
            if (orderRequirements.LeftArrowClickedCallback != null) {
                orderRequirements.LeftArrowClickedCallback(orderRequirements.LoadTarget);
            }
        }

        public void OnRightArrowButtonClicked() {
            if (orderRequirements.RightArrowClickedCallback != null) {
                orderRequirements.RightArrowClickedCallback(orderRequirements.LoadTarget);
            }
        }

        /// <summary>
        /// The tooltip target argument is ignored and the tooltip is anchored to
        /// requiredItemTooltip instead. No tooltip appears when LootManager has no data for the
        /// good.
        /// </summary>
        private void OnShowTooltip(GameObject tooltipTarget) {
            PropertyContainer properties = LootManager.GetTooltipDataForLoot(orderRequirements.OrderModel.RequiredGoodId);
            if (properties == null) {
                return;
            }

            TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY, TooltipManager.TooltipShowSide.LEFT, requiredItemTooltip.transform, properties);
        }
    }
}
