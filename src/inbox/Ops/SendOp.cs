/*
 * Wraps InboxAdapter.Send as a task. Its target parameter is typed object, so one constructor can
 * pass a single recipient string and the other an array.
 */
using System.Collections.Generic;
using gs;
using Talrora.AsyncTasks;

namespace Talrora.Social.Inbox.Ops
{
    public class SendOp : GsApiTask<object, string, string, IDictionary<string, object>>
    {
        public SendOp(string recipient, string type, string message, IDictionary<string, object> data) : base(InboxAdapter.Send, recipient, type, message, data) { }
        public SendOp(string[] recipients, string type, string message, IDictionary<string, object> data) : base(InboxAdapter.Send, recipients, type, message, data) { }
    }
}
