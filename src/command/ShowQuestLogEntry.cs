using System;
using gs;
using gs.quest;
using Talrora.GameStates.World;
using Talrora.Managers;

namespace Talrora.Command
{
	/// <summary>
	/// Shows an entry in the QuestLog, which is the quests ui spawned on the world map that shows
	/// quests which are currently in progress.  Not to be confused with the 'storylog' which is a list
	/// of every quest that has been completed.
	/// </summary>
	public class ShowQuestLogEntry : BaseCommand
	{
		public enum EndEvents
		{
			OnEntryEnabled,
			OnEntryClicked,
			OnQuestCompleted,
		}

		public const string END_EVENT_KEY = "end-event";

		private string activeQuestId;

		/// <inheritdoc cref="BaseCommand.Start"/>
		public override void Start()
		{
			activeQuestId = gs.data.Data.Opt(data, QUEST_ID_KEY, (string)null);
			if (string.IsNullOrEmpty(activeQuestId))
			{
				// Completes before logging; no quest entry is touched when the id is missing.
				Complete();
				logger.Error("QuestID is missing or invalid.");
				return;
			}

			// We check other quests that are 'in progress' in addition to what's in
			// the quest log, so we don't bail if the quest log view doesn't contain
			// the quest. But we are also making sure we're only enabling quests that
			// exist and are available, so we check the quest manager as well
			if (!TalroraQuestManager.IsQuestAvailable(activeQuestId) &&
				!TalroraQuestManager.IsQuestInProgress(activeQuestId) &&
				!TalroraQuestManager.IsQuestAbleToComplete(activeQuestId))
			{
				// A quest that is not available, in progress or able to complete ends the command
				// without an error.
				Complete();
				return;
			}

			// Make the quest entry visible
			TalroraQuestManager.SetQuestEntryVisibility( activeQuestId, true );

			WorldUI.Instance.QuestLogView.UpdateEntry(activeQuestId);

			// Completes immediately; the entry remains visible after the command ends.
			Complete();
		}

		/// <summary>
		/// Called when the user clicks the quest entry.
		/// </summary>
		/// <param name="entry">Entry.</param>
		private void OnQuestEntryClicked(QuestLogSubQuestView entry)
		{
			Complete();
		}

		/// <inheritdoc cref="BaseCommand.Complete"/>
		public override void Complete()
		{
			base.Complete();
		}

		private void OnQuestStateChanged(object sender, EventArgs e)
		{
			QuestEventArgs args = (QuestEventArgs)e;
			// Any state change for this command's questId ends the command.
			if (questId == args.Id)
			{
				Complete();
			}
		}
	}
}
