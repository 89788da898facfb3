/*
 * Shows a drag-hint animation with an icon and an optional narrative speech bubble, and registers
 * its panel with PanelManager. Init subscribes this view to every event named in two lists.
 * HandleEvent then pauses the animation on a suspend event and resumes it on a resume event, after
 * a delay if one is set. Dispose unsubscribes from both lists and destroys the bubble. It also
 * sets the disposed flag, so a delayed resume that is still pending does nothing.
 */
using System;

using UnityEngine;

using Core;
using Talrora.Managers;
using Talrora.UI;
using Talrora.UI.State;

namespace Talrora.GameStates.World.UI
{
	public class FTUEDragView : MonoBehaviour, IEventHandler
	{
		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<FTUEDragView>();

		[SerializeField]
		private UIPanel panel;

		[SerializeField]
		private GameObject dragAnimGO;

		[SerializeField]
		private Animation dragAnimation;

		[SerializeField]
		private UIAsyncTexture iconTexture;

		[SerializeField]
		[Tooltip("Amount of time after a failed user action to resume animation")]
		private float animationResumeTime;

		private string[] eventsThatSuspend;

		private string[] eventsThatResume;

		/// <summary>
		/// Records whether it has been disposed to avoid delayed calls from continuing.
		/// </summary>
		private bool disposed = false;

		protected string dialogId;
		protected string dialogAnchoring;
		protected NarrativeSpeechBubble speechBubble;

		public void Init(string iconId, string dialogId, string dialogAnchoring, string[] eventsThatSuspend, string[] eventsThatResume)
		{
			iconTexture.SetTextureAssetId(iconId);
			dragAnimation.Play();

			this.dialogId = dialogId;
			this.dialogAnchoring = dialogAnchoring;
			CreateNarrativeDialog();

			PanelManager.AddPanel(panel, false, false);

			this.eventsThatSuspend = eventsThatSuspend;
			// Both lists subscribe the same handler, and HandleEvent tells them apart by looking
			// up the event type.
			foreach (string eventThatSuspends in eventsThatSuspend)
			{
				GlobalEventDispatcher.Subscribe(eventThatSuspends, this);
			}

			this.eventsThatResume = eventsThatResume;
			foreach (string eventThatSuspends in eventsThatResume)
			{
				GlobalEventDispatcher.Subscribe(eventThatSuspends, this);
			}
		}
		
		public void Dispose()
		{
			PanelManager.RemovePanel(panel);

			// Iterates the arrays stored by Init, so Dispose relies on Init having run first.
			foreach (string eventThatSuspends in eventsThatSuspend)
			{
				GlobalEventDispatcher.Unsubscribe(eventThatSuspends, this);
			}
			eventsThatSuspend = null;

			foreach (string eventThatSuspends in eventsThatResume)
			{
				GlobalEventDispatcher.Unsubscribe(eventThatSuspends, this);
			}
			eventsThatResume = null;

			disposed = true;

			DestroyNarrativeDialog();
		}

		public void Pause()
		{
			dragAnimation.Stop();
			dragAnimGO.SetActive(false);
		}

		public void Resume()
		{
			if (animationResumeTime > 0)
			{
				// This scheduled call is not cancelled by Dispose, which is why Resume_Internal
				// checks the disposed flag.
				LeanTween.delayedCall(animationResumeTime, Resume_Internal);
			}
			else
			{
				Resume_Internal();
			}			
		}

		private void Resume_Internal()
		{
			// Ensure call was not from a delayed call that did not
			// cancel from a Dispose.
			if (disposed) return;

			dragAnimGO.SetActive(true);
			// Rewinding restarts the animation from its first frame instead of the point where
			// Pause stopped it.
			dragAnimation.Rewind();
			dragAnimation.Play();
		}

		public void HandleEvent(string eventType, object eventData)
		{
			// The suspend list is checked first, so an event that appears in both lists pauses the
			// animation.
			if (ObjectUtils.IndexOf(eventsThatSuspend,
				eventType) != -1)
			{
				Pause();
			}
			else if (ObjectUtils.IndexOf(eventsThatResume,
				eventType) != -1)
			{
				Resume();
			}
		}

		protected void CreateNarrativeDialog()
		{
			// Make sure there is a dialog ID and a valid anchoring.
			if (string.IsNullOrEmpty(dialogId)) return;

			// A missing anchoring defaults to NE. An anchoring not found in ANCHOR_TYPES logs an
			// error and creates no bubble, which leaves speechBubble null.
			if (string.IsNullOrEmpty(dialogAnchoring))
			{
				dialogAnchoring = "NE";
			}
			else if (Array.IndexOf(NarrativeSpeechBubble.ANCHOR_TYPES,
				dialogAnchoring) == -1)
			{
				logger.Error("Invalid dialog anchoring.");
				return;
			}

			speechBubble = NarrativeSpeechBubbleManager.Create(dialogId,
				string.Empty, dialogAnchoring, false);
		}

		protected void DestroyNarrativeDialog()
		{
			// Null when there was no dialog id or the anchoring was rejected.
			if (speechBubble != null)
			{
				NarrativeSpeechBubbleManager.DestroySpeechBubble(
					speechBubble);
			}
		}
	}
}
