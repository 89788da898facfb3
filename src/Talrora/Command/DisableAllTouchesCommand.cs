namespace Talrora.Command
{
    /// <summary>
    /// Disables the colliders of the UI and the world (but the default whitelist) for the rest of the command chain.
    /// </summary>
    public class DisableAllTouchesCommand : BaseCommand
    {
        public override void Start()
        {
            action.DisableAllColliders();
            Complete();
        }
    }
}
