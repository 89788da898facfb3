/*
 * Debris building model with no behaviour beyond BaseBuildingModel; its constructor just forwards
 * id and state.
 */
using System.Collections.Generic;

namespace Talrora.DataModel.Buildings
{
    public class DebrisBuildingModel : BaseBuildingModel
    {
        public DebrisBuildingModel (string id, IDictionary<string, object> state) : base(id, state)
        {
        }
    }
}
