using gs;
using gs.quest;
using Talrora.GameStates.World;

namespace Talrora.Command
{
	/// <summary>
	/// Disables the quest log so that it cannot be interacted with by the player.
	/// </summary>
	public class DisableQuestLogCommand : BaseCommand
	{
		/// <inheritdoc cref="BaseCommand.Start"/>
		public override void Start()
		{
			// ReenableQuestLogCommand undoes this through QuestLogView.Reenable; completes at
			// once.
			WorldUI.Instance.QuestLogView.Disable(true);

			Complete();
		}
	}
}
