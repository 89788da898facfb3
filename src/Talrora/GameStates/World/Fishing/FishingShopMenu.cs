/*
 * Shows one fishing tool's name, gem cost and icon in the shop menu. A purchase spends the tool's
 * premium cost, applies the inventory change for one unit, and then hides the menu. Init must run
 * first: until it has found a def, the buy button does nothing.
 */
using System;
using Talrora.DataModel;
using Talrora.DataModel.Fishing;
using Talrora.Managers;
using Talrora.UI;
using Talrora.Utils;
using UnityEngine;

namespace Talrora.GameStates.World.Fishing
{
	/// <summary>The fishing shop ("FishingShopUI"): buys one more of a fishing tool with gems (its premium cost).</summary>
	public class FishingShopMenu : BaseMenu
	{
		[SerializeField]
		private TMPro.TextMeshPro titleLabel;
		[SerializeField]
		private TMPro.TextMeshPro costLabel;
		[SerializeField]
		private UIAsyncTexture toolTexture;

		private FishingToolDef fishingToolDef;

		public FishingToolDef FishingToolDef { get { return fishingToolDef; } }

		public void Init(string fishingToolId, Action onHiddenCallback)
		{
			// The base Init runs before the def lookup. It therefore happens even when the id
			// finds no def and the method returns with the labels left as they were.
			Init(onHiddenCallback);
			fishingToolDef = ItemManager.GetItemDef<FishingToolDef>(fishingToolId);
			if (fishingToolDef == null)
			{
				return;
			}
			if (titleLabel != null)
			{
				titleLabel.text = LocalizationUtils.Get(fishingToolDef.DisplayNameId);
			}
			if (costLabel != null)
			{
				costLabel.text = fishingToolDef.PremiumCurrencyCost.ToString();
			}
			if (toolTexture != null)
			{
				toolTexture.SetTextureAssetId(fishingToolDef.IconAssetId);
			}
		}

		public void OnBuyButtonClicked()
		{
			// A missing def or too little premium currency ends the click with nothing spent and
			// the menu still open.
			if (fishingToolDef == null || !UIUtil.PremiumCurrencyAvailable(fishingToolDef.PremiumCurrencyCost))
			{
				return;
			}

			// The currency is consumed before the inventory delta is built. The menu hides whether
			// or not a delta came back.
			PlayerModel.Instance.CurrencyConsume("premium", fishingToolDef.PremiumCurrencyCost).Apply();
			IDeltaContext delta = InventoryManager.AddMissingResourceInventoryItem(fishingToolDef.Id, 1, "Gems", fishingToolDef.PremiumCurrencyCost, "Fishing", fishingToolDef.Id);
			if (delta != null)
			{
				delta.Apply();
			}
			Hide();
		}
	}
}
