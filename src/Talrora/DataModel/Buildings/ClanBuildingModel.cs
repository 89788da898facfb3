/*
 * Clan building model with no behaviour beyond BaseBuildingModel; its constructor just forwards id
 * and state.
 */
using System.Collections.Generic;

namespace Talrora.DataModel.Buildings
{
    public class ClanBuildingModel : BaseBuildingModel
    {
        public ClanBuildingModel(string id, IDictionary<string, object> state) : base(id, state)
        {
        }
    }
}
