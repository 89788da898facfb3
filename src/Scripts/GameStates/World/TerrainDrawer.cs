/*
 * Builds a drawer listing the terrain choices for the selected category tab, headed by a "none"
 * entry, from a hidden template prefab. Init must run first: it labels the tabs from
 * TerrainManager.Categories, hooks the custom grid sort, builds the list and hides the drawer.
 * Reset, Open and tab changes all clear and rebuild the items. Open subscribes to player currency
 * and XP events so item views stay current, and Close and Dispose unsubscribe. A click is passed
 * on to ItemSelectedEvent only if the player's account level meets the item's requirement.
 */
using Core;
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.UI;
using Talrora.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Talrora
{
    namespace GameStates
    {
        namespace World
        {
            public class TerrainDrawer : MonoBehaviour
            {
                /// <summary>
                /// Raised from OnDrawerItemSelected only after the level check passes and the other
                /// items' buttons have been re-enabled.
                /// </summary>
                public event Action<TerrainDrawerItem> ItemSelectedEvent;

                [Tooltip("Container that shows unlock requirements")]
                [SerializeField, Header("UI Variables")]
                private Transform itemContainerTransform;

                [SerializeField, Tooltip("Terrain item template prefab")]
                private GameObject itemPrefab;

                [SerializeField, Tooltip("Container for the different terrain categories")]
                private Transform tabContainer;

                [Tooltip("Scroll view containing the items")]
                [SerializeField]
                private UIScrollView scrollView;

                [Tooltip("Grid containing the items")]
                [SerializeField]
                private UIGrid grid;

                /// <summary>
                /// Reset returns early until Init sets this, so Open before Init shows an empty
                /// drawer.
                /// </summary>
                private bool initialized = false;
                /// <summary>
                /// Set by both Open and Close, so OnTweenComplete runs whichever callback was
                /// stored last; a later call replaces an earlier one.
                /// </summary>
                private Action openCloseCompleteCallback;

                /// <summary>
                /// Index i here lines up with TerrainManager.Categories[i], which GetActiveCategory
                /// relies on.
                /// </summary>
                private List<UIToggle> tabToggles = new List<UIToggle>();

                public void Init()
                {
                    grid.onCustomSort = ItemSort;

                    // Detaching and deactivating the template keeps it out of the item container,
                    // so Clear and UpdateDrawerItems never touch it; AddItem activates each copy.
                    itemPrefab.transform.parent = null;
                    itemPrefab.gameObject.SetActive(false);

                    var categories = TerrainManager.Categories;

                    // Children without a UIToggle take no category index. Example: with 3
                    // categories and 4 toggle children, the fourth is hidden and left out of
                    // tabToggles.
                    foreach (Transform child in tabContainer)
                    {
                        var toggle = child.GetComponent<UIToggle>();
                        if (toggle == null)
                        {
                            continue;
                        }
                        var index = tabToggles.Count;
                        if (index >= categories.Count)
                        {
                            toggle.gameObject.SetActive(false);
                            continue;
                        }
                        child.FindChildComponent<UILabel>("Label").text = LocalizationUtils.Get(categories[index].DisplayNameId);
                        tabToggles.Add(toggle);
                    }

                    initialized = true;

                    // Builds items for the default tab, then leaves the drawer hidden with no
                    // PlayerModel subscriptions.
                    Reset();
                    Close();
                }

                /// <summary>
                /// Removing handlers that Close already removed is harmless, since removing an
                /// unsubscribed delegate from a C# event does nothing.
                /// </summary>
                public void Dispose()
                {
                    if (itemPrefab != null)
                    {
                        Destroy(itemPrefab);
                    }

                    grid.onCustomSort = null;

                    Clear();

                    PlayerModel.Instance.CurrencyChangedEvent -= OnCurrencyChanged;
                    PlayerModel.Instance.XpChangedEvent -= OnAccountXpChanged;
                }
                /// <summary>
                /// The first toggled tab wins. If no tab is on, it falls back to the first
                /// category, so Categories must hold at least one entry.
                /// </summary>
                private string GetActiveCategory()
                {
                    for (var i = 0; i < tabToggles.Count; i++)
                    {
                        if (tabToggles[i].value)
                        {
                            return TerrainManager.Categories[i].Id;
                        }
                    }
                    return TerrainManager.Categories[0].Id;
                }

                /// <summary>
                /// A null Transform returns -1. The "none" entry has a null TerrainItemDef and
                /// sorts before every real item; two nulls compare equal. Real items order by
                /// DisplayIndex, so 3 against 5 gives -1.
                /// </summary>
                private int ItemSort(Transform a, Transform b)
                {
                    if (a == null || b == null)
                    {
                        return -1;
                    }

                    var aTerrainItem = a.GetComponent<TerrainDrawerItem>().TerrainItemDef;
                    var bTerrainItem = b.GetComponent<TerrainDrawerItem>().TerrainItemDef;

                    // first item in every category, return early
                    if (aTerrainItem == null || bTerrainItem == null)
                    {
                        return aTerrainItem == null ? (bTerrainItem == null ? 0 : -1) : 1;
                    }

                    if (aTerrainItem.DisplayIndex < bTerrainItem.DisplayIndex)
                    {
                        return -1;
                    }
                    else if (aTerrainItem.DisplayIndex == bTerrainItem.DisplayIndex)
                    {
                        return 0;
                    }
                    else
                    {
                        return 1;
                    }
                }

                /// <summary>
                /// Always a full rebuild; nothing is reused between categories.
                /// </summary>
                public void Reset()
                {
                    if (!initialized)
                    {
                        return;
                    }
                    Clear();
                    CreateItems();
                }

                public void Open(Action openCompleteCallback = null)
                {
                    // Rebuilding before showing makes lock and cost displays reflect the current
                    // level and balances.
                    Reset();
                    openCloseCompleteCallback = openCompleteCallback;

                    gameObject.SetActive(true);

                    PlayerModel.Instance.CurrencyChangedEvent += OnCurrencyChanged;
                    PlayerModel.Instance.XpChangedEvent += OnAccountXpChanged;
                }

                public void Close(Action closeCompleteCallback = null)
                {
                    openCloseCompleteCallback = closeCompleteCallback;

                    gameObject.SetActive(false);

                    PlayerModel.Instance.CurrencyChangedEvent -= OnCurrencyChanged;
                    PlayerModel.Instance.XpChangedEvent -= OnAccountXpChanged;
                }

                /// <summary>
                /// The loop always takes child 0 because DestroyItem detaches it, which lowers
                /// childCount and ends the loop.
                /// </summary>
                public void Clear()
                {
                    while (itemContainerTransform.childCount > 0)
                    {
                        DestroyItem(itemContainerTransform.GetChild(0).gameObject);
                    }
                }

                public void CreateItems()
                {
                    var activeCategory = GetActiveCategory();
                    // None item
                    AddItem(null, null);
                    var terrainItemDefs = TerrainManager.GetTerrainItemDefsByCategory(activeCategory);

                    for (var i = 0; i < terrainItemDefs.Count; i++)
                    {
                        var terrain = terrainItemDefs[i];
                        // A terrain def is shown only if the category and def Id resolve to a cell
                        // type prefab def.
                        var cellTypePrefabDef = CellTypeManager.GetCellTypePrefabDefFromShopId(activeCategory, terrain.Id);
                        if (cellTypePrefabDef == null)
                        {
                            // don't show an option if there's no cell type to spawn
                            continue;
                        }
                        AddItem(terrain, cellTypePrefabDef);
                    }
                    // Repositioning after all items are parented lets the grid apply ItemSort; the
                    // scroll view then returns to its start.
                    grid.enabled = true;
                    grid.Reposition();
                    scrollView.ResetPosition();
                }

                private void AddItem(TerrainItemDef terrainItemDef, CellTypePrefabDef cellTypePrefabDef)
                {
                    var itemGO = Instantiate(itemPrefab);
                    itemGO.SetActive(true);

                    var editorDrawerItem = itemGO.GetComponent<TerrainDrawerItem>();
                    editorDrawerItem.Init(terrainItemDef, cellTypePrefabDef);
                    editorDrawerItem.ItemSelectedEvent += OnDrawerItemSelected;

                    // Parenting last means the item is already initialised and wired when it joins
                    // the container.
                    itemGO.transform.SetParent(itemContainerTransform, true);
                }

                /// <summary>
                /// Unity's Destroy runs at the end of the frame, so the item is detached first to
                /// drop out of childCount right away, which Clear's loop depends on.
                /// </summary>
                private void DestroyItem(GameObject itemGO)
                {
                    var terrainDrawerItem = itemGO.GetComponent<TerrainDrawerItem>();
                    terrainDrawerItem.ItemSelectedEvent -= OnDrawerItemSelected;
                    terrainDrawerItem.Dispose();
                    itemGO.transform.SetParent(null);
                    Destroy(itemGO);
                }

                /// <summary>
                /// Each item re-reads level and balances; the "none" entry returns from UpdateView
                /// unchanged.
                /// </summary>
                private void UpdateDrawerItems()
                {
                    TerrainDrawerItem drawerItem = null;
                    for (var i = 0; i < itemContainerTransform.childCount; i++)
                    {
                        drawerItem = itemContainerTransform.GetChild(i).GetComponent<TerrainDrawerItem>();
                        drawerItem.UpdateView();
                    }
                }

                /// <summary>
                /// Turns off only the chosen item's button and turns on all others, so the current
                /// choice can't be picked again while any other can.
                /// </summary>
                private void DisableDrawerItemSelection(TerrainDrawerItem drawerItem)
                {
                    if (drawerItem == null)
                    {
                        return;
                    }

                    TerrainDrawerItem currentDrawerItem = null;
                    for (var i = 0; i < itemContainerTransform.childCount; i++)
                    {
                        currentDrawerItem = itemContainerTransform.GetChild(i).GetComponent<TerrainDrawerItem>();
                        currentDrawerItem.EnableSelection(currentDrawerItem != drawerItem);
                    }
                }

                #region Event Handlers
                /// <summary>
                /// Public so a UI tween can call it when the open or close animation ends.
                /// </summary>
                public void OnTweenComplete()
                {
                    if (openCloseCompleteCallback != null)
                    {
                        openCloseCompleteCallback();
                    }
                }

                /// <summary>
                /// Rebuilds because the item list depends on which tab is active.
                /// </summary>
                public void OnTabChanged()
                {
                    Reset();
                }

                private void OnDrawerItemSelected(TerrainDrawerItem drawerItem)
                {
                    if (drawerItem == null)
                    {
                        return;
                    }

                    // Only the level is checked here; cost and balance are not. The "none" entry
                    // has no def and always passes.
                    if (drawerItem.TerrainItemDef != null &&
                        PlayerModel.Instance.Level < drawerItem.TerrainItemDef.AccountLevelRequired)
                    {
                        // The popup shows the required level; selection state and the event stay
                        // unchanged.
                        PopupManager.Queue.Push("generic", null, null, new PropertyContainer(
                                    "numButtons", 1,
                                    "titleText", LocalizationUtils.Get("oh-no"),
                                    "bodyText", LocalizationUtils.Get("terrain-account-level-too-low", new Dictionary<string, string>()
                                    {
                                        { "{ACCOUNT_LEVEL}", drawerItem.TerrainItemDef.AccountLevelRequired.ToString() },
                                    }),
                                    "button1Text", LocalizationUtils.Get("ok")));
                        return;
                    }

                    DisableDrawerItemSelection(drawerItem);

                    if (ItemSelectedEvent != null)
                    {
                        ItemSelectedEvent(drawerItem);
                    }
                }

                private void OnCurrencyChanged(CurrencyDeltaContext context)
                {
                    UpdateDrawerItems();
                }

                private void OnAccountXpChanged(XpDeltaContext context)
                {
                    // XP gains within the same level skip the refresh, since only the level change
                    // alters lock state.
                    if (context.DeltaLevel != 0)
                    {
                        UpdateDrawerItems();
                    }
                }

                #endregion
            }
        }
    }
}
