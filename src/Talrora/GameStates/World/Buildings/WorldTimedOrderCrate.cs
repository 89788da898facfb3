namespace Talrora.GameStates.World.Buildings
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Core;
	using Core.AssetManager;
	using TMPro;
	using Talrora.UI.State;
	using UnityEngine;
	using Utils;

	/// <summary>
	/// This class represents a world crate state for timed orders
	/// </summary>
	public class WorldTimedOrderCrate : MonoBehaviour
	{
		public const string ASSET_ID = "WorldTimedOrderCrate";
		#region constants

		private const string UI_STATE_ORDER_FILLABLE = "OrderFillable";
		private const string UI_STATE_ORDER_NOT_FILLABLE = "OrderNotFillable";
		private const string UI_STATE_ORDER_FILLED = "OrderFilled";

		public const string ANIM_ENTER = "Enter";
		public const string ANIM_FILL = "Fill";
		public const string ANIM_CLOSE = "Close";
		public const string ANIM_CLOSED_IDLE = "ClosedIdle";

		public const string ANIM_SIGN_ENTER = "SignEnter";
		public const string ANIM_SIGN_IDLE = "SignIdle";

		public const string ANIM_JIGGLE = "Jiggle";
		public const string ANIM_SPRITE_FILL = "trainspritefill1";

		#endregion

		#region public variables
		#endregion

		#region private variables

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
		private GameObject crateShadow;

		[SerializeField]
		private float spriteFillAnimationDelay = 0.3f;

		private Transform cachedTransform;

		private TimedOrdersBuildingCrateContainer parentContainer;

		private UIStateController uiStateController;

		private Animator animator;

		private DataModel.TimedOrdersCargoModel timedOrderCargoModel;

		private AssetLoadProxy requiredItemAssetLoadProxy;

		private Sprite requiredItemSprite;

		private Animator spriteFillAnimator;

		private Utils.AnimatorProxy spriteFillAnimatorProxy;

		private SpriteRenderer[] fillSprites;

		private BoxCollider boxCollider;

		#endregion

		#region variables

		List<DataModel.IDeltaContext> rewardContextsToApply;

		#endregion

		#region events

		/// <summary>
		/// Occurs when the fill animation has completed.
		/// </summary>
		public Action<WorldTimedOrderCrate> FillAnimationCompleteEvent;

		#endregion

		/// <summary>
		/// Initializes this crate
		/// </summary>
		/// <param name="parentContainer">the container for this crate</param>
		/// <param name="timedOrderCargoModel">the cargo model this crate represents</param>
		public void Init(TimedOrdersBuildingCrateContainer parentContainer,
			DataModel.TimedOrdersCargoModel timedOrderCargoModel)
		{
			// Dispose runs first, so a repeated Init drops the previous icon load and does not
			// subscribe to inventory changes twice.
			Dispose();

			this.parentContainer = parentContainer;
			this.timedOrderCargoModel = timedOrderCargoModel;

			uiStateController = GetComponent<UIStateController>();
			animator = GetComponent<Animator>();

			boxCollider = GetComponentInChildren<BoxCollider>(true);

			spriteFillAnimator = spriteFillContainer.GetComponent<Animator>();
			spriteFillAnimatorProxy = spriteFillContainer.GetComponent<Utils.AnimatorProxy>();
			fillSprites = spriteFillContainer.GetComponentsInChildren<SpriteRenderer>(true);

			// A filled crate shows its closed idle and loads no icon, so requiredItemSprite stays
			// null.
			if (timedOrderCargoModel.Filled)
			{
				ChangeUIState(UI_STATE_ORDER_FILLED);
				animator.Play(ANIM_CLOSED_IDLE);
			}
			else
			{
				UpdateOrderRequirement();
				animator.Play(ANIM_SIGN_ENTER);
			}

			// Subscribed even for filled crates; OnInventoryChanged ignores filled models.
			Managers.InventoryManager.OnInventoryModified += OnInventoryChanged;
		}

		/// <summary>
		/// Disposes this crate
		/// </summary>
		public void Dispose()
		{
			UnloadIconAsset(requiredItemAssetLoadProxy);
			requiredItemSprite = null;

			// Removing a handler that was never added has no effect on a C# event, so Dispose can
			// run before any Init.
			Managers.InventoryManager.OnInventoryModified -= OnInventoryChanged;

			if (rewardContextsToApply != null)
			{
				rewardContextsToApply.Clear();
			}
		}

		/// <summary>
		/// Changes the UI state
		/// </summary>
		/// <param name="newState">the new state</param>
		public void ChangeUIState(string newState)
		{
			uiStateController.ChangeState(newState);
		}

		/// <summary>
		/// Plays the fill animation
		/// </summary>
		public void PlayFillSequence()
		{
			// NOTE we remove the inventory changed callback here since we're wiping the ui. We
			// don't want it to reset.
			Managers.InventoryManager.OnInventoryModified -= OnInventoryChanged;

			ChangeUIState(UI_STATE_ORDER_FILLED);
			animator.Play(ANIM_ENTER);

			// The fill sequence runs in steps: Enter plays, then after the delay the sprite fill
			// plays, then Close, and Close completing raises FillAnimationCompleteEvent.
			StartCoroutine(PlaySpriteFillAnimation());
		}

		/// <summary>
		/// Plays the sprite fill animation
		/// </summary>
		/// <returns>The sprite fill animation.</returns>
		private IEnumerator PlaySpriteFillAnimation()
		{
			yield return new WaitForSeconds(spriteFillAnimationDelay);

			foreach(SpriteRenderer fillSprite in fillSprites)
			{
				// The sprite is still null here if the icon load has not finished.
				fillSprite.sprite = requiredItemSprite;
				fillSprite.GetComponent<Misc.BillboardedWorldSprite>().ForceUpdateTransform();
			}

			// Subscribed before Play so completion is not missed. The handler unsubscribes, so
			// each fill triggers Close only once.
			spriteFillAnimatorProxy.AnimationComplete
				+= OnSpriteFillAnimationComplete;

			spriteFillAnimator.Play(ANIM_SPRITE_FILL);
		}

		/// <summary>
		/// Callback invoked when the crate has completed a fill animation
		/// </summary>
		public void OnAnimationComplete(string animationName)
		{
			// Only Close raises FillAnimationCompleteEvent; other names are ignored.
			switch (animationName)
			{
				case ANIM_ENTER:
					// NOTE currently doing animation stuffs in animator, so nothing to do here
					break;

				case ANIM_CLOSE:
					if (FillAnimationCompleteEvent != null)
					{
						FillAnimationCompleteEvent(this);
					}

					break;
			}
		}

		/// <summary>
		/// Called when a sprite fill animation has completed
		/// </summary>
		/// <param name="animationName">the name of the animation</param>
		private void OnSpriteFillAnimationComplete(string animationName)
		{
			spriteFillAnimatorProxy.AnimationComplete -= OnSpriteFillAnimationComplete;
			animator.Play(ANIM_CLOSE);
		}

		/// <summary>
		/// Updates the order requirement ui state
		/// </summary>
		public void UpdateOrderRequirement()
		{
			DataModel
				.GoodsDef goodsDef = Managers
					.ItemManager
					.GetItemDef<DataModel
					.GoodsDef>(timedOrderCargoModel.RequiredGoodId);

			// An unknown good id leaves the sign, state and icon unchanged.
			if (goodsDef == null)
			{
				return;
			}

			animator.Play(ANIM_SIGN_IDLE);

			UpdateOrderFillability();

			// Cleared before the async load so the previous good's icon is not shown meanwhile.
			requiredItemSpriteRenderer.sprite = null;
			SetItemIcon(
				goodsDef.IconAssetId,
				ref requiredItemAssetLoadProxy,
				OnRequiredIconLoaded);

			SetRequiredItemQuantity(timedOrderCargoModel.RequiredGoodCount);
		}

		/// <summary>
		/// Updates the order fillability ui state
		/// </summary>
		public void UpdateOrderFillability()
		{
			// Fillable when the held count meets or exceeds the requirement. For example, 5 held
			// with 5 required is fillable.
			if (Managers.InventoryManager.InventoryItemCount(timedOrderCargoModel.RequiredGoodId)
				>= timedOrderCargoModel.RequiredGoodCount)
			{
				ChangeUIState(UI_STATE_ORDER_FILLABLE);
			}
			else
			{
				ChangeUIState(UI_STATE_ORDER_NOT_FILLABLE);
			}
		}

		/// <summary>
		/// Plays the animation for the given state (used for crate jigg)
		/// </summary>
		/// <param name="animationState">the animation state to play</param>
		public void PlayAnimation(string animationState)
		{
			animator.Play(animationState);
		}

		/// <summary>
		/// Sets the item icon for the given icon uiImage
		/// </summary>
		/// <param name="iconAssetId">asset id for icon</param>
		/// <param name="assetLoadProxy">current asset load proxy</param>
		/// <param name="iconLoadedCallback">callback when icon is loaded</param>
		private void SetItemIcon(string iconAssetId,
			ref AssetLoadProxy assetLoadProxy,
			Action<AssetLoadProxy> iconLoadedCallback)
		{
			// Any earlier load is unloaded before the new one starts.
			UnloadIconAsset(assetLoadProxy);

			assetLoadProxy = AssetManager
				.Instance
				.LoadAssetAsync(iconAssetId, iconLoadedCallback);
		}

		/// <summary>
		/// Sets the text for the given item quantity
		/// </summary>
		/// <param name="requiredItemQuantity">the required quantity to set in the text</param>
		private void SetRequiredItemQuantity(int requiredItemQuantity)
		{
			quantityLabel.text = LocalizationUtils.Get(
				"quantity-required",
				new Dictionary<string, string>()
				{
					{ "{QUANTITY}", requiredItemQuantity.ToString() }
				});
		}

		#region asset loading

		/// <summary>
		/// Called when required item icon is loaded
		/// </summary>
		/// <param name="assetLoadProxy">asset load proxy associated with loaded icon</param>
		private void OnRequiredIconLoaded(AssetLoadProxy assetLoadProxy)
		{
			// Only the most recent load may set the sprite; stale callbacks from replaced loads
			// are dropped.
			if (requiredItemAssetLoadProxy != assetLoadProxy)
			{
				return;
			}

			requiredItemSprite = GetSpriteFromAssetLoadProxy(assetLoadProxy);
			requiredItemSpriteRenderer.sprite = requiredItemSprite;
			requiredItemSpriteRenderer.enabled = true;
		}

		/// <summary>
		/// Gets a sprite from the given asset load proxy
		/// </summary>
		/// <returns>the sprite in the asset load proxy</returns>
		/// <param name="assetLoadProxy">the asset load proxy to get a sprite for</param>
		private Sprite GetSpriteFromAssetLoadProxy(AssetLoadProxy assetLoadProxy)
		{
			if (assetLoadProxy == null)
			{
				return null;
			}

			// Only the first asset key of the load is used.
			Texture assetTexture = AssetManager
				.Instance
				.Get<Texture>(assetLoadProxy.AssetKeys[0]);

			if (assetTexture == null)
			{
				return null;
			}

			// Covers the whole texture with the pivot at its centre.
			return Sprite.Create(
				assetTexture as Texture2D,
				new Rect(0, 0, assetTexture.width, assetTexture.height),
				new Vector2(0.5f, 0.5f));
		}

		/// <summary>
		/// Unloads the asset in the given load proxy
		/// </summary>
		/// <param name="assetLoadProxy">the asset load proxy associated with the asset tounload</param>
		private void UnloadIconAsset(AssetLoadProxy assetLoadProxy)
		{
			if (assetLoadProxy != null)
			{
				AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);
				assetLoadProxy = null;
			}
		}

		#endregion

		#region event handling

		/// <summary>
		/// Called when inventory changes
		/// </summary>
		private void OnInventoryChanged(DataModel.ItemDef.ItemType itemType,
			string itemId,
			long itemQuantity,
			DataModel.ItemDeltaContext context)
		{
			// Reacts only to changes in the required good while the order is unfilled.
			if (timedOrderCargoModel.RequiredGoodId != itemId || timedOrderCargoModel.Filled)
			{
				return;
			}

			UpdateOrderRequirement();
		}

		#endregion

		#region getters/setters

		/// <summary>
		/// Gets the cached transform of this behaviour.
		/// </summary>
		/// <value>The cached transform.</value>
		public Transform CachedTransform
		{
			get
			{
				// The transform lookup is done once and cached.
				if (cachedTransform == null)
				{
					cachedTransform = transform;
				}

				return cachedTransform;
			}
		}

		/// <summary>
		/// Gets the parent container.
		/// </summary>
		/// <value>The parent container.</value>
		public TimedOrdersBuildingCrateContainer ParentContainer
		{
			get
			{
				return parentContainer;
			}
		}

		/// <summary>
		/// Gets the timed order cargo model.
		/// </summary>
		/// <value>The timed order cargo model.</value>
		public DataModel.TimedOrdersCargoModel TimedOrderCargoModel
		{
			get
			{
				return timedOrderCargoModel;
			}
		}

		/// <summary>
		/// Gets the box collider.
		/// </summary>
		/// <value>The box collider.</value>
		public BoxCollider BoxCollider
		{
			get
			{
				return boxCollider;
			}

			set
			{
				boxCollider = value;
			}
		}

		/// <summary>
		/// Gets the crate shadow.
		/// </summary>
		/// <value>The crate shadow.</value>
		public GameObject CrateShadow
		{
			get
			{
				return crateShadow;
			}
		}

		/// <summary>
		/// After the crate has comoleted its animation, this list of reward contexts will be
		/// applied to the player
		/// </summary>
		/// <value>The reward contexts to apply.</value>
		public List<DataModel.IDeltaContext> RewardContextsToApply
		{
			get
			{
				return rewardContextsToApply;
			}

			set
			{
				rewardContextsToApply = value;
			}
		}

		#endregion
	}
}
