/*
 * Shows a localized speech bubble. Init switches the anchoring state, fills the body and footer
 * from localization ids, registers the panel with PanelManager and grows the dialog from zero
 * scale. Hide shrinks it back to zero, and HiddenEvent is raised only once that tween completes.
 * Dispose undoes Init by removing the panel and cancelling any tween still running on the dialog.
 */
namespace Talrora.UI
{
	using System;
	using Talrora.Managers;
	using Talrora.Utils;
	using UnityEngine;

	/// <summary>
	/// /@class Talrora.UI.NarrativeSpeechBubble
	/// </summary>
	public class NarrativeSpeechBubble : MonoBehaviour
	{
		public const string ASSET_ID = "NarrativeSpeechBubble";
		public const string DEFAULT_FOOTER_TEXT_ID = "tap-to-continue";
		public const string DEFAULT_ANCHORING = "NE";

		public static readonly string[] ANCHOR_TYPES = new string[] { "N", "S", "E", "W", "NE", "SE", "SW", "NW", "Center" };

		[SerializeField]
		private GameObject dialogContainer;

		[SerializeField]
		private TMPro.TextMeshPro bodyTextLabel;

		[SerializeField]
		private TMPro.TextMeshPro footerTextLabel;

		[SerializeField]
		private Talrora.UI.State.UIStateController uiStateController;

		[SerializeField]
		private BoxCollider tapToDismissCollider;


		[SerializeField]
		private float scaleTweenTime = 0.15f;

		/// <summary>
		/// Receives this bubble after the hide tween finishes; while null, OnHidden does nothing.
		/// </summary>
		public Action<NarrativeSpeechBubble> HiddenEvent;


		/// <summary>
		/// Inits the bubble.
		/// </summary>
		/// <param name="bodyTextId"> Body text.</param>
		/// <param name="footerTextId"> Footer text.</param>
		/// <param name="anchoringState"> Anchoring state.</param>
		/// <param name="destroyOnClick">If set to <c>true</c> destroy on click.</param>
		public void Init(string bodyTextId, string footerTextId, string anchoringState, bool destroyOnClick)
		{
			this.uiStateController.ChangeState(anchoringState);
			this.bodyTextLabel.text = LocalizationUtils.Get(bodyTextId);
			this.footerTextLabel.text = LocalizationUtils.Get(footerTextId);

			UIPanel uiPanel = this.GetComponent<UIPanel>();
			PanelManager.AddPanel(uiPanel, false, false);

			// Starting at zero scale makes the tween grow the dialog to full size over
			// scaleTweenTime seconds.
			this.dialogContainer.transform.localScale = Vector3.zero;
			LeanTween.scale(this.dialogContainer, Vector3.one, this.scaleTweenTime);

			// When destroyOnClick is true the collider keeps whatever enabled state it already
			// had.
			if (!destroyOnClick)
			{
				this.tapToDismissCollider.enabled = false;
			}
		}

		/// <summary>
		/// Clean up.
		/// </summary>
		public void Dispose()
		{
			UIPanel uiPanel = this.GetComponent<UIPanel>();
			PanelManager.RemovePanel(uiPanel);
			// Cancelling drops a pending hide tween, so its completion callback and HiddenEvent do
			// not fire after disposal.
			LeanTween.cancel(this.dialogContainer);
		}

		/// <summary>
		/// On Clicked.
		/// </summary>
		public void OnClicked()
		{
			this.Hide();
		}

		/// <summary>
		/// Hides speech bubble.
		/// </summary>
		public void Hide()
		{
			// OnHidden is attached as the completion callback, so listeners hear about the hide
			// only after the shrink finishes.
			LeanTween.scale(this.dialogContainer, Vector3.zero, this.scaleTweenTime).setOnComplete(this.OnHidden);
		}

		private void OnHidden()
		{
			if (this.HiddenEvent != null)
			{
				this.HiddenEvent(this);
			}
		}
	}
}
