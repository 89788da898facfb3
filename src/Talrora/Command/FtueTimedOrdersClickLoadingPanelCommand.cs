namespace Talrora.Command
{
    /// <summary>
    /// FTUE step: the player clicks the timed orders loading panel (object-id).
    /// </summary>
    public class FtueTimedOrdersClickLoadingPanelCommand : FtueForceClickObjectCommand
    {
    }
}
