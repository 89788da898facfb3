namespace Talrora.UI.Popup
{
	using System;
	using Core;
	using Managers;
	using UnityEngine;

	/**
	 * @class Talrora.UI.GenericPopup
	 * 
	 * @desc 
	 * 
	 * This class handles all of the default behaviors for a given generic popup such as OK/Cancel, Yes/No, Cancel or no button.
	 * 
	 */
	public class GenericPopup : BasePopup
	{
		// Max number of allowable buttons
		private const int MAX_NUM_BUTTONS = 2;

		// Button color/style choices
		public enum ButtonStyle
		{
			Positive,
			Negative,
			Neutral,
			Blue
		}

		// button state name represent the state where there are no buttons
		private const string NO_BUTTON_STATE = "NoButton";

		// button state name represent the state where there is one button
		private const string ONE_BUTTON_STATE = "OneButton";

		// button state name represent the state where there are two buttons
		private const string TWO_BUTTON_STATE = "TwoButton";

		// close button state name represent the state where the close button is active to detect input
		private const string CLOSE_BUTTON_ACTIVE_STATE = "CloseActive";

		// close button state name represent the state where the close button is not active
		private const string CLOSE_BUTTON_INACTIVE_STATE = "CloseInactive";

		[SerializeField]
		[Header("UI Variables")]
		private UIButton button1;

		[SerializeField]
		private UIButton button2;

		[SerializeField]
		private TMPro.TextMeshPro titleLabel;

		[SerializeField]
		private TMPro.TextMeshPro bodyLabel;

		[SerializeField]
		private TMPro.TextMeshPro button1Label;

		[SerializeField]
		private TMPro.TextMeshPro button2Label;

		[SerializeField]
		private Talrora.UI.State.UIStateController dialogUIStateController;

		[SerializeField]
		private Talrora.UI.State.UIStateController closeButtonUIStateController;

		[SerializeField]
		private Talrora.UI.State.UIStateController button1UIStateController;

		[SerializeField]
		private Talrora.UI.State.UIStateController button2UIStateController;


		// number of buttons in this popup
		private int numButtons;

		// if true the the close button will be NOT be added to the view
		private bool hideCloseButton;
		private Action<BasePopup> button1Callback;
		private Action<BasePopup> button2Callback;
		private Action closeButtonCallback;


		/// <summary>
		/// Init the specified popupDef, button1Callback, button2Callback and properties.
		/// </summary>
		/// <param name="popupDef">Popup def.</param>
		/// <param name="button1Callback">Button1 callback.</param>
		/// <param name="button2Callback">Button2 callback.</param>
		/// <param name="properties">Properties.</param>
		public override void Init(PopupDef popupDef, Action<BasePopup> button1Callback, Action<BasePopup> button2Callback, PropertyContainer properties)
		{
			// check assumptions
			if (properties == null)
			{
				return;
			}

			// set button types from the properties
			PropertyContainer.Property numButtonsProperty = properties.GetProperty("numButtons");
			if (numButtonsProperty != null)
			{
				// The value must be a boxed int, or the cast throws.
				this.numButtons = (int)numButtonsProperty.Value;
			}

			// The count is clamped to the range 0 to MAX_NUM_BUTTONS. Example: 5 becomes 2, and -1
			// becomes 0.
			this.numButtons = Math.Min(Math.Max(this.numButtons, 0), GenericPopup.MAX_NUM_BUTTONS);

			// call super to set up the presenter core items
			base.Init(popupDef, button1Callback, button2Callback, properties);

			this.button1Callback = button1Callback;
			this.button2Callback = button2Callback;

			if (properties.ContainsKey("closeButtonCallback"))
			{
				this.closeButtonCallback = (Action)properties.Get<Action>("closeButtonCallback");
			}

			// set title label text
			PropertyContainer.Property titleText = properties.GetProperty("titleText");
			// A missing title or body shows as empty text. A present value must be a string.
			this.titleLabel.text = (titleText == null) ? string.Empty : (string)titleText.Value;

			// set body label text
			PropertyContainer.Property bodyText = properties.GetProperty("bodyText");
			this.bodyLabel.text = (bodyText == null) ? string.Empty : (string)bodyText.Value;

			// store the hide close button value
			PropertyContainer.Property hideCloseButton = properties.GetProperty("hideCloseButton");
			if (hideCloseButton != null)
			{
				this.hideCloseButton = (bool)hideCloseButton.Value;
			}

			// store the is modal value and adjust things as necessary
			PropertyContainer.Property isModal = properties.GetProperty("isModal");
			if (isModal != null)
			{
				this.isModal = (bool)isModal.Value;
			}

			// on modal we should not allow them to close on either close button nor the veil
			if (this.isModal)
			{
				if (this.numButtons == 0)
				{
					throw new ArgumentException("You cannot have a modal dialog with no CTA buttons!");
				}

				// Hiding the close button also turns off the back button, because HandleBackButton
				// checks this flag.
				this.hideCloseButton = true;
			}

			// change the close button state based on the view properties
			this.closeButtonUIStateController.ChangeState(this.hideCloseButton ? GenericPopup.CLOSE_BUTTON_INACTIVE_STATE : GenericPopup.CLOSE_BUTTON_ACTIVE_STATE);

			// init specific items
			this.InitButtonSpecificItems();
		}

		/// <summary>
		/// Called when popup removed from PanelManager, clears resources Dispose
		/// on children
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();

			if (Managers.PanelManager.VeilTouchHandler != null)
			{
				Managers.PanelManager.VeilTouchHandler.RemoveVeilTouch(this.OnCloseButtonClicked);
			}
		}

		/// <summary>
		/// Handles the back button by closing the current popup if possible. If it is not possibe
		/// we just return.
		/// </summary>
		public override void HandleBackButton()
		{
			// Acts only when the close button is available and the popup is fully shown. Back
			// presses during transitions are ignored.
			if (!this.hideCloseButton && this.Showing)
			{
				this.OnCloseButtonClicked();
			}

			return;
		}

		/// <summary>
		/// Shows buttons depending on count passed in properties
		/// </summary>
		private void InitButtonSpecificItems()
		{
			if (this.numButtons == 0)
			{
				this.dialogUIStateController.ChangeState(GenericPopup.NO_BUTTON_STATE);
			}
			else if (this.numButtons == 1)
			{
				this.dialogUIStateController.ChangeState(GenericPopup.ONE_BUTTON_STATE);
				this.SetButtonData(this.button1);
			}
			else if (this.numButtons == 2)
			{
				this.dialogUIStateController.ChangeState(GenericPopup.TWO_BUTTON_STATE);
				this.SetButtonData(this.button1);
				this.SetButtonData(this.button2);
			}
			else
			{
				throw new InvalidOperationException("Invalid number of buttons.");
			}
		}

		/// <summary>
		/// Sets the button data for style and text label
		/// </summary>
		/// <param name="button">Button.</param>
		private void SetButtonData(UIButton button)
		{
			if (button == null)
			{
				return;
			}

			// grab the correct input from the properties based on button reference
			PropertyContainer.Property titleStyle;
			PropertyContainer.Property titleText;
			Talrora.UI.State.UIStateController buttonUIStateController;
			TMPro.TextMeshPro buttonTextLabel;
			// Any button other than button1 reads the button2 properties.
			if (button == this.button1)
			{
				titleStyle = this.properties.GetProperty("button1Style");
				titleText = this.properties.GetProperty("button1Text");
				buttonUIStateController = this.button1UIStateController;
				buttonTextLabel = this.button1Label;
			}
			else
			{
				titleStyle = this.properties.GetProperty("button2Style");
				titleText = this.properties.GetProperty("button2Text");
				buttonUIStateController = this.button2UIStateController;
				buttonTextLabel = this.button2Label;
			}

			// set the style
			buttonUIStateController.ChangeState((titleStyle == null) ? GenericPopup.ButtonStyle.Positive.ToString() : ((GenericPopup.ButtonStyle)titleStyle.Value).ToString());

			// set the label
			buttonTextLabel.text = (titleText == null) ? string.Empty : (string)titleText.Value;
		}

		/// <summary>
		/// Callback from button1
		/// </summary>
		public void OnButton1Clicked()
		{
			// The button callback is not run here. It runs from OnHideComplete once the transition
			// out finishes.
			this.callbackToCallOnHidden = this.button1Callback;
			this.Hide();
		}

		/// <summary>
		/// Callback from button2
		/// </summary>
		public void OnButton2Clicked()
		{
			this.callbackToCallOnHidden = this.button2Callback;
			this.Hide();
		}

		/// <summary>
		/// Callback from close button
		/// </summary>
		public void OnCloseButtonClicked()
		{
			// Unlike the CTA buttons, the close callback runs at once, before the transition out
			// starts.
			if (this.closeButtonCallback != null)
			{
				this.closeButtonCallback();
			}

			this.Hide();
		}

		/// <summary>
		/// Returns the value parsed from hideForegroundUI, whereas the base always returns true.
		/// </summary>
		protected override bool ShowForegroundUI
		{
			get
			{
				return this.showForegroundUI;
			}
		}

		/// <summary>
		/// Generic popups always request the veil from PanelManager.
		/// </summary>
		protected override bool ShowVeil
		{
			get
			{
				return true;
			}
		}
	}
}
