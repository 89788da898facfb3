using Talrora.GameStates.World;

namespace Talrora.Command
{
	/// <summary>
	/// Disables the main HUD buttons.
	/// </summary>
    public class DisableHUDButtonsCommand : BaseCommand
    {
	    /// <inheritdoc cref="BaseCommand.Start"/>
        public override void Start()
        {
			// EnableHUDButtonsCommand calls ShowButtons to undo this; completes at once.
			WorldUI.Instance.HideButtons(true);

	        Complete();
        }
    }
}
