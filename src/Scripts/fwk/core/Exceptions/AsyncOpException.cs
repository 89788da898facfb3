/*
 * Wraps an error payload from a server as an APIError. Its fields are read on demand from
 * ServerData under the keys "msg", "error", "cls" and "st", with null or an empty array as the
 * fallback. Message combines them, so class Foo, code 7 and text bad give "Foo (code 7): bad",
 * followed by a delimited stack-trace block only when the trace has entries.
 */
using gs;
using gs.data;

namespace Core.Exceptions {
    public class AsyncOpException : APIError {
        public AsyncOpException(object data){
            ServerData = data;
        }

        public override string Message {
            get {
                string message = string.Format("{0} (code {1}): {2}", ServerClass, ServerError, ServerMessage);

                string[] stacktrace = ServerStackTrace;
                if (stacktrace.Length > 0) {
                    message += "\n--- BEGIN SERVER STACK TRACE ---\n" + string.Join("\n", stacktrace) + "\n--- END SERVER STACK TRACE ---";
                }

                return message;
            }
        }

        public object ServerData {get; private set;}

        public virtual string ServerMessage {
            get { return gs.data.Data.Opt<string>(ServerData, "msg", null); }
        }

        public virtual string ServerError {
            get { return gs.data.Data.Opt<string>(ServerData, "error", null); }
        }

        public virtual string ServerClass {
            get { return gs.data.Data.Opt<string>(ServerData, "cls", null); }
        }

        public virtual string[] ServerStackTrace {
            get { return GSUtils.OptArray(ServerData, "st", x => x.ToString(), new string[0]); }
        }
    
    }
}
