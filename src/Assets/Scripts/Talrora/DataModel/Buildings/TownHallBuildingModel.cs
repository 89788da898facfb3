/*
 * Building model with no added state or behaviour; id and state go straight to BaseBuildingModel.
 */
using System.Collections.Generic;
using Talrora.Managers;

namespace Talrora.DataModel.Buildings
{
    public class TownHallBuildingModel : BaseBuildingModel
    {
        public TownHallBuildingModel (string id, IDictionary<string, object> state) : base(id, state)
        {

        }
    }
}
