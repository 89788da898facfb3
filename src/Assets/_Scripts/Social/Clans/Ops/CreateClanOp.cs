/*
 * Adds a name-only constructor that passes the name to the two-argument constructor, both directly
 * and inside a request map under "name".
 */
using System.Collections.Generic;
using gs;
using gs.data;
using Talrora.AsyncTasks;
using Talrora.Social.Clans;

namespace Talrora.Social.Clans.Ops
{
    public partial class CreateClanOp : GsApiTask<string, IDictionary<string, object>>
    {
        public CreateClanOp(string name) : this(name, Data.Obj(new object[] { "name", name })) { }
    }
}
