/*
 * Building model with no added state or behaviour; construction only passes id and state to
 * BaseBuildingModel.
 */
using System.Collections.Generic;
using Talrora.Managers;

namespace Talrora.DataModel.Buildings
{
    public class TimedOrdersBuildingModel : BaseBuildingModel
    {
        public TimedOrdersBuildingModel(string id, IDictionary<string, object> state)
            : base(id, state)
        {
        }
    }
}
