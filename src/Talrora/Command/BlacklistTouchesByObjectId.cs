using System.Collections.Generic;

namespace Talrora.Command
{
    /// <summary>
    /// Blacklists the colliders of the UI and world objects whose ObjectId is in object-ids (comma separated) for the
    /// rest of the command chain.
    /// </summary>
    public class BlacklistTouchesByObjectId : BaseCommand
    {
        public override void Start()
        {
            string[] objectIds = SplitParamOnCommas(OBJECTIDS_KEY);
            action.BlacklistCollidersByObjectId(objectIds != null ? new List<string>(objectIds) : new List<string>());
            Complete();
        }
    }
}
