namespace Talrora.Command
{
    /// <summary>
    /// FTUE step: the player clicks a timed order bay's button (object-id).
    /// </summary>
    public class FtueTimedOrdersClickBayButtonCommand : FtueForceClickObjectCommand
    {
    }
}
