namespace Talrora.GameStates.World.Buildings
{
    /// <summary>
    /// Special handling of the Town Hall.
    /// </summary>
    public  class TownHallBuilding : BaseBuilding
    {
     
    }
}
