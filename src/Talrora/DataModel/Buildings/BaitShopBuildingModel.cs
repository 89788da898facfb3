/*
 * Bait shop building model with no behaviour beyond BaseBuildingModel; its constructor just
 * forwards id and state.
 */
using System.Collections.Generic;

namespace Talrora.DataModel.Buildings
{
    public class BaitShopBuildingModel : BaseBuildingModel
    {
        public BaitShopBuildingModel(string id, IDictionary<string, object> state) : base(id, state)
        {
        }
    }
}
