namespace Talrora.DataModel
{
	/// <summary>
	/// The states a quest goes through, as the quest manager stores them (quests.&lt;id&gt;.state).
	/// </summary>
	public enum QuestState
	{
		Locked = 0,
		Available = 1,
		InProgress = 2,
		AbleToComplete = 3,
		Completed = 4,
		RewardsGranted = 5,
		Expired = 6
	}
}
