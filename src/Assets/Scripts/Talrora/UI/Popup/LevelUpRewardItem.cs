/*
 * Builds a reward entry from a LootModel. Init finds a child "Label" and writes the shortened
 * count into it, finds a child "Icon" texture and starts loading its icon asynchronously, and
 * hooks a TooltipReceiver if one is attached. A missing child is logged as an error instead of
 * throwing. Dispose unloads the last icon load and disposes the tooltip receiver.
 */
namespace Talrora.UI.Popup
{
	using Core;
	using Core.AssetManager;

	using Talrora.DataModel;
	using Talrora.Managers;
	using Talrora.UI.Tooltips;
	using Talrora.Utils;

	using UnityEngine;

	
	public class LevelUpRewardItem : MonoBehaviour
	{
		private const int MILLION = 1000000;

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<LevelUpRewardItem>();

		/// <summary>
		/// Holds the most recently requested key; OnLoadComplete fetches the texture by this key,
		/// not from the proxy it receives.
		/// </summary>
		private string iconAssetKey;

		private AssetLoadProxy assetLoadProxy;

		private UITexture iconTexture;
		private TooltipReceiver tooltipReceiver;
		private LootModel lootModel;


		public void Init(LootModel lootModel)
		{
			this.lootModel = lootModel;

			// amount
			UILabel amountLabel = GameObjectUtils.FindChildComponent<UILabel>(this.transform, "Label");
			if (amountLabel != null)
			{
				// The count gets an "x" prefix, so a count of 12 shows "x12".
				amountLabel.text = string.Format("x{0}", this.GetShortenedNumberString(lootModel.Count));
			}
			else
			{
				logger.Error("Could not find UILabel with name 'Label' in LevelUpRewardItem");
			}

			// texture
			this.iconTexture = GameObjectUtils.FindChildComponent<UITexture>(this.transform, "Icon");
			if (this.iconTexture != null)
			{
				this.LoadIcon(ItemManager.GetIconAssetKey(lootModel.ItemId));
			}
			else
			{
				logger.Error("Could not find UITexture with name 'Icon' in LevelUpRewardItem");
			}

			this.tooltipReceiver = this.GetComponent<TooltipReceiver>();
			if(this.tooltipReceiver != null) 
			{
				this.tooltipReceiver.Init();
				this.tooltipReceiver.ShowTooltipEvent = this.OnShowTooltip;
			}
		}

		public void Dispose()
		{
			if (this.assetLoadProxy != null)
			{
				AssetManager.Instance.UnloadAssets(this.assetLoadProxy.LoadId);
			}

			if (this.tooltipReceiver != null)
			{
				this.tooltipReceiver.Dispose();
				this.tooltipReceiver = null;
			}
		}

		public void LoadIcon(string assetKey)
		{
			this.iconAssetKey = assetKey;

			// The previous load is unloaded first, so repeated LoadIcon calls do not keep earlier
			// icon assets loaded.
			if (this.assetLoadProxy != null)
			{
				AssetManager.Instance.UnloadAssets(this.assetLoadProxy.LoadId);
			}

			this.assetLoadProxy = AssetManager.Instance.LoadAssetAsync(assetKey, this.OnLoadComplete);
		}

		private void OnLoadComplete(AssetLoadProxy proxy)
		{
			// This uses the latest key, so a completion arriving for an earlier request still
			// fetches the newest icon.
			var texture = AssetManager.Instance.Get<Texture2D>(this.iconAssetKey);
			this.SetIcon(texture);
		}

		private void SetIcon(Texture2D texture)
		{
			this.iconTexture.mainTexture = texture;
		}

		public string GetShortenedNumberString(int number)
		{
			// Counts of a million or more show one decimal plus the localized "million-abbrev"
			// suffix, so 2,500,000 becomes "2.5" followed by the suffix. Smaller counts such as
			// 999999 print in full.
			if (number >= MILLION)
			{
				return (number / (float)MILLION).ToString("0.0") + LocalizationUtils.Get("million-abbrev");
			}

			return number.ToString();
		}

		/// <summary>
		/// Handle show tooltip event
		/// </summary>
		/// <param name="tooltipTarget">The GameObject the show tooltip event came from</param>
		private void OnShowTooltip(GameObject tooltipTarget)
		{
			Core.PropertyContainer propertyContainer = LootManager.GetTooltipDataForLoot(this.lootModel);

			if (propertyContainer == null)
			{
				return;
			}

			TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY, TooltipManager.TooltipShowSide.TOP, this.transform, propertyContainer);
		}
	}
}
