/*
 * Sends a list of delta entries, stored under the "delta" key, as the named operation
 * "UpdateClanData".
 */
using Talrora.AsyncTasks;
using gs.data;
using Talrora.Social.Clans;
using System.Collections.Generic;

namespace Talrora.Social.Clans.Ops
{
    public class ApplyDeltaOp : NamedAsyncOpTask
    {
        public ApplyDeltaOp(List<object> delta) : base("UpdateClanData", Data.Obj(new object[] { "delta", delta })) { }
    }
}
