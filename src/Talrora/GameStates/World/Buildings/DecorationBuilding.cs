/*
 * Replaces the construction-complete callback with an empty body, skipping the base handling.
 */
using Talrora.DataModel.Buildings;

namespace Talrora.GameStates.World.Buildings
{
    public class DecorationBuilding : BaseBuilding
    {
        protected override void OnBuildingConstructed(string timerId)
        {
        }
    }
}
