namespace Talrora.Command
{
    /// <summary>
    /// FTUE step: the player clicks the train's loading panel (object-id).
    /// </summary>
    public class FtueUntimedOrdersClickLoadingPanelCommand : FtueForceClickObjectCommand
    {
    }
}
