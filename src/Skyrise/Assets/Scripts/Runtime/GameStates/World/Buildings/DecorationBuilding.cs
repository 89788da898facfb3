using Talrora.DataModel.Buildings;
using Talrora.GameStates.World.States;

namespace Talrora.GameStates.World.Buildings
{
    public class DecorationBuilding : BaseBuilding
    {
        protected override void OnBuildingConstructed(string timerId)
        {
        }
    }
}
