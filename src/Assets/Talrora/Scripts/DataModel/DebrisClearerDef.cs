/*
 * Definition for an item under "debrisclearers.<id>". It caches nothing beyond what ItemDef's
 * CacheGSData already reads, so its override only forwards to the base.
 */
using UnityEngine;
using gs;
namespace Talrora.DataModel
{
    public class DebrisClearerDef : ItemDef
    {
        public const string CONFIG_PATH = "debrisclearers";

        public DebrisClearerDef(string id) : base(id)
        {
            this.fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();
        }
    }
}
