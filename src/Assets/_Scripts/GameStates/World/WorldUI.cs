/*
 * Builds and runs the world-screen HUD. Reset creates the menus that always exist, places them
 * under this transform, and hooks up button, model and inbox events. It also fills the currency,
 * XP and storage widgets with values from PlayerModel. Other menus are built on demand by their
 * Show or Create methods and torn down by Hide or by their own hidden callbacks; those loaded
 * through TryLoadMenu leave an AssetLoadProxy in assetLoadProxyMap so they can be unloaded one at
 * a time or all together in Dispose. Model events stream deltas into the widgets, and clicks
 * become string events sent through DispatchEvent.
 */
using UnityEngine;
using TMPro;
using System;
using System.Collections.Generic;
using Talrora;
using Talrora.DataModel;
using Talrora.UI;
using Talrora.Utils;
using Talrora.Audio;
using Talrora.GameStates.World.Buildings;
using Talrora.GameStates.World.UI;
using Talrora.GameStates.World.UI.Settings;
using Talrora.DebugConsole;
using Talrora.IAP;
using Talrora.Managers;
using Talrora.Social;
using Talrora.Social.Inbox;
using Core;
using Core.AssetManager;
using gs;
using Talrora.UI.Tooltips;
using Talrora.UI.State;
using Talrora.GameStates.World.Fishing;


namespace Talrora.GameStates.World
{
	/// <summary>
	/// Lifecycle runs through the overridden Reset, Begin, OnUpdate and Dispose below. The static
	/// instance is valid only between Reset and Dispose.
	/// </summary>
	public class WorldUI : BaseGameStateContainer
	{
		/// <summary>
		/// Used only by TryLoadMenu to report an asset that failed to load.
		/// </summary>
		private static gs.log.Logger logger = LoggerFactory.GetLogger<WorldUI> ();

		#region internal Constants

        /// <summary>
        /// Debug console property key read by TerrainEditingEnabled and matched in
        /// OnDebugConsolePropertyUpdated.
        /// </summary>
        public const string DEBUG_TERRAIN_EDITING_ENABLED = "terrain-editing-enabled";
        public const string ON_SHOW_QUEST_MENU = "OnShowQuestMenu";
        public const string ON_HIDE_QUEST_MENU = "OnHideQuestMenu";
        /// <summary>
        /// Dispatched by ShowPlaceableShop only when a new shop is instantiated, not when an
        /// existing one is unhidden.
        /// </summary>
        public const string ON_PLACEABLE_SHOP_OPENED = "OnPlaceableShopOpened";
        /// <summary>
        /// Dispatched by ClosePlaceableShop whenever a shop exists, right after the shop is asked
        /// to close.
        /// </summary>
        public const string ON_PLACEABLE_SHOP_CLOSED = "OnPlaceableShopClosed";
        /// <summary>
        /// Raised with the popup properties that AccountLevelRewardsManager passes when level-up
        /// rewards are claimed.
        /// </summary>
        public const string ON_SHOW_FIRE_AND_FORGET_POPUP = "OnShowFireAndForgetPopup";
        /// <summary>
        /// Dispatched by OnVisitPlayer with a PropertyContainer holding worldName and userId.
        /// </summary>
        public const string ON_VISIT_WORLD_EVENT = "OnVisitWorld";
        /// <summary>
        /// State names fed to shopButtonUIStateController: NewItems when the shop badging total is
        /// above zero, Normal otherwise.
        /// </summary>
        public const string STATE_SHOP_BUTTON_NORMAL = "Normal";
		public const string STATE_SHOP_BUTTON_NEWITEMS = "NewItems";
		/// <summary>
		/// These two bracket the city name menu's lifetime: show is sent only after its asset
		/// loads, hide only when an existing menu is destroyed, so they stay paired.
		/// </summary>
		public const string ON_SHOW_MODAL_UI = "OnShowModalUI";
		public const string ON_HIDE_MODAL_UI = "OnHideModalUI";

		#endregion

		#region Instance Variables

		/// <summary>
		/// Backing field for Instance. Reset sets it before any child menu is built, and Dispose
		/// clears it near the end of teardown.
		/// </summary>
		private static WorldUI instance;

		/// <summary>
		/// Each receiver is disposed and the list cleared by CleanupTooltips during Dispose.
		/// </summary>
		private List<TooltipReceiver> tooltipReceivers = new List<TooltipReceiver> ();

		/// <summary>
		/// Cached in Reset. Parent for the region unlock menu and the placeable shop, while other
		/// menus use transform directly.
		/// </summary>
		private Transform cachedTransform;

		[Header ("UI Variables")]
		[SerializeField]
		private LevelProgressWidget levelProgressWidget;
		/// <summary>
		/// The quest log view is parented here instead of under this transform, so its position
		/// follows this container in the hierarchy.
		/// </summary>
		[SerializeField]
		private Transform questLogViewContainer;	

		//
		// Full Screen Panels
		//

		[SerializeField, Tooltip ("Panel containing the soft and hard currency game objects")]
		private UIPanel foregroundPanel;
		
		/// <summary>
		/// Written only by UpdateClientInfoString, which Reset calls and OnUpdate calls again
		/// whenever the client identity changes.
		/// </summary>
		[SerializeField]
		private TextMeshPro buildNumberLabel;
		/// <summary>
		/// Holds the localized soft currency cap text. Rewritten in Reset and in
		/// OnMaxSoftCurrencyChanged with the model's CoinCapacity.
		/// </summary>
		[SerializeField]
		private TextMeshPro softCurrencyCapLabel;
		/// <summary>
		/// Switched between the two shop button states by UpdatePlaceableShopBadge.
		/// </summary>
		[SerializeField]
		private UIStateController shopButtonUIStateController;
		[SerializeField]
		private TextMeshPro shopButtonBadgeLabel;

		/// <summary>
		/// Master gate: while false, ShowHud, ShowButtons and ShowQuestLog do nothing. It is
		/// changed only through the HudEnabled setter.
		/// </summary>
		private bool hudEnabled = true;
		/// <summary>
		/// Second gate, checked only by ShowButtons. HideButtons(true) clears it and
		/// ShowButtons(true) sets it again, so a plain ShowButtons or ShowHud after
		/// HideButtons(true) leaves the buttons hidden.
		/// </summary>
		private bool buttonsEnabled = true;

		[SerializeField, Tooltip ("Manager for invalid action popups")]
		private InvalidActionManager invalidActionManager;
		/// <summary>
		/// Read-only access to the serialized invalid action manager; nothing in this class changes
		/// it.
		/// </summary>
		public InvalidActionManager InvalidActionManager {
			get {
				return invalidActionManager;
			}
		}

		//
		// HUD Regions
		//

		[Header ("HUD Regions")]
		[SerializeField]
		private BasicHudRegion levelProgressRegion;
		/// <summary>
		/// Shown and hidden by ShowHud/HideHud and by ShowCurrencies/HideCurrencies.
		/// </summary>
		[SerializeField]
		private BasicHudRegion currencyStorageRegion;
		[SerializeField]
		private BasicHudRegion settingsRegion;
		[SerializeField]
		private BasicHudRegion shopRegion;
		[SerializeField]
		private SocialHudRegion socialRegion;
		[SerializeField]
		private QuestLogRegion questLogRegion;
		
		/// <summary>
		/// Grouped with the social, shop and settings regions, so it follows every ShowButtons and
		/// HideButtons call.
		/// </summary>
		[SerializeField]
		private BasicHudRegion addHCRegion;

		//
		// Game States
		//

		private PlaceableShop placeableShop;
		private GameObject placeableInfoButtonGO;
		/// <summary>
		/// From here to loadingPanel: the menus built in Reset live for the whole state. The rest
		/// start null, are created by their Show or Create method, and most go back to null when
		/// hidden or destroyed.
		/// </summary>
		private InstantCompleteTimerWidget instantCompleteTimerWidget;
		private ProductionBuildingMenu productionBuildingMenu;
		private AnimalProductionBuildingMenu animalProductionBuildingMenu;
		private DebrisBuildingMenu debrisBuildingMenu;
		private BuildingSwipeMenu buildingSwipeMenu;
		private TownHallBuildingMenu townHallBuildingMenu;
		private StorageBuildingMenu storageBuildingMenu;
		private TimedOrdersWorldMenu timedOrdersWorldMenu;
		private FishingShopMenu fishingShopMenu;
		private HarvestableTreeBuildingMenu harvestableTreeBuildingMenu;
		private FishingUI fishingUI;
		private FeedingMenu feedingMenu;
		private EditPlaceableMenu editPlaceableMenu;
        private RegionUnlockMenu regionUnlockMenu;
        private KittenDescriptionMenu kittenDescriptionMenu;
        private BuildingBonusMenu buildingBonusMenu;
        private FarmBuildingRushHarvestMenu rushHarvestMenu;
		private SocialVH socialVH;
		private SocialHubVH socialHub;
		private CompetitionVH competitionHub;
		private StandaloneInboxMenu standaloneInbox;
        private SettingsMenu settingsMenu;
        private AdditionalSettingsMenu additionalSettingsMenu;
        private LanguageSelectorMenu languageSelectorMenu;
        private LockboxRevealMenu lockboxRevealMenu;
        private ChangeCityNameUI cityNameMenu;
        private QuestLogView questLogView;
		private LoadingMenu loadingPanel;

		/// <summary>
		/// Receives inventory deltas only for items whose storage type is "goods". Its counts are
		/// reset by UpdateStorageWidgets.
		/// </summary>
		[SerializeField]
		private StorageDeltaWidget goodsStorageDeltaWidget;
		/// <summary>
		/// Counterpart of the goods widget for items with storage type "build-mat".
		/// </summary>
		[SerializeField]
		private StorageDeltaWidget buildingMaterialsDeltaWidget;
		[SerializeField]
		private SoftCurrencyWidget softCurrencyWidget;
		[SerializeField]
		private HardCurrencyWidget hardCurrencyWidget;


		/// <summary>
		/// Compared every OnUpdate with ServerIdentityManager.ClientIdentity. Reset empties it, so
		/// the first identity that differs from empty triggers a label refresh.
		/// </summary>
		private string lastKnownClientId = string.Empty;
		/// <summary>
		/// Begun at the end of Reset. Its NewMessagesFetched event drives the inbox badge, and
		/// Dispose unsubscribes and disposes it.
		/// </summary>
		private InboxChecker inboxChecker = new InboxChecker (30f);

		#endregion

        /// <summary>
        /// At most one proxy per asset id. TryLoadMenu adds entries, TryUnloadProxy removes them,
        /// and Dispose unloads whatever is still here.
        /// </summary>
        private Dictionary<string, AssetLoadProxy> assetLoadProxyMap = new Dictionary<string, AssetLoadProxy>();

        #region BaseGameStateContainer

        /// <summary>
        /// Order matters: instance, cachedTransform and PanelManager are set up first, then the
        /// always-present menus are created, then the HUD widgets and regions are initialised.
        /// HideEditPlaceablePanel only runs once editPlaceableMenu exists.
        /// </summary>
        public override void Reset()
		{
			base.Reset ();

			// Set before any child menu is instantiated, so WorldUI.Instance is already valid
			// while they initialise.
			instance = this;
			// Resetting to empty makes the next OnUpdate compare against empty, so the label is
			// refreshed once an identity is known.
			lastKnownClientId = string.Empty;

			cachedTransform = transform;

			// Hands PanelManager this container's panel, the foreground panel, the overlay
			// container's panel and the child named "Veil". PanelManager.Dispose in Dispose undoes
			// this.
			PanelManager.Init (GetComponent <UIPanel> (), foregroundPanel, TalroraGameStateController.Instance.OverlayContainer.GetComponent<UIPanel>(), GameObjectUtils.FindChildComponent<UIPanel>(transform, "Veil"));

			//
			// Update build number.
			//

			UpdateClientInfoString();

			//
			// Bootstrap all sub UI elements.
			//
			instantCompleteTimerWidget = AssetManager.Instance.Instantiate<GameObject> ("InstantCompleteTimerWidget").GetComponent<InstantCompleteTimerWidget> ();
			// Passing false keeps the prefab's local position, rotation and scale under the new
			// parent instead of its world placement. The same pattern repeats for every menu
			// below.
			instantCompleteTimerWidget.transform.SetParent (transform, false);
			instantCompleteTimerWidget.Init ();

			productionBuildingMenu = AssetManager.Instance.Instantiate<GameObject> ("productionbuildingmenu").GetComponent<ProductionBuildingMenu> ();
			productionBuildingMenu.transform.SetParent (transform, false);
			productionBuildingMenu.Init ();

			animalProductionBuildingMenu = AssetManager.Instance.Instantiate<GameObject>("animalproductionbuildingmenu").GetComponent<AnimalProductionBuildingMenu>();
			animalProductionBuildingMenu.transform.SetParent(transform, false);
			animalProductionBuildingMenu.Init();

			harvestableTreeBuildingMenu = AssetManager.Instance.Instantiate<GameObject>("HarvestableTreeBuildingUI").GetComponent<HarvestableTreeBuildingMenu>();
			harvestableTreeBuildingMenu.transform.SetParent(transform, false);
			harvestableTreeBuildingMenu.Init();

			debrisBuildingMenu = AssetManager.Instance.Instantiate<GameObject> ("debrisbuildingmenu").GetComponent<DebrisBuildingMenu> ();
			debrisBuildingMenu.transform.SetParent (transform, false);
			debrisBuildingMenu.Init ();

			editPlaceableMenu = AssetManager.Instance.Instantiate<GameObject> ("editplaceablemenu").GetComponent<EditPlaceableMenu> ();
			editPlaceableMenu.transform.SetParent (transform, false);
			// The four callbacks only dispatch the rotate, store, cancel and confirm events, so
			// the edit menu's buttons reach the world state through DispatchEvent.
			editPlaceableMenu.Init (OnRotatePlaceable, OnStorePlaceable, OnCancelPlaceableEdit, OnConfirmPlaceableEdit);

			questLogView = AssetManager.Instance.Instantiate<GameObject>(QuestLogView.ASSET_ID).GetComponent<QuestLogView>();
			// Parented under the serialized container rather than this transform.
			questLogView.transform.SetParent(questLogViewContainer, false);
			questLogView.Init();

			loadingPanel = AssetManager.Instance.Instantiate<GameObject> ("GlobalLoadingUI").GetComponent<LoadingMenu> ();
			loadingPanel.transform.SetParent (transform, false);
			loadingPanel.Init (null);
			
			// The rush harvest menu comes from the "FarmPlotStatusTooltip" asset.
			rushHarvestMenu = AssetManager.Instance.Instantiate<GameObject>("FarmPlotStatusTooltip").GetComponent<FarmBuildingRushHarvestMenu>();
			rushHarvestMenu.transform.SetParent(transform, false);
			rushHarvestMenu.Init();

			//
			// Register Button Events
			//

			if (settingsRegion != null) {
				// The click handler is bound only when the settings region has its own UIButton.
				// EventDelegate.Set replaces any delegates already on onClick rather than adding
				// another.
				UIButton settingsButton = settingsRegion.GetComponent<UIButton>();
				if (settingsButton != null) {
					EventDelegate.Set (settingsButton.onClick, OnSettingsButtonClicked);
				}
			}

			//
			// Init Huds.
			//

			goodsStorageDeltaWidget.Init();
			// Widgets are initialised before they receive values below, since the Set calls write
			// into them.
			buildingMaterialsDeltaWidget.Init();

			hardCurrencyWidget.Init();
			softCurrencyWidget.Init();
			levelProgressWidget.Init();

			// Every region gets Init here. Dispose disposes the level, currency, social, shop and
			// add-currency regions.
			levelProgressRegion.Init ();
			currencyStorageRegion.Init ();
			settingsRegion.Init ();
			socialRegion.Init ();
			shopRegion.Init ();
			addHCRegion.Init ();

			// Starts with the edit menu disabled until ShowEditPlaceablePanel is called.
			HideEditPlaceablePanel ();

			//
			// Update Huds.
			//
			SetLevelWidgetProgress(PlayerModel.Instance.Xp);
			// Seeds the widgets with absolute values from the model. Everything after this arrives
			// as deltas through the events registered below.
			SetSoftCurrencyWidgetBalance ((uint)PlayerModel.Instance.CurrencyBalance("soft", null), (uint)PlayerModel.Instance.CoinCapacity);
			SetHardCurrencyWidgetBalance ((uint)PlayerModel.Instance.CurrencyBalance("premium", null));
			UpdateStorageWidgets();

			//
			// Register for events
			//

			PlayerModel.Instance.XpChangedEvent += OnXpChanged;
			PlayerModel.Instance.CurrencyChangedEvent += OnCurrencyChanged;
			PlayerModel.Instance.SoftCurrencyCapacityChangedEvent += OnMaxSoftCurrencyChanged;
			AccountLevelRewardsManager.LevelUpRewardsClaimed += OnLevelUpRewardsClaimed;

			// Storage Widgets
			PlayerModel.Instance.GoodsStorageCapacityChangedEvent += OnGoodsStorageCapacityChanged;
			PlayerModel.Instance.BuildingMaterialsStorageCapacityChangedEvent += OnBuildingMaterialsStorageCapacityChanged;
			InventoryManager.OnInventoryModified += OnInventoryModified;

			//
			// Init Tooltips.
			//
			InitTooltips ();

			//
			// Miscs
			//
			softCurrencyCapLabel.text = LocalizationUtils.Get("soft-currency-max", new Dictionary<string, string>() { { "{CURRENCY}", PlayerModel.Instance.CoinCapacity.ToString() } });

			//
			// Listen to Debug Console
			//
			
			DebugConsole.DebugConsole.PropertyUpdated += OnDebugConsolePropertyUpdated;

			//
			// Begin periodic checks
			//

			inboxChecker.NewMessagesFetched += OnNewInboxMessages;
			// Starts the inbox checker's periodic fetching. Dispose stops it through
			// inboxChecker.Dispose.
			inboxChecker.Begin ();
		}

		/// <summary>
		/// Reset and OnUpdate both send build label refreshes through this method, so changing the
		/// label text only needs this one place.
		/// </summary>
		public void UpdateClientInfoString()
		{
			buildNumberLabel.text = string.Empty;
		}

		/// <summary>
		/// Refreshes the shop badge each time the state begins, on top of the refreshes from
		/// level-ups and building inventory changes.
		/// </summary>
		public override void Begin ()
		{
			base.Begin();

			//
			// Sync up HUDs with UI.
			//
			UpdatePlaceableShopBadge();
		}

		public override void OnUpdate (float elapsed)
		{
			base.OnUpdate (elapsed);

			//
			// Update build number label.
			//
			if (ServerIdentityManager.ClientIdentity != lastKnownClientId)
			{
				// The stored identity is updated before the refresh, so the label is rewritten
				// only once per identity change, not every frame.
				lastKnownClientId = ServerIdentityManager.ClientIdentity;
				UpdateClientInfoString();
			}
			
		}

		/// <summary>
		/// Teardown order: inbox checker, tooltips, regions, menus and widgets; then event
		/// unsubscription, proxy unloading and PanelManager; instance is cleared and base.Dispose
		/// runs last. Each block checks for null, so fields never created are skipped.
		/// </summary>
		public override void Dispose ()
		{
			if (inboxChecker != null) {
				inboxChecker.NewMessagesFetched -= OnNewInboxMessages;
				inboxChecker.Dispose ();
			}

			CleanupTooltips ();

			if (levelProgressRegion != null) {
				levelProgressRegion.Dispose ();
				levelProgressRegion = null;
			}

			if (currencyStorageRegion != null) {
				currencyStorageRegion.Dispose ();
				currencyStorageRegion = null;
			}

			if (settingsMenu != null) {
				settingsMenu.Dispose();
				settingsMenu = null;
			}

			if (socialRegion != null) {
				socialRegion.Dispose ();
				socialRegion = null;
			}

			if (shopRegion != null)
			{
				shopRegion.Dispose();
				shopRegion = null;
			}

			if (addHCRegion != null)
			{
				addHCRegion.Dispose();
				addHCRegion = null;
			}

			if (placeableShop != null) {
				placeableShop.Dispose ();
				placeableShop = null;
			}

			if (instantCompleteTimerWidget != null) {
				instantCompleteTimerWidget.Dispose ();
				instantCompleteTimerWidget = null;
			}

			if (productionBuildingMenu != null) {
				productionBuildingMenu.Dispose ();
				productionBuildingMenu = null;
			}
			
			if (animalProductionBuildingMenu != null) {
				animalProductionBuildingMenu.Dispose ();
				animalProductionBuildingMenu = null;
			}

			// Unlike most of the menus above, this one also has its GameObject destroyed here.
			if (harvestableTreeBuildingMenu != null) {
				harvestableTreeBuildingMenu.Dispose ();
				Destroy(harvestableTreeBuildingMenu.gameObject);
				harvestableTreeBuildingMenu = null;
			}
			
			if (debrisBuildingMenu != null) {
				debrisBuildingMenu.Dispose ();
				debrisBuildingMenu = null;
			}

			if (buildingSwipeMenu != null) {
				buildingSwipeMenu.Dispose ();
				buildingSwipeMenu = null;
			}

			if (townHallBuildingMenu != null) {
				townHallBuildingMenu.Dispose ();
				townHallBuildingMenu = null;
			}

			if (editPlaceableMenu != null) {
				editPlaceableMenu.Dispose ();
				editPlaceableMenu = null;
			}
				
			if (storageBuildingMenu != null) {
				storageBuildingMenu.Dispose();
				storageBuildingMenu = null;
			}

			if (competitionHub != null) {
				competitionHub.Dispose ();
				competitionHub = null;
			}

			if (socialHub != null) {
				socialHub.Dispose ();
				socialHub = null;
			}

			if (socialVH != null) {
				socialVH.Dispose ();
				socialVH = null;
			}

			if (buildingBonusMenu != null) {
				buildingBonusMenu.Dispose();
				buildingBonusMenu = null;
			}

			if (rushHarvestMenu != null) {
				rushHarvestMenu.Dispose();
				rushHarvestMenu = null;
			}
			
			// Both methods do their own null check, dispose, destroy and clear their field.
			DestroyFishingUI();
			DestroyFeedingMenu();

			if (goodsStorageDeltaWidget != null) {
				goodsStorageDeltaWidget.Dispose();
				goodsStorageDeltaWidget = null;
			}

			if (buildingMaterialsDeltaWidget != null) {
				buildingMaterialsDeltaWidget.Dispose();
				buildingMaterialsDeltaWidget = null;
			}

			if (hardCurrencyWidget != null) {
				hardCurrencyWidget.Dispose();
				hardCurrencyWidget = null;
			}

			if (softCurrencyWidget != null) {
				softCurrencyWidget.Dispose();
				softCurrencyWidget = null;
			}

			if (levelProgressWidget != null) {
				levelProgressWidget.Dispose();
				levelProgressWidget = null;
			}

            if(regionUnlockMenu != null)
            {
                regionUnlockMenu.Dispose();
                Destroy(regionUnlockMenu.gameObject);
                regionUnlockMenu = null;
            }

            if(fishingUI != null)
            {
                Destroy(fishingUI.gameObject);
                fishingUI = null;
            }

            if (questLogView != null)
            {
                questLogView.Dispose();
                Destroy(questLogView.gameObject);
                questLogView = null;
            }

            if (loadingPanel != null)
			{
				loadingPanel.Dispose();
				Destroy(loadingPanel.gameObject);
				loadingPanel = null;
			}

			//
			// Unregister Events.
			//
			PlayerModel.Instance.XpChangedEvent -= OnXpChanged;
			PlayerModel.Instance.CurrencyChangedEvent -= OnCurrencyChanged;
			PlayerModel.Instance.SoftCurrencyCapacityChangedEvent -= OnMaxSoftCurrencyChanged;
			AccountLevelRewardsManager.LevelUpRewardsClaimed -= OnLevelUpRewardsClaimed;

			// Storage Widgets
			PlayerModel.Instance.GoodsStorageCapacityChangedEvent -= OnGoodsStorageCapacityChanged;
			PlayerModel.Instance.BuildingMaterialsStorageCapacityChangedEvent -= OnBuildingMaterialsStorageCapacityChanged;
			InventoryManager.OnInventoryModified -= OnInventoryModified;

			DebugConsole.DebugConsole.PropertyUpdated -= OnDebugConsolePropertyUpdated;

            // Unloads proxies that are still registered, including those of menus that were closed
            // without TryUnloadProxy.
            foreach (var proxy in assetLoadProxyMap.Values)
            {
                AssetManager.Instance.UnloadAssets(proxy.LoadId);
            }
            assetLoadProxyMap.Clear();

			PanelManager.Dispose();
			// Cleared after PanelManager is disposed, so Instance returns null for the rest of the
			// state's life.
			instance = null;

			base.Dispose ();
		}

		#endregion

        #region assetload
        //dynamically load and unload small menus as they are used.
        private bool TryLoadMenu(string assetId)
        {
            // Synchronous load: on failure it logs the asset id and returns false, and every
            // caller then skips instantiation and leaves its field as it was.
            var loadResult = AssetManager.Instance.LoadAssetSync(assetId);
            if (!loadResult.Success) 
			{
                logger.Error("Unable to load {0} menu.", assetId);
                return false;
            }
            // Records the proxy under its asset id so a Hide method or Dispose can unload it
            // later.
            AddLoadProxy(assetId, loadResult.AssetLoadProxy);
            return true;
        }

        private void TryUnloadProxy(string assetId)
        {
            // Does nothing for an id that was never loaded or already unloaded, so Hide methods
            // can call it without checking.
            if (assetLoadProxyMap.TryGetValue(assetId, out AssetLoadProxy proxy))
            {
                AssetManager.Instance.UnloadAssets(proxy.LoadId);
                assetLoadProxyMap.Remove(assetId);
            }
        }

        private void AddLoadProxy(string assetId, AssetLoadProxy assetLoadProxy) {
            // If the id is already mapped, the older proxy is unloaded unless it is the same
            // object. Example: loading "townhallbuildingmenu" gives proxy A, and a second load
            // gives B; A is unloaded and B is stored. If B were A, nothing is unloaded.
            if (assetLoadProxyMap.TryGetValue(assetId, out AssetLoadProxy oldProxy)) {
                if (oldProxy != assetLoadProxy) {
                    AssetManager.Instance.UnloadAssets(oldProxy.LoadId);
                }
            }
            assetLoadProxyMap[assetId] = assetLoadProxy;
        }
        #endregion

        #region Tooltips


        private void InitTooltips ()
		{
		}

		private void CleanupTooltips ()
		{
			// Disposes each receiver in order, then empties the list so a second call does
			// nothing.
			for (int i = 0; i < tooltipReceivers.Count; i++) {
				tooltipReceivers [i].Dispose ();
			}
			tooltipReceivers.Clear ();
		}

		#endregion

		#region Visibility Functions

		public void HideButtons (bool disableButtons = false)
		{
			// Only a true argument touches buttonsEnabled. A plain HideButtons hides the regions
			// now but lets the next ShowButtons bring them back.
			if (disableButtons)
			{
				buttonsEnabled = false;
			}

			socialRegion.Hide (false);
			shopRegion.Hide (false);
			settingsRegion.Hide (false);
			addHCRegion.Hide(false);
		}

		public void ShowButtons (bool enableButtons = false)
		{
			if (enableButtons)
			{
				buttonsEnabled = true;
			}

			// Both gates must be open. Example: HudEnabled is true, HideButtons(true) ran, and
			// ShowHud then calls ShowButtons(), which returns here; ShowButtons(true) reopens the
			// gate and shows the regions.
			if (!hudEnabled || !buttonsEnabled) {
				return;
			}

			socialRegion.Show (false);
			shopRegion.Show (false);
			settingsRegion.Show (false);
			addHCRegion.Show(false);
		}

		public void HideHud (bool includeCurrency = true, bool includeQuestLog = true, bool includeLevelProgressBar = true)
		{
			// Each flag defaults to true. The button regions are always hidden, but buttonsEnabled
			// is left as it was.
			if (includeLevelProgressBar)
			{
				levelProgressRegion.Hide (false);
			}

			if (includeCurrency)
			{
				currencyStorageRegion.Hide (false);
			}

			if (includeQuestLog)
			{
				HideQuestLog();
			}

			HideButtons ();
		}

		public void ShowHud (bool includeCurrency = true, bool immediate = false)
		{
			//
			// Only show HUD if visible
			//
			if (hudEnabled) {
				
				levelProgressRegion.Show (immediate);
				// With includeCurrency false, the currency region keeps whatever visibility it
				// had.
				if (includeCurrency) {
					currencyStorageRegion.Show (immediate);
				}
				ShowQuestLog();
				ShowButtons ();
			}

		}

		public void ShowQuestLog()
        {
			if(hudEnabled)
            {
				// TryShow lets the quest log view decide whether it actually appears. This method
				// only adds the hudEnabled gate.
				questLogView.TryShow();
            }
        }

		public void HideQuestLog()
        {
			// Hides regardless of hudEnabled, so HideHud and direct callers always close the quest
			// log.
			questLogView.Hide(false);
        }

		public void ShowLoadingPanel()
        {
			// Global loading panel created in Reset. Show and Hide pass straight through to it.
			loadingPanel.Show();
        }

		public void HideLoadingPanel()
        {
			loadingPanel.Hide(false);
        }

		#endregion

		#region Private MenuActions

		void DestroyBaseMenu(BaseMenu menu)
		{
			if (menu != null)
			{
				menu.Dispose();
				Destroy(menu.gameObject);
				menu = null;
			}
		}

		#endregion

		#region Temp UI

		public void ShowEditPlaceablePanel (Transform placeableTransform, bool validPosition)
		{
			// The edit menu is enabled on the transform first, then given the validity state. The
			// opened notice goes through GlobalEventDispatcher, unlike the edit actions, which use
			// this container's DispatchEvent.
			editPlaceableMenu.EnableEditing (placeableTransform);
			editPlaceableMenu.SetEditingState (validPosition);

			GlobalEventDispatcher.DispatchEvent ("EDIT_PLACEABLE_MENU_OPENED", null);
		}

		public void HideEditPlaceablePanel ()
		{
			editPlaceableMenu.DisableEditing ();
		}

		public void ShowInstantCompleteTimerWidget (Transform owner, Vector3 offset, int totalTimeToCompletion, WorldTimerManager.WorldTimer timer, string itemLabelText, string costIconAssetId, string rushCategory, Action instantCompleteCallback)
		{
			// Pass-through to the timer widget created in Reset. All arguments are forwarded
			// unchanged.
			instantCompleteTimerWidget.EnableMenu (owner, offset, totalTimeToCompletion, timer, itemLabelText, costIconAssetId, rushCategory, instantCompleteCallback);
		}

		public void HideInstantCompleteTimerWidget ()
		{
			instantCompleteTimerWidget.DisableMenu ();
		}

		public bool ShowProductionBuildingMenu (ProductionBuilding building, Transform placeableTransform)
		{
			// Returns false while the menu is still disabling from a previous use, so the caller
			// knows the menu did not open.
			if (productionBuildingMenu.MenuDisabling) {
				return false;
			}

			productionBuildingMenu.EnableMenu (building, placeableTransform);
			return true;
		}

		public void HideProductionBuildingMenu ()
		{
			productionBuildingMenu.DisableMenu ();
		}

		public bool ShowAnimalProductionBuildingMenu (ProductionBuilding building, Transform placeableTransform)
		{
			// Same guard as the production menu: no reopen while MenuDisabling is set.
			if (animalProductionBuildingMenu.MenuDisabling) {
				return false;
			}

			animalProductionBuildingMenu.EnableMenu (building, placeableTransform);
			return true;
		}

		public void HideAnimalProductionBuildingMenu ()
		{
			animalProductionBuildingMenu.DisableMenu ();
		}

		public void ShowHarvestableTreeBuildingMenu (HarvestableTreeBuilding building, Transform placeableTransform)
        {
			// No MenuDisabling check here, unlike the two production menus.
			harvestableTreeBuildingMenu.EnableMenu(building, placeableTransform);
        }

		public void HideHarvestableTreeBuildingMenu()
        {
			harvestableTreeBuildingMenu.DisableMenu();
        }

        public void ShowKittenDescriptionMenu(Kitten kitten)
        {
			// Any open tooltip is destroyed and its proxy unloaded first, so each call loads and
			// instantiates a fresh one for the given kitten.
			if (kittenDescriptionMenu != null)
            {
				HideKittenDescriptionMenu();
            }
			// If the load fails, kittenDescriptionMenu stays null and nothing is shown.
			if (TryLoadMenu("KittenDescriptionToolTip"))
			{
				kittenDescriptionMenu = AssetManager.Instance.Instantiate<GameObject>("KittenDescriptionToolTip").GetComponent<KittenDescriptionMenu>();
				kittenDescriptionMenu.transform.SetParent(transform, false);
				kittenDescriptionMenu.Init(kitten, null);
			}
        }

        public void HideKittenDescriptionMenu()
        {
            // The proxy is unloaded only when a menu existed, so a repeated Hide does nothing.
            if (kittenDescriptionMenu != null)
            {
                kittenDescriptionMenu.Dispose();
                Destroy(kittenDescriptionMenu.gameObject);
                kittenDescriptionMenu = null;
                TryUnloadProxy("KittenDescriptionToolTip");
            }
        }

        public void ShowDebrisBuildingMenu (DebrisBuilding building, Transform placeableTransform, Action destroyDebrisCallback)
		{
			// Pass-through to the debris menu created in Reset. The callback runs inside that
			// menu.
			debrisBuildingMenu.EnableMenu (building, placeableTransform, destroyDebrisCallback);
		}

		public void HideDebrisBuildingMenu (bool immediate)
		{
			debrisBuildingMenu.DisableMenu (immediate);
		}

		public void ShowBuildingSwipeMenu (BaseBuilding building, Transform placeableTransform, System.Action buildingMuckClearedCallback)
		{
			// Built lazily on first use with a plain Instantiate and no load proxy, then reused
			// for every later call until Dispose.
			if (buildingSwipeMenu == null) {
				buildingSwipeMenu = AssetManager.Instance.Instantiate<GameObject>("BuildingSwipeMenu").GetComponent<BuildingSwipeMenu>();
				buildingSwipeMenu.transform.SetParent(transform, false);
				buildingSwipeMenu.Init ();
			}

			buildingSwipeMenu.EnableMenu (building, placeableTransform, buildingMuckClearedCallback);
		}

		public void HideBuildingSwipeMenu ()
		{
			// Needs ShowBuildingSwipeMenu to have run at least once, since the menu is created
			// only there.
			buildingSwipeMenu.DisableMenu (true);
		}

		public void ShowTownHallMenu (TownHallBuilding building, Transform placeableTransform)
		{
			// Loaded once and kept. Hiding only disables it, so its object and proxy remain until
			// Dispose.
			if (townHallBuildingMenu == null) {
				if (TryLoadMenu("townhallbuildingmenu"))
				{
					townHallBuildingMenu = AssetManager.Instance.Instantiate<GameObject>("townhallbuildingmenu").GetComponent<TownHallBuildingMenu>();
					townHallBuildingMenu.transform.SetParent(transform, false);
					townHallBuildingMenu.Init();
				}
				else
				{
					// Load failed: nothing to show, and the next call tries to load again.
					return;
				}
			}

			townHallBuildingMenu.EnableMenu (building, placeableTransform);
		}

		public void HideTownHallMenu ()
		{
			if (townHallBuildingMenu != null) {
				townHallBuildingMenu.DisableMenu (false);
			}
		}

		public void ShowStorageBuildingMenu(StorageBuildingMenu.ShowArguments showArgs)
		{
			// Init gets OnStorageBuildingMenuHidden, so the menu destroys itself and unloads its
			// proxy whenever it hides, and the next show loads it again.
			if (storageBuildingMenu == null) {
				if (TryLoadMenu(StorageBuildingMenu.ASSET_ID))
				{
					storageBuildingMenu = AssetManager.Instance.Instantiate<GameObject>(StorageBuildingMenu.ASSET_ID).GetComponent<StorageBuildingMenu>();
					storageBuildingMenu.transform.SetParent(transform, false);
					storageBuildingMenu.Init(OnStorageBuildingMenuHidden);
				}
				else
				{
					return;
				}
			}

			storageBuildingMenu.EnableMenu(showArgs);
		}
		
		void OnStorageBuildingMenuHidden()
		{
			if (storageBuildingMenu != null) {
				storageBuildingMenu.Dispose ();
				Destroy(storageBuildingMenu.gameObject);
				storageBuildingMenu = null;
                TryUnloadProxy(StorageBuildingMenu.ASSET_ID);
            }
		}

		public void ShowTimedOrdersWorldMenu (System.Action onClosedCallback)
		{
			// Any existing menu is asked to hide immediately before a new one is instantiated into
			// the field.
			HideTimedOrdersWorldMenu (true);
			timedOrdersWorldMenu = AssetManager.Instance.Instantiate<GameObject> ("TimedOrdersWorldUI").GetComponent<TimedOrdersWorldMenu> ();
			timedOrdersWorldMenu.transform.SetParent (transform, false);
			timedOrdersWorldMenu.Init ();

			// Two handlers are chained onto callbacksToCallOnHidden, the internal cleanup first
			// and then the caller's callback.
			timedOrdersWorldMenu.callbacksToCallOnHidden += OnTimedOrdersWorldMenuHidden;
			timedOrdersWorldMenu.callbacksToCallOnHidden += onClosedCallback;
		}

		public void HideTimedOrdersWorldMenu (bool immediate)
		{
			if (timedOrdersWorldMenu != null) {
				timedOrdersWorldMenu.Hide (immediate);
			}
		}

		/// <summary>
		/// Clears the field and destroys the object. Without this, the next show would find a stale
		/// reference.
		/// </summary>
		void OnTimedOrdersWorldMenuHidden ()
		{
			if (timedOrdersWorldMenu != null) {
				timedOrdersWorldMenu.Dispose ();
				Destroy (timedOrdersWorldMenu.gameObject);
				timedOrdersWorldMenu = null;
			}
		}

		public void ShowFishingShopMenu (string fishingToolId, Action onCompleteCallback)
		{
			// Any open fishing shop is hidden immediately before a new one is created for the
			// given tool id.
			HideFishingShopMenu (true);
			fishingShopMenu = AssetManager.Instance.Instantiate<GameObject> ("FishingShopUI").GetComponent<FishingShopMenu> ();
			fishingShopMenu.transform.SetParent (transform, false);
			// OnFishingShopHidden goes in through Init, while the caller's callback is chained
			// onto callbacksToCallOnHidden. Unlike the timed orders menu, this one is shown at
			// once.
			fishingShopMenu.Init (fishingToolId, OnFishingShopHidden);
			fishingShopMenu.callbacksToCallOnHidden += onCompleteCallback;
			fishingShopMenu.Show ();
		}

		public void HideFishingShopMenu (bool immediate)
		{
			if (fishingShopMenu != null) {
				fishingShopMenu.Hide (immediate);
			}
		}

		void OnFishingShopHidden ()
		{
			if (fishingShopMenu != null) {
				fishingShopMenu.Dispose ();
				Destroy(fishingShopMenu.gameObject);
				fishingShopMenu = null;
			}
		}

		public FishingUI CreateGetFishingUI()
		{
            // Returns the existing instance if there is one. Otherwise it instantiates without
            // Init or a load proxy and leaves setup to the caller.
            if (fishingUI == null)
            {
				fishingUI = AssetManager.Instance.Instantiate<GameObject>("FishingUI").GetComponent<FishingUI>();
				fishingUI.transform.SetParent(transform, false);
			}

			return fishingUI;
		}

		public void DestroyFishingUI()
        {
			// Disposes and destroys the fishing UI. The next CreateGetFishingUI builds a new one.
			if (fishingUI != null)
			{
				fishingUI.Dispose();
				Destroy(fishingUI.gameObject);
				fishingUI = null;
			}
		}

		public FeedingMenu CreateFeedingMenu()
		{
			// Same create-or-return pattern as the fishing UI, keyed by FeedingMenu.ASSET_ID and
			// with no load proxy.
			if (feedingMenu == null)
			{
				feedingMenu = AssetManager.Instance.Instantiate<GameObject>(FeedingMenu.ASSET_ID).GetComponent<FeedingMenu>();
				feedingMenu.transform.SetParent(transform, false);
			}

			return feedingMenu;
		}

		public void DestroyFeedingMenu()
		{
			if (feedingMenu != null)
			{
				feedingMenu.Dispose();
				Destroy(feedingMenu.gameObject);
				feedingMenu = null;
			}
		}

        public void ShowRegionUnlockMenu(string regionId, Action onComplete)
        {
            // Each call replaces any open unlock menu, so only one exists at a time.
            HideRegionUnlockMenu();
			regionUnlockMenu = AssetManager.Instance.Instantiate<GameObject>("RegionUnlockUI").GetComponent<RegionUnlockMenu>();
			// Parented to cachedTransform. Init takes the completion callback before the region
			// id.
			regionUnlockMenu.transform.SetParent(cachedTransform, false);
			regionUnlockMenu.Init(onComplete, regionId);
		}

		public void HideRegionUnlockMenu()
        {
            if (regionUnlockMenu != null)
            {
                regionUnlockMenu.Dispose();
                Destroy(regionUnlockMenu.gameObject);
                regionUnlockMenu = null;
            }
        }

        public void ShowPlaceableShop(PropertyContainer data = null)
		{
			// The data argument is used only on first creation. Later calls Unhide the existing
			// shop and ignore data.
			if (placeableShop == null) {
				GameObject placeableShopGO = AssetManager.Instance.Instantiate<GameObject>("PlaceableShop");
				placeableShopGO.transform.SetParent(cachedTransform, false);
				// The PlaceableShop component sits on a child named "PlaceableShop" of the
				// instantiated prefab, not on its root.
				placeableShop = GameObjectUtils.FindChildComponent<PlaceableShop>(placeableShopGO.transform, "PlaceableShop");

				placeableShop.Init(data);

				DispatchEvent(ON_PLACEABLE_SHOP_OPENED, null);
			} else {
				placeableShop.Unhide();
			}
		}

		public void ClosePlaceableShop(bool shopItemSelected = false, Action onCloseCompleteCallback = null)
		{
			// The placeableShop field is left set here, so a later ShowPlaceableShop goes to
			// Unhide instead of creating a new shop.
			if (placeableShop != null) {
				placeableShop.Close(shopItemSelected, onCloseCompleteCallback);

				DispatchEvent(ON_PLACEABLE_SHOP_CLOSED, null);
			}
		}
        
        public void HidePlaceableShop()
        {
            // Hides without closing and without the closed event, so ON_PLACEABLE_SHOP_CLOSED
            // listeners are not told.
            if(placeableShop != null)
            {
                placeableShop.Hide();
            }
        }

        public void ShowBuildingBonusMenu(string buildingId, Action onCloseCallback = null)
        {
            if (buildingBonusMenu == null)
            {
                // Loaded once and kept. OnBuildingBonusMenuClosed destroys the object but leaves
                // its proxy registered; the next load replaces that proxy through AddLoadProxy,
                // and Dispose unloads whatever remains.
                if (TryLoadMenu(BuildingBonusMenu.ASSET_ID))
                {
                    buildingBonusMenu = AssetManager.Instance.Instantiate<GameObject>(BuildingBonusMenu.ASSET_ID).GetComponent<BuildingBonusMenu>();
                    buildingBonusMenu.transform.SetParent(transform, false);
                    buildingBonusMenu.Init(OnBuildingBonusMenuClosed);
                }
                else
                {
                    return;
                }
            }

            // The per-call close callback is handed to EnableMenu. The internal cleanup went in
            // once through Init.
            buildingBonusMenu.EnableMenu(buildingId, onCloseCallback);
		}

        void OnBuildingBonusMenuClosed()
        {
            if (buildingBonusMenu != null)
            {
                buildingBonusMenu.Dispose();
                Destroy(buildingBonusMenu.gameObject);
                buildingBonusMenu = null;
            }
        }

        #region Rush Harvest Menu

        public void ShowRushHarvestMenu(FarmPlot farmPlot, System.Action onRushHarvestCallback, System.Action onCancelHarvestCallback, int overrideCost = -1)
		{
			// overrideCost is forwarded untouched and defaults to -1 when callers give none.
			rushHarvestMenu.EnableMenu(farmPlot, onRushHarvestCallback, onCancelHarvestCallback, overrideCost);
		}

		public void HideRushHarvestMenu()
		{
			// The closing and closed events bracket DisableMenu, so listeners can act both before
			// and after the menu shuts.
			GlobalEventDispatcher.DispatchEvent("FARM_MENU_CLOSING", null);

			rushHarvestMenu.DisableMenu();
			
			GlobalEventDispatcher.DispatchEvent("FARM_MENU_CLOSED", null);
		}

		#endregion

		#endregion

        #region SettingsMenu

        public void ShowSettingsMenu()
        {
            // Hiding first destroys any open settings menu and unloads its proxy, so each call
            // starts from a fresh load.
            HideSettingsMenu();
            if (TryLoadMenu(SettingsMenu.ASSET_ID))
            {
                settingsMenu = AssetManager.Instance.Instantiate<GameObject>(SettingsMenu.ASSET_ID).GetComponent<SettingsMenu>();
                settingsMenu.transform.SetParent(transform, false);
                // HideSettingsMenu is the menu's close callback, so closing from inside the menu
                // takes the same teardown path as closing from outside.
                settingsMenu.Init(HideSettingsMenu);
                settingsMenu.Show();
            }
        }

        public void HideSettingsMenu()
        {
            if (settingsMenu != null)
            {
                settingsMenu.Dispose();
                Destroy(settingsMenu.gameObject);
                settingsMenu = null;
                TryUnloadProxy(SettingsMenu.ASSET_ID);

            }
        }
        
       
        public void ShowAdditionalSettingsMenu()
        {
            HideAdditionalSettingsMenu();
            // Same load, instantiate, Init-with-hide and show pattern as the settings menu.
            if (TryLoadMenu(AdditionalSettingsMenu.ASSET_ID))
            {
                additionalSettingsMenu = AssetManager.Instance.Instantiate<GameObject>(AdditionalSettingsMenu.ASSET_ID).GetComponent<AdditionalSettingsMenu>();
                additionalSettingsMenu.transform.SetParent(transform, false);
                additionalSettingsMenu.Init(HideAdditionalSettingsMenu);
                additionalSettingsMenu.Show();
            }
        }

        public void HideAdditionalSettingsMenu()
        {
            if (additionalSettingsMenu != null)
            {
                additionalSettingsMenu.Dispose();
                Destroy(additionalSettingsMenu.gameObject);
                additionalSettingsMenu = null;
                TryUnloadProxy(AdditionalSettingsMenu.ASSET_ID);
            }
        }
        
        public void ShowLanguageSelectorMenu()
        {
            HideLanguageSelectorMenu();
            // Same pattern again. Any open language selector is torn down before a new one is
            // loaded.
            if (TryLoadMenu(LanguageSelectorMenu.ASSET_ID))
            {
                languageSelectorMenu = AssetManager.Instance.Instantiate<GameObject>(LanguageSelectorMenu.ASSET_ID).GetComponent<LanguageSelectorMenu>();
                languageSelectorMenu.transform.SetParent(transform, false);
                languageSelectorMenu.Init(HideLanguageSelectorMenu);
                languageSelectorMenu.Show();
            }
        }

        public void HideLanguageSelectorMenu()
        {
            if (languageSelectorMenu != null)
            {
                languageSelectorMenu.Dispose();
                Destroy(languageSelectorMenu.gameObject);
                languageSelectorMenu = null;
                TryUnloadProxy(LanguageSelectorMenu.ASSET_ID);
            }
        }
        
        public void ShowLockboxRevealMenu(string lockboxId, Action onComplete, string trackingCategory, string trackingAction, string trackingSrc)
        {
            HideLockboxRevealMenu();
			// The lockbox id, completion callback and the three tracking strings are all passed to
			// Init before Show.
			if (TryLoadMenu(LockboxRevealMenu.ASSET_ID))
			{
				lockboxRevealMenu = AssetManager.Instance.Instantiate<GameObject>(LockboxRevealMenu.ASSET_ID).GetComponent<LockboxRevealMenu>();
				lockboxRevealMenu.transform.SetParent(transform, false);
				lockboxRevealMenu.Init(lockboxId, onComplete, trackingCategory, trackingAction, trackingSrc);
				lockboxRevealMenu.Show();
			}
        }

        public void HideLockboxRevealMenu()
        {
            if (lockboxRevealMenu != null)
            {
                lockboxRevealMenu.Dispose();
                Destroy(lockboxRevealMenu.gameObject);
                lockboxRevealMenu = null;
                TryUnloadProxy(LockboxRevealMenu.ASSET_ID);
            }
        }

        public void ShowCityNameMenu(Action onComplete)
		{
			HideCityNameMenu();
			if (TryLoadMenu(ChangeCityNameUI.ASSET_ID))
			{
				// The modal event is sent only after the asset loads, so a failed load never
				// leaves a show without a matching hide.
				DispatchEvent(ON_SHOW_MODAL_UI, null);
				cityNameMenu = AssetManager.Instance.Instantiate<GameObject>(ChangeCityNameUI.ASSET_ID).GetComponent<ChangeCityNameUI>();
				cityNameMenu.transform.SetParent(transform, false);
				cityNameMenu.Show(new CityNameParams()
				{
					CityName = CityPropertiesManager.CityName,
					MinCityNameLength = CityPropertiesManager.MinCityNameLength,
					MaxCityNameLength = CityPropertiesManager.MaxCityNameLength
				}, false, () =>
				{
					// ResultCityName is read before HideCityNameMenu destroys the menu and clears
					// the field. Reversing these two steps would read through a null reference.
					GlobalEventDispatcher.DispatchEvent("CITY_NAME_CHANGED", cityNameMenu.ResultCityName);
					HideCityNameMenu();
					// The caller's onComplete is optional and runs last, after the menu is gone.
					if (onComplete != null)
					{
						onComplete();
					};
				});
			}
		}

		public void HideCityNameMenu()
		{
			if (cityNameMenu != null)
			{
				cityNameMenu.Dispose();
				Destroy(cityNameMenu.gameObject);
				cityNameMenu = null;
				// The modal hide event fires only when a menu was actually destroyed, matching the
				// show event sent after a successful load.
				DispatchEvent(ON_HIDE_MODAL_UI, null);
                TryUnloadProxy(ChangeCityNameUI.ASSET_ID);
            }
		}

		#endregion

		#region UI Events

		public void UpdateEditPlaceableProgressBar (Transform placeableTransform, float value)
		{
			// Pass-through to the edit menu's progress bar for the given transform.
			editPlaceableMenu.UpdateSelectProgressBar (placeableTransform, value);
		}

		public void OnExitClicked ()
		{
			// The click handlers below only turn UI actions into named events, which the world
			// state handles through DispatchEvent.
			DispatchEvent ("exit_world_event", null);
		}

		public void OnOpenShopClicked ()
		{
			DispatchEvent ("add_placeable_event", null);
		}

		public void OnOpenTerrainEditorClicked ()
		{
			DispatchEvent ("begin_terrain_edit_event", null);
		}

		public void OnCloseTerrainEditorClicked ()
		{
			DispatchEvent ("end_terrain_edit_event", null);
		}

		public void OnRotatePlaceable ()
		{
			DispatchEvent ("rotate_placeable_event", null);
		}

		public void OnStorePlaceable ()
		{
			DispatchEvent ("store_placeable_event", null);
		}

		public void OnCancelPlaceableEdit ()
		{
			DispatchEvent ("cancel_placeable_edit_event", null);
		}

		public void OnConfirmPlaceableEdit ()
		{
			DispatchEvent ("confirm_placeable_edit_event", null);
		}

		public void OnAddSoftCurrencyClicked ()
		{
			// Adds 100 soft currency through PlayerModel and applies the change at once.
			PlayerModel.Instance.CurrencyAdd ("soft", 100, "soft", false, null).Apply ();
		}

		public void OnAddHardCurrencyClicked ()
		{
			// Opens the in-app purchase shop with null arguments.
			IAPShopMenu.Show (null);
		}

		public void OnSocialButtonClicked ()
		{
			// Loaded once and kept with no hidden callback, so it and its proxy stay until
			// Dispose.
			if (socialVH == null) {
				if (TryLoadMenu("SocialHubContainerSmall"))
				{
					socialVH = AssetManager.Instance.Instantiate<GameObject>("SocialHubContainerSmall").GetComponent<SocialVH>();
					socialVH.transform.SetParent(transform, false);
					socialVH.Init(null);
				}
				else
				{
					return;
				}
			}

			socialVH.Show ();
		}

		public void OnGuildButtonClicked ()
		{
			// The guild button opens the social hub straight into its Clan state.
			ShowSocialHub (SocialHubVH.SocialHubStates.Clan);
		}

		public void OnStandaloneInboxButtonClicked ()
		{
			// On close, OnStandaloneInboxClosed destroys the menu but leaves its proxy, which
			// Dispose or the next load's AddLoadProxy takes care of.
			if (standaloneInbox == null) {
				if (TryLoadMenu("TempInboxMenu"))
				{
					standaloneInbox = AssetManager.Instance.Instantiate<GameObject>("TempInboxMenu").GetComponent<StandaloneInboxMenu>();
					standaloneInbox.transform.SetParent(transform, false);
					standaloneInbox.Init(OnStandaloneInboxClosed);
				}
				else
				{
					return;
				}
			}

			standaloneInbox.Show ();
		}

		void OnStandaloneInboxClosed ()
		{
			if (standaloneInbox != null) {
				standaloneInbox.Dispose ();
				Destroy(standaloneInbox.gameObject);
				standaloneInbox = null;
			}
		}

		public void ShowSocialHub (SocialHubVH.SocialHubStates initialState, int initialTab = 0, PropertyContainer data = null)
		{
			if (socialHub == null) {
				if (TryLoadMenu("SocialHubContainer"))
				{
					socialHub = AssetManager.Instance.Instantiate<GameObject>("SocialHubContainer").GetComponent<SocialHubVH>();
					socialHub.transform.SetParent(transform, false);
					socialHub.Init();
				}
				else
				{
					return;
				}
			}

			// OnSocialHubHidden tears the hub down when it reports hidden, and OnVisitPlayer
			// handles a request to visit another player.
			socialHub.Show (initialState, initialTab, data, OnSocialHubHidden, OnVisitPlayer);
		}

		void OnSocialHubHidden ()
		{
			// Destroys the hub and unloads its proxy, so the next ShowSocialHub loads it again.
			if (socialHub != null) {
				socialHub.Dispose ();
				Destroy(socialHub.gameObject);
				socialHub = null;
                TryUnloadProxy("SocialHubContainer");
            }
		}

		public void HideSocialHub ()
		{
			// Only asks the hub to hide. Destruction follows only when the hub calls
			// OnSocialHubHidden.
			if (socialHub != null) {
				socialHub.Hide ();
			}
		}

		public void OnCompetitionButtonClicked ()
		{
			if (competitionHub == null) {
				if(TryLoadMenu("SocialCompetitionContainer"))
				{
					competitionHub = AssetManager.Instance.Instantiate<GameObject>("SocialCompetitionContainer").GetComponent<CompetitionVH>();
					competitionHub.transform.SetParent(transform, false);
					// OnCompetitionHubHidden is registered through Init, so the hub destroys
					// itself and unloads its proxy after hiding.
					competitionHub.Init(OnCompetitionHubHidden);
				}
				else
				{
					return;
				}
			}

			competitionHub.Show ();
		}

		void OnCompetitionHubHidden ()
		{
			if (competitionHub != null) {
				competitionHub.Dispose ();
				Destroy(competitionHub.gameObject);
				competitionHub = null;
                TryUnloadProxy("SocialCompetitionContainer");
            }
		}

		public void HideCompetitionHub ()
		{
			// Asks the hub to hide. Teardown happens in OnCompetitionHubHidden when the hub
			// reports hidden.
			if (competitionHub != null) {
				competitionHub.Hide (false);
			}
		}

		/// <summary>
		/// Bound to the settings region's button in Reset.
		/// </summary>
		public void OnSettingsButtonClicked () {
            ShowSettingsMenu();
		}

		#endregion

		#region XP/Level Delta Functions

		void OnXpChanged (XpDeltaContext context)
		{
			// Every XP change is queued to the level widget, but the badge is refreshed only when
			// the delta crosses at least one level.
			EnqueueLevelWidgetProgress(context);

			if (context.DeltaLevel > 0) {
				UpdatePlaceableShopBadge();
			}
		}

		private void OnLevelUpRewardsClaimed(PropertyContainer popupProperties)
		{
             // The popup properties are forwarded unchanged under ON_SHOW_FIRE_AND_FORGET_POPUP.
             DispatchEvent(ON_SHOW_FIRE_AND_FORGET_POPUP, popupProperties);
		}

		void EnqueueLevelWidgetProgress (XpDeltaContext context)
		{
			levelProgressWidget.EnqueueDelta (context);
		}

		void SetLevelWidgetProgress (long xp)
		{
			// Current and target XP get the same value, so the widget starts settled at xp. Later
			// changes arrive through EnqueueLevelWidgetProgress.
			levelProgressWidget.SetXp (xp);
			levelProgressWidget.SetTargetXp (xp);
		}

		#endregion

		#region Currency Delta Functions

		void OnCurrencyChanged (CurrencyDeltaContext context)
		{
			// Only "soft" and "premium" are routed; "premium" goes to the hard currency widget,
			// and any other currency type is ignored here.
			if (context.CurrencyType == "soft") {
				EnqueueSoftCurrencyWidgetBalance (context);
			} else if (context.CurrencyType == "premium") {
				EnqueueHardCurrencyWidgetBalance (context);
			}
		}

		void EnqueueHardCurrencyWidgetBalance (CurrencyDeltaContext context)
		{
			hardCurrencyWidget.EnqueueDelta (context);
		}

		void SetHardCurrencyWidgetBalance (uint balance)
		{
			hardCurrencyWidget.SetValue (balance);
		}

		void EnqueueSoftCurrencyWidgetBalance (CurrencyDeltaContext context)
		{
			softCurrencyWidget.EnqueueDelta (context);
		}

		void SetSoftCurrencyWidgetBalance (uint balance, uint capacity)
		{
			softCurrencyWidget.SetValues (balance, capacity);
		}

		void OnMaxSoftCurrencyChanged (int capacity)
		{
			// The new capacity comes from the event argument, while the balance is read again from
			// the model. The label, however, reads CoinCapacity from the model.
			softCurrencyWidget.SetValues ((uint)PlayerModel.Instance.CurrencyBalance ("soft", null), (uint)capacity);
			softCurrencyCapLabel.text = LocalizationUtils.Get("soft-currency-max", new Dictionary<string, string>() { { "{CURRENCY}", PlayerModel.Instance.CoinCapacity.ToString() } });
		}


		#endregion

		#region Currency Visibility Functions

		public void HideCurrencies ()
		{
			// Toggles only the currency region. The rest of the HUD and the hudEnabled gate are
			// left alone.
			currencyStorageRegion.Hide (false);
		}

		public void ShowCurrencies()
		{
			currencyStorageRegion.Show (false);
		}

		#endregion

		#region Inventory Delta Functions

		void OnGoodsStorageCapacityChanged (int capacity)
		{
			// The capacity argument is ignored. Both storage widgets are recomputed from the
			// inventory and the model.
			UpdateStorageWidgets();
		}

		void OnBuildingMaterialsStorageCapacityChanged (int capacity)
		{
			UpdateStorageWidgets();
		}

		public void OnInventoryModified (ItemDef.ItemType itemType, string itemId, long itemQuantity, ItemDeltaContext context)
		{
			// Expects ItemManager to return a definition for every itemId. Items whose storage
			// type is neither "goods" nor "build-mat" get no storage delta.
			string storageType = ItemManager.GetItemDef(itemId).StorageType;
			if (storageType == "goods") {
				goodsStorageDeltaWidget.EnqueueDelta(context);
			}
			else if (storageType == "build-mat") {
				buildingMaterialsDeltaWidget.EnqueueDelta(context);
			}

			// Building items refresh the shop badge whatever their storage type.
			if (itemType == ItemDef.ItemType.Building) {
				UpdatePlaceableShopBadge ();
			}
		}
		
		public void UpdateStorageWidgets()
		{
			// Sets each widget to its current count against its capacity, replacing any partial
			// delta state.
			goodsStorageDeltaWidget.UpdateState(InventoryManager.GetStorageInventoryCount("goods"), PlayerModel.Instance.GoodsStorageCapacity);
			buildingMaterialsDeltaWidget.UpdateState(InventoryManager.GetStorageInventoryCount("build-mat"), PlayerModel.Instance.BuildingMaterialsStorageCapacity);
		}

		public void ShowGoodsStorageIcon()
		{
			goodsStorageDeltaWidget.Show();
		}

		public void ShowBuildingMaterialsStorageIcon()
		{
			buildingMaterialsDeltaWidget.Show();
		}

		#endregion

		#region Helper Functions

		void UpdatePlaceableShopBadge ()
		{
			// Example: a total of 3 sets the NewItems state and the label "3". A total of 0 sets
			// Normal and still writes "0" to the label.
			int contributionTotal = ShopManager.GetBadgingContributionTotal ();

			//
			// Update Toggle UI.
			//

			shopButtonUIStateController.ChangeState(contributionTotal > 0 ? STATE_SHOP_BUTTON_NEWITEMS : STATE_SHOP_BUTTON_NORMAL);

			//
			// Update Shop Badge Label.
			//

			shopButtonBadgeLabel.text = contributionTotal.ToString ();
		}

		#endregion

		#region Social Event Handlers

		void OnVisitPlayer (string userId)
		{
			// The hub is hidden before the visit event is sent. The event carries worldName
			// "default" and the requested userId.
			HideSocialHub ();

			DispatchEvent (ON_VISIT_WORLD_EVENT, new PropertyContainer (new object[] { "worldName", "default", "userId", userId }));
		}

		#endregion

		#region Social Notifications

		void OnNewInboxMessages (object sender, InboxChecker.NewMessagesFetchedEventArgs e)
		{
			// The badge count is the full length of AllMessages from the latest fetch.
			socialRegion.StandaloneInboxButton.SetNotificationBadgeCount (e.AllMessages.Length);
		}
		#endregion

		#region Public Accessors

		public Transform GetXpIconTransform ()
		{
			// Each widget exposes a DooberDestination transform. These three methods hand those
			// transforms out for XP, premium and soft currency.
			return levelProgressWidget.DooberDestination;
		}

		public Transform GetPremiumCurrencyIconTransform ()
		{
			return hardCurrencyWidget.DooberDestination;
		}

		public Transform GetSoftCurrencyIconTransform ()
		{
			return softCurrencyWidget.DooberDestination;
		}

		public PlaceableShop PlaceableShop {
			get {
				return placeableShop;
			}
		}

		private TerrainDrawer terrainDrawer;
		public TerrainDrawer TerrainDrawer {
			get {
				// The first access searches children, including inactive ones, and runs Init once.
				// If no drawer is found, the field stays null and the search repeats on the next
				// access.
				if (terrainDrawer == null && (terrainDrawer = GetComponentInChildren<TerrainDrawer> (true)) != null) {
					terrainDrawer.Init ();
				}
				return terrainDrawer;
			}
		}
			

		public Transform GoodsStorageIcon {
			get {
				return goodsStorageDeltaWidget.transform;
			}
		}

		public Transform BuildingMaterialsStorageIcon {
			get {
				return buildingMaterialsDeltaWidget.transform;
			}
		}

		public Transform XPLabel {
			get {
				// Alias for GetXpIconTransform, returning the level widget's DooberDestination.
				return GetXpIconTransform();
			}
		}

		public LevelProgressWidget LevelProgressWidget {
			get {
				return levelProgressWidget;
			}
		}
		public HardCurrencyWidget HardCurrencyWidget
		{
			get {
				return hardCurrencyWidget;
			}
		}
		public SoftCurrencyWidget SoftCurrencyWidget
		{
			get {
				return softCurrencyWidget;
			}
		}
		public EditPlaceableMenu EditPlaceableMenu {
			get {
				return editPlaceableMenu;
			}
		}

		public InstantCompleteTimerWidget InstantCompleteTimerWidget {
			get {
				return instantCompleteTimerWidget;
			}
		}

		public TimedOrdersWorldMenu TimedOrdersBuildingmenu {
			get {
				// Null except while a timed orders menu exists between ShowTimedOrdersWorldMenu
				// and its hidden cleanup.
				return timedOrdersWorldMenu;
			}
		}
			
		public static WorldUI Instance {
			get {
				// Null before Reset and after Dispose.
				return instance;
			}
		}

		public StorageBuildingMenu StorageBuildingMenu {
			get {
				return storageBuildingMenu;
			}
		}

		public BuildingSwipeMenu BuildingSwipeMenu {
			get {
				return buildingSwipeMenu;
			}
		}

		public StorageDeltaWidget GoodsStorageDeltaWidget {
			get {
				return goodsStorageDeltaWidget;
			}
		}

		public StorageDeltaWidget BuildingMaterialsStorageWidget {
			get {
				return buildingMaterialsDeltaWidget;
			}
		}

		public QuestLogView QuestLogView {
			get {
				return questLogView;
			}
		}

		public ProductionBuildingMenu ProductionBuildingMenu {
			get {
				return productionBuildingMenu;
			}
		}

		public AnimalProductionBuildingMenu AnimalProductionBuildingMenu {
			get {
				return animalProductionBuildingMenu;
			}
		}
        
        public KittenDescriptionMenu KittenDescriptionMenu
        {
            get
            {
                return kittenDescriptionMenu;
            }
        }
		public FarmBuildingRushHarvestMenu RushHarvestMenu {
			get {
				return rushHarvestMenu;
			}
		}

		public HarvestableTreeBuildingMenu HarvestableTreeBuildingMenu {
			get {
				return harvestableTreeBuildingMenu;
			}
		}

		public bool HudEnabled {
			get {
				return hudEnabled;
			}
			set {
				// The field is stored before showing or hiding, so ShowHud sees the new value.
				// ShowHud still respects buttonsEnabled for the button regions.
				hudEnabled = value;
				if (hudEnabled) {
					ShowHud (true);
				} else {
					HideHud (true, true, true);
				}
			}
		}

		public bool PlaceableShopButtonEnabled
		{
			get {
				// Reads the shop region's IsActive, so it reflects hides made through HideButtons
				// as well.
				return shopRegion.IsActive;
			}
			// Shows or hides the shop region directly, bypassing both the hudEnabled and
			// buttonsEnabled gates.
			set {
				if (value)
				{
					shopRegion.Show(false);
				}
				else
				{
					shopRegion.Hide(false);
				}
			}
		}

		public BasicHudRegion LevelProgressRegion {
			get {
				return levelProgressRegion;
			}
		}

		public BasicHudRegion CurrencyStorageRegion {
			get {
				return currencyStorageRegion;
			}
		}

		public BasicHudRegion SettingsRegion {
			get {
				return settingsRegion;
			}
		}

		public BasicHudRegion ShopRegion {
			get {
				return shopRegion;
			}
		}

		public SocialHudRegion SocialRegion {
			get {
				return socialRegion;
			}
		}

		public BasicHudRegion AddHCRegion
		{
			get
			{
				return addHCRegion;
			}
		}

		//
		// Debug
		//

		public bool TerrainEditingEnabled
		{
			get
			{
				// False when no debug console exists or the property is unset, since the lookup
				// defaults to false.
				return DebugConsole.DebugConsole.Instance != null && (DebugConsole.DebugConsole.Instance.GetConsoleBool(DEBUG_TERRAIN_EDITING_ENABLED, false));
			}
		}

		void OnDebugConsolePropertyUpdated(string propertyName, string propertyValue)
		{
			switch (propertyName)
			{
			case DEBUG_TERRAIN_EDITING_ENABLED:
				bool enabled = false;
				if (bool.TryParse(propertyValue, out enabled))
				{
				}
				break;
			}
		}

		#endregion

	}
}
