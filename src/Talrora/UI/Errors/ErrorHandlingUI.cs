using System;
using Talrora.Utils;
using UnityEngine;

namespace Talrora.UI.Errors
{
	/// <summary>
	/// The connection / loading error panel (prefab "ErrorHandlingUI"): a large blocking panel with a message and a
	/// button, a small banner with a message, or just a symbol. Texts are localisation ids.
	/// </summary>
	public class ErrorHandlingUI : MonoBehaviour
	{
		public enum StyleType
		{
			Large,
			Small,
			Symbol
		}

		[SerializeField] GameObject largePanel;
		[SerializeField] GameObject smallPanel;
		[SerializeField] GameObject symbolPanel;
		[SerializeField] UILabel primaryLabel;
		[SerializeField] UILabel secondaryLabel;
		[SerializeField] UILabel smallLabel;
		[SerializeField] UIButton button;

		StyleType style = StyleType.Large;
		string primaryText;
		string secondaryText;
		bool initialized;

		/// <summary>Fired when the player presses the panel's button.</summary>
		public event Action Clicked;

		public void Init()
		{
			if (!initialized && button != null)
			{
				EventDelegate.Add(button.onClick, OnButtonClicked);
			}
			initialized = true;
			Reset();
			Hide();
		}

		/// <summary>Clears the texts and the click handlers and goes back to the large style.</summary>
		public void Reset()
		{
			Clicked = null;
			primaryText = null;
			secondaryText = null;
			style = StyleType.Large;
			Refresh();
		}

		public void Show()
		{
			Refresh();
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		public StyleType Style
		{
			get { return style; }
			set
			{
				style = value;
				Refresh();
			}
		}

		public string PrimaryText
		{
			get { return primaryText; }
			set
			{
				primaryText = value;
				Refresh();
			}
		}

		public string SecondaryText
		{
			get { return secondaryText; }
			set
			{
				secondaryText = value;
				Refresh();
			}
		}

		void Refresh()
		{
			SetActive(largePanel, style == StyleType.Large);
			SetActive(smallPanel, style == StyleType.Small);
			SetActive(symbolPanel, style == StyleType.Symbol);
			SetText(primaryLabel, primaryText);
			SetText(smallLabel, primaryText);
			SetText(secondaryLabel, secondaryText);
			// the button is there when someone listens to it (retry / reload)
			if (button != null)
			{
				button.gameObject.SetActive(style == StyleType.Large && Clicked != null);
			}
		}

		void OnButtonClicked()
		{
			Action handler = Clicked;
			if (handler != null)
			{
				handler();
			}
		}

		static void SetActive(GameObject go, bool active)
		{
			if (go != null)
			{
				go.SetActive(active);
			}
		}

		static void SetText(UILabel label, string stringId)
		{
			if (label != null)
			{
				label.text = string.IsNullOrEmpty(stringId) ? string.Empty : LocalizationUtils.Get(stringId);
				label.gameObject.SetActive(!string.IsNullOrEmpty(stringId));
			}
		}
	}
}
