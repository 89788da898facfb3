/*
 * A BaseBuilding subclass that overrides nothing and inherits all behaviour.
 */
namespace Talrora.GameStates.World.Buildings
{
    public class ClanBuilding : BaseBuilding
    {
       
    }
}
