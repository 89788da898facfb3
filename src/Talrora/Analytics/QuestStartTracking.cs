/*
 * Tracks a quest's start (QUEST_START) with the common data and quest id.
 */
namespace Talrora.Analytics
{
	public class QuestStartTracking : AnalyticsTracking
	{
		public QuestStartTracking(string questId)
			: base("QUEST_START")
		{
			AddCommonData();
			hookData.Add("quest_id", questId);
		}
	}
}
