namespace Talrora.Command
{
    /// <summary>
    /// Ends a timed orders FTUE sequence: every collider its steps disabled is touchable again.
    /// </summary>
    public class FtueTimedOrdersResetCommand : BaseCommand
    {
        public override void Start()
        {
            if (action != null)
            {
                action.ReturnCollidersToPreviousState();
            }
            Complete();
        }
    }
}
