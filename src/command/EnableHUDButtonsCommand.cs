using Talrora.GameStates.World;

namespace Talrora.Command
{
	/// <summary>
	/// Reenables onscreen HUD buttons.
	/// </summary>
    public class EnableHUDButtonsCommand : BaseCommand
    {
	    /// <inheritdoc cref="BaseCommand.Start"/>
        public override void Start()
        {
			// Reverses DisableHUDButtonsCommand; completes at once without waiting on the UI.
			WorldUI.Instance.ShowButtons(true);

	        Complete();
        }
    }
}
