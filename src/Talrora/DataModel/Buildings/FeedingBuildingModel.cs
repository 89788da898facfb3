/*
 * Feeding building model with no behaviour beyond BaseBuildingModel; the constructor just forwards
 * id and state.
 */
using System.Collections.Generic;

namespace Talrora.DataModel.Buildings
{
    public class FeedingBuildingModel : BaseBuildingModel
    {
        public FeedingBuildingModel(string id, IDictionary<string, object> state) : base(id, state)
        {
        }
    }
}
