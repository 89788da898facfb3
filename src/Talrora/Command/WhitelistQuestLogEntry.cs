namespace Talrora.Command
{
    /// <summary>
    /// Leaves only the quest log entry of quest-id (by default the chain's quest) touchable.
    /// </summary>
    public class WhitelistQuestLogEntry : BaseCommand
    {
        public override void Start()
        {
            string entryQuestId = gs.data.Data.Opt(data, QUEST_ID_KEY, questId);
            if (string.IsNullOrEmpty(entryQuestId))
            {
                logger.Error("Missing quest id");
            }
            else
            {
                action.WhitelistQuestLogEntry(entryQuestId);
            }

            Complete();
        }
    }
}
