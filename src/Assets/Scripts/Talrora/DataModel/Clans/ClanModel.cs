/*
 * Wraps a clan's raw data object and reads and writes its join-request timestamps, keyed by
 * string, under clanjoinrequests.
 */
using System.Collections.Generic;
using Core;

namespace Talrora.DataModel.Clans
{
    public class ClanModel
    {
        public const string CLAN_MODEL_PATH = "clan";
        const string JOIN_REQUEST_PATH = "clanjoinrequests";

        public ClanModel(object data)
        {
            State = data;
        }

        public object State
        {
            get;
            private set;
        }

        public Dictionary<string, long> JoinRequestTimestamps
        {
            get
            {
                // Each value is cast to long. When the key is missing, a new empty dictionary is
                // returned, so edits to it reach State only by assigning it to this property.
                return GSUtils.OptDictionary<long>(State, JOIN_REQUEST_PATH, x => (long)x, new Dictionary<string, long>());
            }

            set
            {
                GSUtils.SetTypedDictionary(State, JOIN_REQUEST_PATH, value);
            }
        }
    }
}
