/*
 * Shows the crate and sign on one train car: either the good it asks for and the required
 * quantity, or the reward it gives. Init reads the car's model and picks a UIStateController state
 * from the train's state and the car's filled or collected flags. UpdateOrderRequirement compares
 * the inventory count with the required count to choose between fillable, not fillable and
 * cooldown. Icons load asynchronously through AssetManager, and each load callback checks its
 * proxy against the stored field so that a replaced load is ignored. Filling runs the Enter
 * animation, then the sprite fill, then Close, after which FillAnimationCompleteEvent fires.
 */
using System;
using System.Collections.Generic;
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.Misc;
using Talrora.UI.State;
using Talrora.Utils;
using TMPro;
using UnityEngine;
using Core.AssetManager;

namespace Talrora.GameStates.World.Buildings
{
    public class WorldTrainCrate : MonoBehaviour
    {
        public const string ASSET_ID = "WorldTrainCrate";

        private const string UI_STATE_COOLDOWN = "Cooldown";
        private const string UI_STATE_ORDER_FILLABLE = "OrderFillable";
        private const string UI_STATE_ORDER_NOT_FILLABLE = "OrderNotFillable";
        private const string UI_STATE_ORDER_FILLED = "OrderFilled";
        private const string UI_STATE_COLLECT_REWARD = "CollectReward";
        private const string UI_STATE_REWARD_COLLECTED = "RewardCollected";

        public const string ANIM_ENTER = "Enter";
        public const string ANIM_FILL = "Fill";
        public const string ANIM_CLOSE = "Close";
        public const string ANIM_CLOSED_IDLE = "ClosedIdle";
        public const string ANIM_SIGN_IDLE = "SignIdle";
        public const string ANIM_JIGGLE = "Jiggle";

        public const string ANIM_SPRITE_FILL = "trainspritefill1";

        [SerializeField]
        private SkinnedMeshRenderer crateMeshRenderer;
        [SerializeField]
        private SkinnedMeshRenderer signMeshRenderer;
        [SerializeField]
        private SpriteRenderer requiredItemSpriteRenderer;
        [SerializeField]
        private TextMeshPro quantityLabel;
        [SerializeField]
        private GameObject spriteFillContainer;
        [SerializeField]
        private SpriteRenderer rewardItemSpriteRenderer;

        private UIStateController uiStateController;
        private Animator animator;

        private WorldTrainCar trainCar;
        private TrainModel.TrainCarModel trainCarModel;

        private AssetLoadProxy requiredItemAssetLoadProxy;
        private Sprite requiredItemSprite;
        private AssetLoadProxy rewardItemAssetLoadProxy;

        private Animator spriteFillAnimator;
        private Utils.AnimatorProxy spriteFillAnimatorProxy;
        private SpriteRenderer[] fillSprites;

        public Action<WorldTrainCar> FillAnimationCompleteEvent;

        /// <summary>
        /// Dispose runs first so icon loads from an earlier binding are unloaded. Clearing the fill
        /// sprites keeps an icon from a previous order from showing.
        /// </summary>
        public void Init(WorldTrainCar trainCar)
        {
            Dispose();

            this.trainCar = trainCar;
            trainCarModel = trainCar.TrainCarModel;
            uiStateController = GetComponent<UIStateController>();
            animator = GetComponent<Animator>();

            spriteFillAnimator = spriteFillContainer.GetComponent<Animator>();
            spriteFillAnimatorProxy = spriteFillContainer.GetComponent<Utils.AnimatorProxy>();
            fillSprites = spriteFillContainer.GetComponentsInChildren<SpriteRenderer>(true);
            foreach (SpriteRenderer spriteRenderer in fillSprites)
            {
                spriteRenderer.sprite = null;
            }

            // In the request state, a filled car shows the closed crate and an open order shows
            // its requirement. In the reward state, the crate shows either the collected state or
            // the reward icon, which starts loading here.
            if (trainCarModel.TrainModel.TrainState == TrainModel.TrainStates.REQUEST)
            {
                if (trainCarModel.Filled)
                {
                    ChangeUIState(UI_STATE_ORDER_FILLED);
                    animator.Play(ANIM_CLOSED_IDLE);
                }
                else
                {
                    UpdateOrderRequirement(trainCarModel);
                }
            }
            else
            {
                if (trainCarModel.RewardCollected)
                {
                    ChangeUIState(UI_STATE_REWARD_COLLECTED);
                }
                else
                {
                    ChangeUIState(UI_STATE_COLLECT_REWARD);
                    rewardItemSpriteRenderer.sprite = null;
                    ItemDef itemDef = ItemManager.GetItemDef<ItemDef>(trainCarModel.RewardId);
                    if (itemDef != null)
                    {
                        SetItemIcon(itemDef.IconAssetId, ref rewardItemAssetLoadProxy, OnRewardIconLoaded);
                    }
                }
            }
        }

        public void Dispose()
        {
            UnloadIconAsset(requiredItemAssetLoadProxy);
            UnloadIconAsset(rewardItemAssetLoadProxy);
            requiredItemSprite = null;
        }

        public void ChangeUIState(string newState)
        {
            uiStateController.ChangeState(newState);
        }

        /// <summary>
        /// The car's collider stays off until the Close animation finishes in OnAnimationComplete.
        /// </summary>
        public void PlayFillSequence()
        {
            ChangeUIState(UI_STATE_ORDER_FILLED);
            animator.Play(ANIM_ENTER);
            trainCar.BoxCollider.enabled = false;
        }

        public void CollectReward()
        {
            ChangeUIState(UI_STATE_REWARD_COLLECTED);
        }

        #region Callbacks

        /// <summary>
        /// Expects the crate animator to report finished states by these names. After Enter, every
        /// fill sprite shows the required icon and the sprite fill starts. After Close, listeners
        /// are told, and the collider comes back only while the whole train model is not yet
        /// filled.
        /// </summary>
        public void OnAnimationComplete(string animationName)
        {
            switch (animationName)
            {
                case ANIM_ENTER:
                {
                    foreach (SpriteRenderer spriteRenderer in fillSprites)
                    {
                        spriteRenderer.sprite = requiredItemSprite;
                        spriteRenderer.GetComponent<BillboardedWorldSprite>().ForceUpdateTransform();
                    }

                    // The handler removes itself when it runs, so each fill sequence calls Close
                    // only once.
                    spriteFillAnimatorProxy.AnimationComplete += OnSpriteFillAnimationComplete;
                    spriteFillAnimator.Play(ANIM_SPRITE_FILL);
                    break;
                }
                case ANIM_CLOSE:
                {
                    FillAnimationCompleteEvent?.Invoke(trainCar);

                    if (!trainCar.ParentTrain.TrainModel.Filled)
                    {
                        trainCar.BoxCollider.enabled = true;
                    }
                    
                    break;
                }
            }
        }

        private void OnSpriteFillAnimationComplete(string animationName)
        {
            spriteFillAnimatorProxy.AnimationComplete -= OnSpriteFillAnimationComplete;

            animator.Play(ANIM_CLOSE);
        }

        #endregion

        /// <summary>
        /// An unknown good returns before any state changes. A running cooldown is checked before
        /// the inventory, so the Cooldown state wins even when enough goods are held.
        /// </summary>
        public void UpdateOrderRequirement(TrainModel.TrainCarModel trainCarModel)
        {
            this.trainCarModel = trainCarModel;

            GoodsDef goodsDef = ItemManager.GetItemDef<GoodsDef>(trainCarModel.RequiredGoodId);
            if (goodsDef == null)
            {
                return;
            }

            animator.Play(ANIM_SIGN_IDLE);

            if (!string.IsNullOrEmpty(trainCarModel.CooldownTimerId))
            {
                ChangeUIState(UI_STATE_COOLDOWN);
                return;
            }

            Sprite originalSprite = requiredItemSpriteRenderer.sprite;

            if (InventoryManager.InventoryItemCount(goodsDef.Id) >= trainCarModel.RequiredGoodCount)
            {
                ChangeUIState(UI_STATE_ORDER_FILLABLE);
            }
            else
            {
                ChangeUIState(UI_STATE_ORDER_NOT_FILLABLE);
            }

            // If the old sprite contains the new icon, keep the sprite and everything will be set.
            if (originalSprite != null && originalSprite.texture != null && originalSprite.texture.name == goodsDef.IconAssetId)
            {
                requiredItemSpriteRenderer.sprite = originalSprite;
                requiredItemSprite = originalSprite;
            }
            else
            {
                requiredItemSpriteRenderer.sprite = null;
                SetItemIcon(goodsDef.IconAssetId, ref requiredItemAssetLoadProxy, OnRequiredIconLoaded);
            }

            SetRequiredItemQuantity(trainCarModel.RequiredGoodCount);
        }

        public void PlayAnimation(string animationState)
        {
            animator.Play(animationState);
        }

        #region Icon Loading

        /// <summary>
        /// The proxy is passed by ref so the new load is stored in the caller's field, which the
        /// loaded callbacks compare against.
        /// </summary>
        private void SetItemIcon(string iconAssetId, ref AssetLoadProxy assetLoadProxy, Action<AssetLoadProxy> iconLoadedCallback)
        {
            UnloadIconAsset(assetLoadProxy);
            assetLoadProxy = AssetManager.Instance.LoadAssetAsync(iconAssetId, iconLoadedCallback, null, false);
        }

        private void SetRequiredItemQuantity(int requiredItemQuantity)
        {
            // Replaces {QUANTITY} in the localized text, for example with 12 when twelve goods are
            // required.
            quantityLabel.text = LocalizationUtils.Get("quantity-required", new Dictionary<string, string>
            {
                {"{QUANTITY}", requiredItemQuantity.ToString()}
            });
        }

        private void OnRequiredIconLoaded(AssetLoadProxy assetLoadProxy)
        {
            // A callback from a load that has since been replaced is ignored.
            if (requiredItemAssetLoadProxy != assetLoadProxy)
            {
                return;
            }

            requiredItemSprite = GetSpriteFromAssetLoadProxy(assetLoadProxy);
            requiredItemSpriteRenderer.sprite = requiredItemSprite;
            requiredItemSpriteRenderer.enabled = true;
        }

        private void OnRewardIconLoaded(AssetLoadProxy assetLoadProxy)
        {
            if (rewardItemAssetLoadProxy != assetLoadProxy)
            {
                return;
            }

            rewardItemSpriteRenderer.sprite = GetSpriteFromAssetLoadProxy(assetLoadProxy);
            rewardItemSpriteRenderer.enabled = true;
        }

        // If part of a texture is needed, the texture should be loaded with a different call
        private Sprite GetSpriteFromAssetLoadProxy(AssetLoadProxy assetLoadProxy)
        {
            if (assetLoadProxy == null)
            {
                return null;
            }

            // Reads the texture under the first asset key and wraps the whole texture in a sprite
            // with a centred pivot.
            Texture requiredItemTexture = AssetManager.Instance.Get<Texture>(assetLoadProxy.AssetKeys[0]);

            if (requiredItemTexture == null)
            {
                return null;
            }

            requiredItemTexture.name = assetLoadProxy.AssetKeys[0];

            return Sprite.Create(requiredItemTexture as Texture2D, new Rect(0, 0, requiredItemTexture.width, requiredItemTexture.height), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Unloads the proxy's assets by its load id.
        /// </summary>
        private void UnloadIconAsset(AssetLoadProxy assetLoadProxy)
        {
            if (assetLoadProxy != null)
            {
                AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);
                assetLoadProxy = null;
            }
        }

        #endregion
    }
}
