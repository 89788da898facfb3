namespace Talrora.Command
{
    /// <summary>
    /// Ends a untimed orders (train) FTUE sequence: every collider its steps disabled is touchable again.
    /// </summary>
    public class FtueUntimedOrdersResetCommand : BaseCommand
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
