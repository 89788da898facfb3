namespace Talrora.GameStates.World
{
	/// <summary>
	/// Constants the HUD quest log views compare quest states (TalroraQuestManager.GetQuestState values) against.
	/// </summary>
	public static class Properties
	{
		public static class QuestState
		{
			public const int AVAILABLE = (int)Talrora.DataModel.QuestState.Available;
			public const int INPROGRESS = (int)Talrora.DataModel.QuestState.InProgress;
			// goals met, not yet turned in: the views show the "ready" badge
			public const int INCOMPLETE = (int)Talrora.DataModel.QuestState.AbleToComplete;
			public const int COMPLETED = (int)Talrora.DataModel.QuestState.Completed;
		}
	}
}
