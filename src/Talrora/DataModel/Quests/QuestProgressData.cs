namespace Talrora.DataModel.Quests
{
	/// <summary>
	/// Progress data of a quest: its State values, as the quest manager stores them.
	/// </summary>
	public static class QuestProgressData
	{
		public enum State
		{
			LOCKED = QuestState.Locked,
			AVAILABLE = QuestState.Available,
			IN_PROGRESS = QuestState.InProgress,
			ABLE_TO_COMPLETE = QuestState.AbleToComplete,
			COMPLETED = QuestState.Completed,
			REWARDS_GRANTED = QuestState.RewardsGranted,
			EXPIRED = QuestState.Expired
		}
	}
}
