using Talrora.Command;
using Talrora.Managers;

namespace Talrora.Analytics
{
	/// <summary>
	/// A quest command run (QUEST_COMMAND); only sent for the quests of the config whitelist
	/// (AnalyticsManager.ShouldTrackCommands).
	/// </summary>
	public class QuestCommandTracking : AnalyticsTracking
	{
		public QuestCommandTracking(BaseCommand command)
			: base("QUEST_COMMAND")
		{
			validPayload = !string.IsNullOrEmpty(command.QuestId) && AnalyticsManager.ShouldTrackCommands(command.QuestId);

			AddCommonData();
			hookData.Add("quest_id", command.QuestId);
			hookData.Add("quest_phase", command.QuestPhase);
			hookData.Add("command_id", command.Data != null && command.Data.ContainsKey(BaseCommand.TYPE_KEY) ? command.CommandId : null);
			hookData.Add("command_index", command.CommandIndex);
			hookData.Add("command_ref", command.UniqueIdentifier);
		}
	}
}
