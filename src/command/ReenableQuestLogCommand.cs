using gs;
using gs.quest;
using Talrora.GameStates.World;

namespace Talrora.Command
{
	/// <summary>
	/// Reenables the quest log so that it can be open and interacted with by the player.
	/// </summary>
	public class ReenableQuestLogCommand : BaseCommand
	{
		private const string SHOW_LOG_KEY = "show-log";

		/// <inheritdoc cref="BaseCommand.Start"/>
		public override void Start()
		{
			// When show-log is absent, true is passed to Reenable.
			WorldUI.Instance.QuestLogView.Reenable(gs.data.Data.Opt(data, SHOW_LOG_KEY, true));

			Complete();
		}
	}
}
