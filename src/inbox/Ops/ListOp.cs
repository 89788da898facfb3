/*
 * Binds InboxAdapter.List to its clear, offset and max arguments, which default to false, 0 and 0.
 */
using Talrora.AsyncTasks;

namespace Talrora.Social.Inbox.Ops
{
    public class ListOp : GsApiTask<bool, int, int>
    {
        public ListOp(bool clear = false, int offset = 0, int max = 0) : base(InboxAdapter.List, clear, offset, max) {}
    }
}
