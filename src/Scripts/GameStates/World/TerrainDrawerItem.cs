/*
 * Shows one entry of the terrain drawer: it pairs a terrain item def with its cell type prefab def
 * and fills child widgets, found by path, with icon, name, lock state and a gem or coin cost. Init
 * caches those widgets. If either def is null, Init makes the entry a "none" choice that is
 * unlocked and costs nothing. UpdateView, which the drawer calls again when level or currency
 * changes, recomputes lock, cost colour and a private purchase state. Clicks reach the drawer
 * through ItemSelectedEvent.
 */
using Core;
using Core.AssetManager;
using Talrora.DataModel;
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
            public class TerrainDrawerItem : MonoBehaviour
            {
                private const string NoneIcon = "NoneIcon";
                private const string NoneLabelId = "none";

                /// <summary>
                /// A public delegate field rather than an event, so the drawer adds and removes its
                /// handler directly.
                /// </summary>
                public Action<TerrainDrawerItem> ItemSelectedEvent;
                private Transform cachedTransform;
                private CellTypePrefabDef cellTypePrefabDef;
                private TerrainItemDef terrainItemDef;
                private UISprite lockSprite;
                private UISprite costIconSprite;
                private UITexture costIconTexture;
                private UITexture iconTexture;
                private UILabel costValueLabel;
                private UILabel itemName;
                private UIButton clickHandlerButton;

                /// <summary>
                /// Holds whether the item is unlocked and affordable, plus a text giving the level
                /// or currency still needed.
                /// </summary>
                private PurchasableState state = new PurchasableState();

                /// <summary>
                /// Must be called before UpdateView or EnableSelection, since it caches the child
                /// widgets they use.
                /// </summary>
                public void Init(TerrainItemDef terrainItemDef, CellTypePrefabDef cellTypePrefabDef)
                {
                    cachedTransform = transform;
                    this.terrainItemDef = terrainItemDef;
                    this.cellTypePrefabDef = cellTypePrefabDef;

                    lockSprite = cachedTransform.FindChildComponent<UISprite>("Lock");
                    clickHandlerButton = GetComponent<UIButton>();
                    iconTexture = cachedTransform.FindChildComponent<UITexture>("Icon");

                    itemName = cachedTransform.FindChildComponent<UILabel>("Name");

                    costIconTexture = cachedTransform.FindChildComponent<UITexture>("RequirementsContainer/IconTexture");
                    costIconSprite = cachedTransform.FindChildComponent<UISprite>("RequirementsContainer/IconSprite");
                    costValueLabel = cachedTransform.FindChildComponent<UILabel>("RequirementsContainer/RequirementValue");

                    // Clearing the cost widgets first leaves the "none" entry and free items
                    // showing no cost.
                    costIconTexture.enabled = false;
                    costIconSprite.enabled = false;
                    costValueLabel.text = string.Empty;

                    if (terrainItemDef == null || cellTypePrefabDef == null)
                    {
                        // none terrain item
                        lockSprite.enabled = false;
                        state.Unlocked = true;
                        // These locals shadow the fields, so for the "none" entry the iconTexture
                        // and itemName fields stay unset; UpdateView returns early for that entry
                        // and never reads them.
                        var iconTexture = transform.FindChildComponent<UITexture>("Icon");
                        iconTexture.mainTexture = AssetManager.Instance.Get<Texture>(NoneIcon);
                        var itemName = transform.FindChildComponent<UILabel>("Name");
                        itemName.text = LocalizationUtils.Get(NoneLabelId);
                        return;
                    }

                    UpdateView();
                }

                public void Dispose()
                {

                }

                /// <summary>
                /// Does nothing for the "none" entry, which has no def to read.
                /// </summary>
                public void UpdateView()
                {
                    if (terrainItemDef == null || cellTypePrefabDef == null)
                    {
                        return;
                    }

                    // The lock sprite is only ever disabled here, so a locked item keeps the
                    // prefab's lock display until the level is reached.
                    if (PlayerModel.Instance.Level >= terrainItemDef.AccountLevelRequired)
                    {
                        lockSprite.enabled = false;
                        state.Unlocked = true;
                    }
                    else
                    {
                        state.Unlocked = false;
                        state.Description = LocalizationUtils.Get("level-required-for-purchase", new Dictionary<string, string>()
                        {
                            { "{ACCOUNT_LEVEL}", terrainItemDef.AccountLevelRequired.ToString() }
                        });
                    }

                    // icon texture
                    iconTexture.mainTexture = AssetManager.Instance.Get<Texture>(cellTypePrefabDef.IconAssetId);

                    // title
                    itemName.text = LocalizationUtils.Get(terrainItemDef.DisplayNameId);

                    // Gem cost takes priority: if both costs are above zero, only the gem cost is
                    // shown. With both zero, the cost widgets stay as Init left them and CanAfford
                    // keeps its last value.
                    if (terrainItemDef.GemCost > 0)
                    {
                        costIconSprite.spriteName = "Gem";
                        costIconSprite.enabled = true;
                        costValueLabel.text = terrainItemDef.GemCost.ToString();

                        // The gem cost is checked against the "premium" balance.
                        var balance = PlayerModel.Instance.CurrencyBalance("premium");
                        if (balance < terrainItemDef.GemCost)
                        {
                            costValueLabel.color = Color.red;
                            state.CanAfford = false;

                            // A locked item keeps its level message, and the shortfall message is
                            // written only when unlocked. Example: GemCost 50 with a balance of 20
                            // gives "30".
                            if (state.Unlocked)
                            {
                                state.Description = LocalizationUtils.Get("hard-currency-required-for-purchase", new Dictionary<string, string>()
                                {
                                    { "{HARD_CURRENCY}", (terrainItemDef.GemCost - balance).ToString() }
                                });
                            }
                        }
                        else
                        {
                            costValueLabel.color = Color.white;
                            state.CanAfford = true;
                        }
                    }
                    else if (terrainItemDef.CoinCost > 0)
                    {
                        costIconSprite.spriteName = "Coin";
                        costIconSprite.enabled = true;
                        costValueLabel.text = terrainItemDef.CoinCost.ToString();

                        // Coin cost is checked against the "soft" balance. Example: CoinCost 200
                        // with a balance of 150 puts "50" in the message.
                        var balance = PlayerModel.Instance.CurrencyBalance("soft");
                        if (balance < terrainItemDef.CoinCost)
                        {
                            costValueLabel.color = Color.red;
                            state.CanAfford = false;

                            if (state.Unlocked)
                            {
                                var softCurrencyText = LocalizationUtils.Get("soft-currency");
                                state.Description = LocalizationUtils.Get("soft-currency-required-for-purchase", new Dictionary<string, string>()
                                {
                                    { "{SOFT_CURRENCY_AMOUNT}", (terrainItemDef.CoinCost - balance).ToString() },
                                    { "{SOFT_CURRENCY}", softCurrencyText }
                                });
                            }
                        }
                        else
                        {
                            costValueLabel.color = Color.white;
                            state.CanAfford = true;
                        }
                    }
                }

                /// <summary>
                /// Used by the drawer to block re-selecting the item that is already chosen.
                /// </summary>
                public void EnableSelection(bool enable)
                {
                    clickHandlerButton.isEnabled = enable;
                }

                #region Event Handlers
                /// <summary>
                /// Public so the UI button can call it on click; it does no lock or cost check
                /// itself.
                /// </summary>
                public void OnItemClicked()
                {
                    if (ItemSelectedEvent != null)
                    {
                        ItemSelectedEvent(this);
                    }
                }
                #endregion

                #region Getter Setters
                public TerrainItemDef TerrainItemDef { get { return terrainItemDef; } }
                public CellTypePrefabDef CellTypePrefabDef { get { return cellTypePrefabDef; } }
                #endregion

                /// <summary>
                /// Both flags start true, so an item counts as unlocked and affordable until
                /// UpdateView finds otherwise.
                /// </summary>
                private class PurchasableState
                {
                    public string Description;
                    public bool Unlocked = true;
                    public bool CanAfford = true;
                }
            }
        }
    }
}
