/*
 * Opens the details view for a quest named in the command data, hides the HUD, and keeps the
 * command running until the player is done with it. A quest that can be completed ends the command
 * through the details view callback, and other colliders are turned off so the complete button
 * stays reachable. Otherwise any UI click or drag start ends it. An optional speech bubble is
 * shown as well, and Complete undoes the HUD, collider, input-event and bubble changes.
 */
using System;
using gs;
using gs.quest;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Actions;
using Talrora.Managers;
using Talrora.UI;

namespace Talrora.Command
{
	/// <summary>
	/// Shows the quest menu, which displays information about a specific quest, and allows it to be completed
	/// if the quest is ready.
	/// </summary>
	public class ShowQuestMenu : BaseCommand
	{
		public const string ANY_TOUCH_ID = "SHOW_QUEST_MENU_ANY_TOUCH";

		public const string SHOW_SPEECH_BUBBLE_ID     = "show-speech-bubble";
		public const string SPEECH_BUBBLE_BODY_TEXT_ID = "speech-bubble-body-text-id";
		public const string SPEECH_BUBBLE_FOOTER_TEXT_ID = "speech-bubble-footer-text-id";
		public const string SPEECH_BUBBLE_ANCHORING = "speech-bubble-anchoring";

		private string activeQuestId;
		private NarrativeSpeechBubble speechBubble;

		/// <inheritdoc cref="BaseCommand.Start"/>
		public override void Start()
		{
			activeQuestId = gs.data.Data.Opt(data, QUEST_ID_KEY, (string)null);
			if (string.IsNullOrEmpty(activeQuestId))
			{
				Complete();
				logger.Error("QuestID is missing or invalid.");
				return;
			}

			bool canComplete = TalroraQuestManager.IsQuestAbleToComplete(activeQuestId);
			// This stays null when the quest cannot be completed, so the details view gets no
			// callback and the command must end through the click handlers instead.
			Action<String, bool> completeCallback = null;
			if (canComplete)
			{
				completeCallback = OnShowQuestDetailsComplete;
			}

			var detailsView = WorldUI.Instance.QuestLogView.ShowQuestDetails(activeQuestId, completeCallback);

			WorldUI.Instance.HideHud(true, false, true);

			if (canComplete)
			{
				// We need to disable the action collider and countdown to collect effects so the complete button is clear
				this.action.DisableAllColliders();
				// When another action is the owner's current state, its input handling is also
				// switched off, so taps meant for the details view do not reach it.
				if (this.action.Owner.ActionStateMachine.CurrentState != this.action)
				{
					(this.action.Owner.ActionStateMachine.CurrentState as BaseAction).HandlesInput = false;
				}
				
				// Make sure the complete button and the tooltips in the details view keep their colliders enabled
				var completeButtonCollider = detailsView.CompleteButton;
				if (completeButtonCollider.GetComponent<UnityEngine.Collider>() != null)
					completeButtonCollider.GetComponent<UnityEngine.Collider>().enabled = true;

				var tooltips = detailsView.GetComponentsInChildren<Talrora.UI.Tooltips.TooltipReceiver>();

				foreach(var tooltip in tooltips)
				{
					if (tooltip.GetComponent<UnityEngine.Collider>() != null)
						tooltip.GetComponent<UnityEngine.Collider>().enabled = true;
				}
			}
			else
			{
				// Using only click/touch events because their collider may intersect with other objects
				UICamera.onClick += OnClick;
				UICamera.onDragStart += OnClick;
			}

			bool showSpeechBubble = gs.data.Data.Opt(data, SHOW_SPEECH_BUBBLE_ID, false);
			if (!showSpeechBubble)
			{
				// Without a speech bubble the command simply waits for the menu to close.
				return;
			}

			string bodyText = gs.data.Data.Opt(data, SPEECH_BUBBLE_BODY_TEXT_ID, (string)null);
			if(string.IsNullOrEmpty(bodyText))
			{
				logger.Warn("Missing speech bubble body text id");
				return;
			}

			// A missing footer id falls back to tap-to-continue, and a missing anchoring falls
			// back to NE. An anchoring not found in NarrativeSpeechBubble.ANCHOR_TYPES skips the
			// bubble, but the menu stays open.
			string footerText = gs.data.Data.Opt(data, SPEECH_BUBBLE_FOOTER_TEXT_ID, (string)null);
			if(string.IsNullOrEmpty(footerText))
			{
				footerText = "tap-to-continue";
			}

			string anchoringString = gs.data.Data.Opt(data, SPEECH_BUBBLE_ANCHORING, (string)null);
			if (string.IsNullOrEmpty(anchoringString))
			{
				anchoringString = "NE";
			}
			else if (Array.IndexOf(NarrativeSpeechBubble.ANCHOR_TYPES, anchoringString) == -1)
			{
				logger.Warn("Invalid speech bubble anchoring.");
				return;
			}

			speechBubble = NarrativeSpeechBubbleManager.Create(bodyText, footerText, anchoringString, false);
		}

		private void OnShowQuestDetailsComplete(string questId, bool completed)
		{
			Complete();
		}

		private void OnClick(UnityEngine.GameObject go)
		{
			Complete();
		}

		/// <inheritdoc cref="BaseCommand.Complete"/>
		public override void Complete()
		{
			// Removing handlers that were never added has no effect, so this runs for both the
			// completable case and the click-driven case.
			UICamera.onClick     -= OnClick;
			UICamera.onDragStart -= OnClick;

			WorldUI.Instance.ShowHud(true, false);

			if (action != null)
			{
				action.ReturnCollidersToPreviousState();
			}

			if(speechBubble != null)
			{
				NarrativeSpeechBubbleManager.DestroySpeechBubble(speechBubble, true);
				speechBubble = null;
			}

			base.Complete();
		}
	}
}
