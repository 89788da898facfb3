/*
 * Wraps InboxAdapter.Del as a task that deletes one inbox message, or several by ID.
 */
using gs;
using Talrora.AsyncTasks;

namespace Talrora.Social.Inbox.Ops
{
    public class DelOp : GsApiTask<object>
    {
        public DelOp(string id) : base(InboxAdapter.Del, id) {}
        public DelOp(string[] ids) : base(InboxAdapter.Del, ids) {}
    }
}
