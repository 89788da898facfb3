using Talrora.UI;
using Talrora.Utils;
using UnityEngine;

namespace Talrora.GameStates.World
{
	/// <summary>The speech tooltip over a character or building ("BarkToolTip"): a main line and an optional subtitle, closing itself after AutoCloseDelay.</summary>
	public class BarkTechTooltip : BaseMenu
	{
		[SerializeField]
		private TMPro.TextMeshPro mainLabel;
		[SerializeField]
		private TMPro.TextMeshPro subLabel;
		[SerializeField]
		private float autoCloseDelay = 3f;

		public float AutoCloseDelay { get { return autoCloseDelay; } }

		public Transform CachedTransform
		{
			get
			{
				if (cachedTransform == null)
				{
					cachedTransform = transform;
				}
				return cachedTransform;
			}
		}

		/// <summary>Shows the localized main line (a loc key) and the subtitle (already localized text, or null for none).</summary>
		public void Init(string mainLocKey, string subtitle)
		{
			Init(null);
			if (mainLabel != null)
			{
				mainLabel.text = LocalizationUtils.Get(mainLocKey);
			}
			if (subLabel != null)
			{
				subLabel.text = subtitle ?? string.Empty;
				subLabel.gameObject.SetActive(!string.IsNullOrEmpty(subtitle));
			}
			Show();
		}
	}
}
