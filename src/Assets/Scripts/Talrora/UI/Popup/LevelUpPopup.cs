namespace Talrora.UI.Popup
{
	using System;
	using System.Collections.Generic;

	using Core;

	using Talrora.Analytics;
	using Talrora.DataModel;
	using Talrora.Managers;

	using UnityEngine;

	/**
	 * @class Talrora.UI.LevelUpPopup
	 * 
	 * @desc 
	 * 
	 * This class handles all of the default behaviors for the level up popup.
	 * 
	 */
	public class LevelUpPopup : BasePopup
	{
		public const string ON_LEVEL_UP_POPUP_CLOSED = "OnLevelUpCatClosed";

		/// <summary>
		/// VO for Cat Level Up items
		/// </summary>
		public sealed class LevelUpItemVO
		{
			private ItemDef itemDef;
			private long amount;

			public LevelUpItemVO(ItemDef itemDef, long amount = 1)
			{
				this.itemDef = itemDef;
				this.amount = amount;
			}

			public ItemDef ItemDef
			{
				get
				{
					return this.itemDef;
				}
			}

			public long Amount
			{
				get
				{
					return this.amount;
				}
			}
		}

		[SerializeField]
		[Header("UI Variables")]
		[Tooltip("The done button.")]
		private UIButton doneButton;

		[SerializeField]
		[Tooltip("The rewards view container.")]
		private LevelUpRewardsView rewardsView;

		[SerializeField]
		[Tooltip("The unlocks view container")]
		private LevelUpUnlocksView unlocksView;

		[SerializeField]
		[Tooltip("The new level label")]
		private TMPro.TextMeshPro levelLabel;

		// a list of unlocked level up rewards
		private List<LevelUpRewardItem> unlockedItemList;

		// The rewards from leveling up
		private LootContainerModel rewards;

		// The collection of rewards to give in the level up popup
		private ICollection<ClaimedLootModel> claimedRewards;


		/// <summary>
		/// Init the specified popupDef, ctaCallback, cancelCallback and properties.
		/// </summary>
		/// <param name="popupDef">Popup def.</param>
		/// <param name="ctaCallback">CTA Button callback.</param>
		/// <param name="cancelCallback">Cancel Button callback.</param>
		/// <param name="properties">Properties.</param>
		public override void Init(PopupDef popupDef, Action<BasePopup> ctaCallback, Action<BasePopup> cancelCallback, PropertyContainer properties)
		{
			// FPS tracking runs while this popup is up. OnButtonClick turns it off and reports the
			// collected figures.
			FPSTracker.Enable(true);

			// call super to set up the presenter core items
			base.Init(popupDef, ctaCallback, cancelCallback, properties);

			// Closing is handled by the button buttons
			PanelManager.VeilTouchHandler.RemoveVeilTouch(this.OnVeilClicked);

			// "level" must be stored as a long.
			long newLevel = properties.Get<long>("level");

			this.levelLabel.text = newLevel.ToString();

			// pull out the data provided and build the model and change the state
			List<LevelUpItemVO> rewardItemVOs = new List<LevelUpItemVO>();
			List<LevelUpItemVO> unlockItemVOs = new List<LevelUpItemVO>();

			// now cycle through the rewards and set up model data
			this.claimedRewards = properties.Get<ICollection<ClaimedLootModel>>("claimedRewards");
			if (this.claimedRewards != null)
			{
				foreach (ClaimedLootModel model in this.claimedRewards)
				{
					ItemDef itemDef = ItemManager.GetItemDef(model.Loot.ItemId);
					// Rewards whose item id has no ItemDef are left out of the view. OnButtonClick
					// still creates a doober for every claimed reward.
					if (itemDef != null)
					{
						rewardItemVOs.Add(new LevelUpItemVO(itemDef, model.Loot.Count));
					}
				}
			}

			this.rewardsView.Init(rewardItemVOs);

			// get unlocked items data and set up UI
			List<GoodsDef> levelUnlockedGoods = GoodsManager.GetAllUnlockedGoodsAtAccountLevel(newLevel);

			foreach (GoodsDef levelUnlockedGood in levelUnlockedGoods)
			{
				// Each good unlocked at this level is listed with an amount of 1.
				unlockItemVOs.Add(new LevelUpItemVO(levelUnlockedGood as ItemDef, 1));
			}

			this.unlocksView.Init(unlockItemVOs);

			// update the view to show any animations or other items relying on updated data/scales/anchors
			this.UpdateView();
		}

		public override void Dispose()
		{
			base.Dispose();
			// Destroy inside base.Dispose is deferred to the end of the frame, so the child views
			// can still be disposed here.
			this.rewardsView.Dispose();
			this.unlocksView.Dispose();
		}

		/// <summary>
		/// Updates the visuals for this popup
		/// </summary>
		public void UpdateView()
		{
			this.rewardsView.UpdateView();
			this.unlocksView.UpdateView();
		}

		/// <summary>
		/// Handles the back button by closing the current popup if possible. If it is not possibe
		/// we just return.
		/// </summary>
		public override void HandleBackButton()
		{
			// Requires the done button to be visible and enabled. Because OnButtonClick disables
			// it, repeated back presses do nothing.
			if (this.Showing && this.doneButton.gameObject.activeInHierarchy && this.doneButton.isEnabled)
			{
				this.OnButtonClick();
			}

			return;
		}

		public void OnButtonClick()
		{
			if (this.claimedRewards != null)
			{
				int panelDepth = GetComponent<UIPanel>().depth;
				Vector3 lootOffset = Vector3.zero;

				foreach (ClaimedLootModel model in this.claimedRewards)
				{
					// Doobers are drawn one depth above this panel so they appear over the popup.
					// They all start from the same zero offset.
					LootManager.CreateTweeningLootDoober(model.Context, model.Loot.ItemId, model.Loot.Count, lootOffset, panelDepth + 1);
				}
			}
			// Disabling the done button blocks a second click through the button or the back
			// button.
			this.doneButton.isEnabled = false;

			if (this.ctaCallback != null)
			{
				this.ctaCallback(this);
			}

			FPSTracker.Enable(false);
			// The stats are read right after tracking stops, so they cover the period since Init.
			TrackGameStats();
			this.Hide();
		}

		private void TrackGameStats()
		{
			GameStatsTracking tracking = new GameStatsTracking(PlayerModel.Instance.Level, FPSTracker.MinFps, FPSTracker.MaxFps, FPSTracker.AvgFps);
			AnalyticsManager.TrackEvent(tracking);
		}

		protected override void OnVeilClicked()
		{
			this.OnButtonClick();
		}

		protected override bool ShowForegroundUI
		{
			get
			{
				return false;
			}
		}

		protected override bool ShowVeil
		{
			get
			{
				return true;
			}
		}
	}
}
