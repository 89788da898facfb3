using gs;
using Talrora.Managers;

namespace Talrora.DebugConsole
{
	/// <summary>
	/// Completes the quests up to a chosen epic quest (the Quests tab's "Complete" buttons, console method
	/// "auto-complete-quests"): fast-forwards the quest chain through that epic quest, then stores the state.
	/// </summary>
	public class DebugQuestSelector
	{
		private static DebugQuestSelector instance;
		private static gs.log.Logger logger = LoggerFactory.GetLogger("Talrora.DebugConsole.DebugQuestSelector");

		public static DebugQuestSelector Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new DebugQuestSelector();
				}
				return instance;
			}
		}

		/// <summary>The epic quest last asked for.</summary>
		public string QuestId { get; private set; }

		public void Show(string epicQuestId)
		{
			if (string.IsNullOrEmpty(epicQuestId))
			{
				return;
			}

			QuestId = epicQuestId;
			logger.Info("Completing quests through {0}", epicQuestId);
			TalroraQuestManager.FastForwardThroughEpicQuest(epicQuestId, OnQuestsCompleted);
		}

		private void OnQuestsCompleted()
		{
			GS.Api.Update();
			TalroraDataManager.ForceDiskCommit();
		}
	}
}
