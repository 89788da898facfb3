/*
 * Runs the in-app purchase shop, which lists offers under a popular tab and an all tab. The static
 * Show keeps one instance and its loaded asset, much like the confirmation dialog. On Show the
 * loading UI appears, and once the menu is shown it subscribes to store initialization and starts
 * it. Success builds both grids and picks a tab. Failure opens an IAPConfirmationMenu whose close
 * hides the shop. Clicking a card starts a purchase behind a loading panel. Success shows a
 * confirmation and rebuilds the grids on the current tab, while failure shows a dialog that hides
 * the shop when closed.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Purchasing;

using Talrora.Managers;
using Talrora.GameStates.World;
using Talrora.DataModel;
using Core;
using Talrora.Audio;

namespace Talrora.UI
{
    public class IAPShopMenu : BaseMenu
    {
        public const string ASSET_ID = "IAPShopMenu";
        /// <summary>
        /// UI states; TABBED_POPULAR maps to the popular category and both other states map to the
        /// all category.
        /// </summary>
        private const string TABBED_ALL = "tabbed_all";
        private const string TABBED_POPULAR = "tabbed_popular"; 
        private const string UNTABBED_ALL = "untabbed_all";
        private const string CATEGORY_ALL = "all";
        private const string CATEGORY_POPULAR = "popular";

        private static IAPShopMenu currentInstance = null;
        private static Core.AssetManager.AssetLoadProxy assetLoadProxy = null;

        /// <summary>
        /// gridMap links each category to its grid, and entryMap tracks the cards cloned into it so
        /// DestroyEntries can remove them.
        /// </summary>
        private Dictionary<string, UIGrid> gridMap = new Dictionary<string, UIGrid>();
        private Dictionary<string, List<IAPShopEntry>> entryMap = new Dictionary<string, List<IAPShopEntry>>();


        [SerializeField]
        private Talrora.UI.State.UIStateController stateController = null;
        
        /// <summary>
        /// Cap on popular cards; InitGrid uses the smaller of this and the number of popular
        /// offers.
        /// </summary>
        [SerializeField]
        private int maximumPopularEntries = 3;

        [SerializeField]
        private IAPShopEntry shopEntryTemplate = null;
        
        [SerializeField]
        private UIGrid allGrid = null;

        [SerializeField]
        private UIScrollView allScrollView = null;
        
        [SerializeField]
        private UIGrid popularGrid = null;

        [SerializeField]
        private GameObject loadingUI = null;

        /// <summary>
        /// Scroll view x position saved on each UpdateView and restored by
        /// UpdateAllOffersScrollView after its position is reset.
        /// </summary>
        private float initialScrollX = 0.0f;
        private string currentState;
        
        /// <summary>
        /// Delay step between card entrances: card i starts after i times this value, e.g. 0 s,
        /// 0.13 s, 0.26 s.
        /// </summary>
        [SerializeField]
        private float staggeredEntryDelay = 0.13f;


        public override void Init(Action onClosedCallback)
        {
            base.Init(onClosedCallback);
            loadingUI.SetActive(false);

            // The template moves onto the menu itself and is hidden, so only its clones sit under
            // the grids.
            shopEntryTemplate.transform.SetParent(transform, false);
            shopEntryTemplate.gameObject.SetActive(false);

            // Dictionary.Add throws on a duplicate key, so the checks let Init run again without
            // failing.
            if (!gridMap.ContainsKey(CATEGORY_ALL))
            {
                gridMap.Add(CATEGORY_ALL, allGrid);
            }
            
            if (!gridMap.ContainsKey(CATEGORY_POPULAR))
            {
                gridMap.Add(CATEGORY_POPULAR, popularGrid);
            }

            ChangeState(UNTABBED_ALL, false);
        }

        public override void Show()
        {
            base.Show();
            loadingUI.SetActive(true);
        }

        public override void OnMenuShown()
        {
            base.OnMenuShown();

            AddIAPInitializationListeners();
            Managers.IAPManager.Instance.InitializePlatformStore();
        }

        private void OnIAPInitializationSuccessful()
        {
            // Listeners are removed first so a later initialization event cannot rebuild the view
            // a second time.
            RemoveIAPInitializationListeners();
            UpdateView(true, TABBED_POPULAR);
            loadingUI.SetActive(false);
        }
        
        private void UpdateView(bool animate, string defaultState = TABBED_POPULAR)
        {
            var categoryMap = IAPManager.Instance.GetActiveShopDefinitions();

            // Without popular offers the untabbed all state is used regardless of defaultState.
            if (categoryMap[CATEGORY_POPULAR] == null || categoryMap[CATEGORY_POPULAR].Count == 0)
            {
                ChangeState(UNTABBED_ALL, false);
            }
            else
            {
                ChangeState(defaultState, false);
            }

            initialScrollX = allScrollView.transform.position.x;
            // Grids are rebuilt only after the first state change, so that call has no new cards
            // to animate.
            InitGrid(categoryMap, CATEGORY_POPULAR, maximumPopularEntries);
            InitGrid(categoryMap, CATEGORY_ALL);
            UpdateAllOffersScrollView();
            
            // The second state change plays the staggered entrance on the freshly created cards of
            // the current category.
            if (animate)
            {
                ChangeState(currentState, true);
            }
        }


        private void ChangeState(string state, bool animate)
        {
            stateController.ChangeState(state);
            currentState = state;

            // UNTABBED_ALL resolves to the all category, so popular cards are the ones hidden in
            // that state.
            string category = GetCategoryFromState(state);
            string oppositeCategory = GetOppositeCategory(category);

            List<IAPShopEntry> entries;
            if (entryMap.TryGetValue(oppositeCategory, out entries))
            {
                foreach (IAPShopEntry entry in entryMap[oppositeCategory])
                {
                    entry.Hide();
                }
            }

            // Without animate the current category's cards keep their present alpha; only the
            // opposite category is hidden.
            if (animate && entryMap.TryGetValue(category, out entries))
            {
                for (int i = 0; i < entries.Count; ++i)
                {
                    entries[i].Show(animate, staggeredEntryDelay * i);
                }
            }
        }

        private string GetCategoryFromState(string state)
        {
            if (state == TABBED_POPULAR)
            {
                return CATEGORY_POPULAR;
            }
            else
            {
                return CATEGORY_ALL;
            }
        }

        private string GetOppositeCategory(string category)
        {
            return category == CATEGORY_ALL ?
                CATEGORY_POPULAR : CATEGORY_ALL;
        }

        private void OnIAPInitializationFailed(InitializationFailureReason failureReason)
        {
            RemoveIAPInitializationListeners();

            var initializationVO = new IAPConfirmationMenu.InitializationVO(failureReason);
            Action onClosed = () =>
            {
                Hide(false);
            };
            IAPConfirmationMenu.Show(initializationVO, onClosed);
        }

        public override void Dispose()
        {
            base.Dispose();
            RemoveIAPInitializationListeners();
            DestroyEntries(CATEGORY_ALL);
            DestroyEntries(CATEGORY_POPULAR);
        }

        /// <summary>
        /// A negative maximum means every offer. For example, 5 popular offers with a cap of 3 give
        /// 3 cards, and 2 offers give 2.
        /// </summary>
        private void InitGrid(Dictionary<string, List<IAPDef>> iapDefs, string category, int maximumEntries = -1)
        {
            DestroyEntries(category);

            if (maximumEntries < 0)
            {
                maximumEntries = iapDefs[category].Count;
            }
            else
            {
                maximumEntries = Mathf.Min(iapDefs[category].Count, maximumEntries);
            }

            for (var i = 0; i < maximumEntries; i++)
            {
                CreateEntry(iapDefs[category][i], category);
            }

            // Flags the NGUI grid to lay out the new children again.
            gridMap[category].repositionNow = true;
        }

        private void CreateEntry(IAPDef def, string category)
        {
            var entry = ObjectManager.Instantiate(shopEntryTemplate.gameObject).GetComponent<IAPShopEntry>();
            // Each clone receives the category, which picks its banner text, and shares one click
            // handler.
            entry.Init(def, category, OnPuchaseEntryClicked);
            entry.transform.SetParent(gridMap[category].transform, false);
            entry.gameObject.SetActive(true);

            // Eventually we'll want to destroy these objects, so we'll track their creation.
            if (!entryMap.ContainsKey(category))
            {
                entryMap.Add(category, new List<IAPShopEntry>());
            }
            entryMap[category].Add(entry);
        }

        private void OnPuchaseEntryClicked(IAPDef def)
        {
            // The loading panel stays up until the success or failure callback hides it.
            WorldUI.Instance.ShowLoadingPanel();
            IAPManager.Instance.TryPurchase(def.Id, OnTryPurchaseSuccess, OnTryPurchaseFailed);
        }

        private void OnTryPurchaseSuccess(string iapDefId, CurrencyDeltaContext currencyDeltaContext)
        {
            WorldUI.Instance.HideLoadingPanel();
            var initializationVO = new IAPConfirmationMenu.InitializationVO(iapDefId, currencyDeltaContext);
            IAPConfirmationMenu.Show(initializationVO, null);
            // Passing currentState keeps the tab the player was on when the grids are rebuilt.
            UpdateView(true, currentState);
        }

        private void OnTryPurchaseFailed(string iapDefId, PurchaseFailureReason failureReason)
        {
            WorldUI.Instance.HideLoadingPanel();

            var initializationVO = new IAPConfirmationMenu.InitializationVO(iapDefId, failureReason);
            Action onClosed = () =>
            {
                // The Unity null check skips Hide when the shop has already been destroyed before
                // the dialog closes.
                if (this != null)
                {
                    Hide(false);
                }
            };
            IAPConfirmationMenu.Show(initializationVO, onClosed);
        }

        public override void Hide(bool immediate = false)
        {
            base.Hide(immediate);
            // Listeners are dropped on hide so store initialization events no longer reach a
            // closed shop.
            RemoveIAPInitializationListeners();
        }

        private void DestroyEntries(string category)
        {
            if (!entryMap.ContainsKey(category) || entryMap[category] == null)
            {
                return;
            }
            
            // Each card is detached before Destroy, which only takes effect at frame end, so the
            // grid stops counting it at once. The list is cleared but its key stays.
            foreach (IAPShopEntry entry in entryMap[category])
            {
                entry.Dispose();
                entry.transform.SetParent(null);
                Destroy(entry.gameObject);
            }
            entryMap[category].Clear();
        }

        public void OnClickedAllTab()
        {
            // Clicks on the tab already shown are ignored; switching to the all tab also rewinds
            // its scroll view.
            if (currentState != TABBED_ALL)
            {
                ChangeState(TABBED_ALL, true);
                UpdateAllOffersScrollView();
            }
        }

        private void UpdateAllOffersScrollView()
        {
            allScrollView.ResetPosition();
            var position = allScrollView.transform.position;
            position.x = initialScrollX;
            allScrollView.transform.position = position;
        }

        public void OnClickedPopularTab()
        {
            if (currentState != TABBED_POPULAR)
            {
                ChangeState(TABBED_POPULAR, true);
            }
        }

        private void AddIAPInitializationListeners()
        {
            IAPManager.Instance.InitializationSuccessEvent += OnIAPInitializationSuccessful;
            IAPManager.Instance.InitializationFailureEvent += OnIAPInitializationFailed;
        }

        private void RemoveIAPInitializationListeners()
        {
            IAPManager.Instance.InitializationSuccessEvent -= OnIAPInitializationSuccessful;
            IAPManager.Instance.InitializationFailureEvent -= OnIAPInitializationFailed;
        }

        public static void Show(Action onClosedCallback)
        {
            DestroyCurrentInstance();
            assetLoadProxy = Core.AssetManager.AssetManager.Instance.LoadAssetSync(ASSET_ID).AssetLoadProxy;
            currentInstance = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject>(ASSET_ID).GetComponent<IAPShopMenu>();
            currentInstance.transform.SetParent(WorldUI.Instance.transform, false);
            currentInstance.Init(() =>
                {
                    DestroyCurrentInstance();
                    if (onClosedCallback != null)
                    {
                        onClosedCallback();
                    }
                });
            currentInstance.Show();
        }

        private static void DestroyCurrentInstance()
        {
            if (currentInstance != null)
            {
                currentInstance.Dispose();
                Destroy(currentInstance.gameObject);
                currentInstance = null;
            }

            if (assetLoadProxy != null)
            {
                Core.AssetManager.AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);
                assetLoadProxy = null;
            }
        }
    }
}
