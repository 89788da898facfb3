/*
 * Building model with no behaviour of its own; id and state go straight to BaseBuildingModel.
 */
using System.Collections.Generic;

namespace Talrora.DataModel.Buildings
{
    public class StaticBuildingModel : BaseBuildingModel
    {
        public StaticBuildingModel(string id, IDictionary<string, object> state) : base(id, state)
        {
        }
    }
}
