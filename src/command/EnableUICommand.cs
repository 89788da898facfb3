using Talrora.GameStates.World;

namespace Talrora.Command
{
	/// <summary>
	/// Sets the ui to be accessible by the player again if it was disabled via a quest at any time.
	/// </summary>
	public class EnableUICommand : BaseCommand
	{
		/// <inheritdoc cref="BaseCommand.Start"/>
        public override void Start()
        {
			// Reverses DisableUICommand by setting HudEnabled back to true.
			WorldUI.Instance.HudEnabled = true;

	        Complete();
        }
    }
}
