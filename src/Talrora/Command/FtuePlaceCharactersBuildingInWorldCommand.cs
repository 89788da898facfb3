namespace Talrora.Command
{
    /// <summary>
    /// FTUE step: the player places a character's building (shop-item-id, building-id) from the shop into the world;
    /// the character moves to it once it is placed.
    /// </summary>
    public class FtuePlaceCharactersBuildingInWorldCommand : PlaceBuildingInWorldCommand
    {
    }
}
