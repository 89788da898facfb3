using gs;
using gs.quest;
using gs.util;
using Talrora.GameStates.World;
using Talrora.Managers;
using Talrora.UI;

namespace Talrora.Command
{
	/// <summary>
	/// Shows a quest toaster, which displays a text based message meant to help guide the player,
	/// or provide information about a completed action.
	/// </summary>
	public class ShowQuestToaster : BaseCommand
	{
		public const string TOASTER_STRING_ID       = "toaster-string-id";
		public const string TOASTER_ICON_ID         = "toaster-icon-id";
		public const string TOASTER_TITLE_STRING_ID = "toaster-title-string-id";

		private string activeQuestId;
		private string toasterStringId;
		private string toasterIconId;
		private string toasterTitleStringId;

		/// <inheritdoc cref="BaseCommand.Start"/>
		public override void Start()
		{
			activeQuestId = gs.data.Data.Opt(data, QUEST_ID_KEY, (string)null);
			// The quest id and the string id are both required; if either is missing, the command
			// completes without a toaster.
			if (string.IsNullOrEmpty(activeQuestId))
			{
				Complete();
				logger.Error("QuestID is missing or invalid.");
				return;
			}

			toasterStringId = gs.data.Data.Opt(data, TOASTER_STRING_ID, (string)null);
			if (string.IsNullOrEmpty(toasterStringId))
			{
				Complete();
				logger.Error("ToasterStringId is missing or invalid.");
				return;
			}

			// The icon and title are optional and are passed on as null when absent.
			toasterIconId = gs.data.Data.Opt(data, TOASTER_ICON_ID, (string)null);
			toasterTitleStringId = gs.data.Data.Opt(data, TOASTER_TITLE_STRING_ID, (string)null);

			// Show the quest toaster
			TalroraQuestManager.ShowQuestToaster(activeQuestId, toasterStringId, toasterIconId, toasterTitleStringId);

			// Completes right after showing and does not wait for the toaster.
			Complete();
		}

		/// <inheritdoc cref="BaseCommand.Complete"/>
		public override void Complete()
		{
			base.Complete();
		}
	}
}
