using Talrora.GameStates.World;

namespace Talrora.Command
{
	/// <summary>
	/// Disables onscreen UI, such as the HUD.
	/// </summary>
	public class DisableUICommand : BaseCommand
	{
		/// <inheritdoc cref="BaseCommand.Start"/>
        public override void Start()
        {
			// EnableUICommand sets HudEnabled back to true; completes without waiting.
			WorldUI.Instance.HudEnabled = false;

	        Complete();
        }
    }
}
