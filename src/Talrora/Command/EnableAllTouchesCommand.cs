namespace Talrora.Command
{
    /// <summary>
    /// Gives back the colliders that the chain's touch commands disabled.
    /// </summary>
    public class EnableAllTouchesCommand : BaseCommand
    {
        public override void Start()
        {
            action.ReturnCollidersToPreviousState();
            Complete();
        }
    }
}
