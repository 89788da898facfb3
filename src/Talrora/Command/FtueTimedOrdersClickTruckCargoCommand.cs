namespace Talrora.Command
{
    /// <summary>
    /// FTUE step: the player clicks the cargo of the timed orders truck (object-id).
    /// </summary>
    public class FtueTimedOrdersClickTruckCargoCommand : FtueForceClickObjectCommand
    {
    }
}
