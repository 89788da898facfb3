using System;
using Core;
using Talrora.Managers;
using Talrora.Tracking;
using Talrora.UI.Popup;
using Talrora.Utils;

namespace Talrora.Poll
{
	/// <summary>
	/// Asks the player, once per quest, to review the game: a two-button generic popup whose first button opens the
	/// store page (the "url-store-android" global). The flow ends when the popup is answered or was already shown.
	/// </summary>
	public class AppReviewCoordinator : IDisposable
	{
		public const string STORE_URL_KEY = "url-store-android";
		private const string TRACKING_KEY = "reviewprompt";

		private readonly string questId;
		private Action onComplete;

		public AppReviewCoordinator(string questId, Action onComplete)
		{
			this.questId = questId;
			this.onComplete = onComplete;
		}

		public void BeginReviewFlow()
		{
			string trackingPath = ActionTracker.ConstructPath(TRACKING_KEY, string.IsNullOrEmpty(questId) ? "default" : questId);
			if (ActionTracker.GetTrackCount(trackingPath) > 0)
			{
				Finish();
				return;
			}

			ActionTracker.Track(trackingPath, 1);
			PopupManager.Queue.Push("generic", OnReviewAccepted, OnReviewDeclined,
				new PropertyContainer(
					"isModal", true,
					"numButtons", 2,
					"titleText", LocalizationUtils.Get("review-prompt-title"),
					"bodyText", LocalizationUtils.Get("review-prompt-body"),
					"button1Text", LocalizationUtils.Get("review-prompt-accept"),
					"button1Style", GenericPopup.ButtonStyle.Positive,
					"button2Text", LocalizationUtils.Get("review-prompt-decline"),
					"button2Style", GenericPopup.ButtonStyle.Neutral));
		}

		public void Dispose()
		{
			onComplete = null;
		}

		private void OnReviewAccepted(BasePopup popup)
		{
			UrlUtils.OpenLinkInWebView(GlobalsManager.Opt(STORE_URL_KEY, string.Empty));
			Finish();
		}

		private void OnReviewDeclined(BasePopup popup)
		{
			Finish();
		}

		private void Finish()
		{
			if (onComplete != null)
			{
				Action callback = onComplete;
				onComplete = null;
				callback();
			}
		}
	}
}
