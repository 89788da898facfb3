namespace Talrora.Command
{
    /// <summary>
    /// FTUE step: the player touches the timed orders building (building-id).
    /// </summary>
    public class FtueTimedOrdersClickBuildingCommand : ForceTouchBuildingCommand
    {
    }
}
