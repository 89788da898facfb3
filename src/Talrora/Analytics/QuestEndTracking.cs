/*
 * Tracks a quest's end (QUEST_END) with the common data and quest id.
 */
namespace Talrora.Analytics
{
	public class QuestEndTracking : AnalyticsTracking
	{
		public QuestEndTracking(string questId)
			: base("QUEST_END")
		{
			AddCommonData();
			hookData.Add("quest_id", questId);
		}
	}
}
