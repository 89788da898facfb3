/*
 * Runs a GS async operation named by opId with optional request data and turns the response into
 * Succeed or Fail. Subclasses can change how error payloads are mapped and how success or failure
 * is handled through the virtual hooks.
 */
using System.Collections.Generic;
using Core.Exceptions;
using gs;
using gs.data;

namespace Talrora.AsyncTasks
{
    public class NamedAsyncOpTask : AsyncOpTask
    {
        private string opId;
        private IDictionary<string, object> requestData;

        public NamedAsyncOpTask(string opId, IDictionary<string, object> requestData = null)
        {
            this.opId = opId;
            this.requestData = requestData;
        }

        public override void StartTask()
        {
            GS.Api.AsyncOp(opId, requestData, OnResponse);
        }

        protected virtual APIError MapErrorCode(object errorData)
        {
            // The default wraps the whole response payload, including its "error" entry, in an
            // AsyncOpException.
            return new AsyncOpException(errorData);
        }

        protected virtual void OnSuccessfulResponse(IDictionary<string, object> response)
        {
            Succeed(response);
        }

        protected virtual void OnFailedResponse(APIError error)
        {
            Fail(error);
        }

        private void OnResponse(object response)
        {
            // The checks run in order: a top-level "_error.message", then "_error" inside "r",
            // then "error" inside "r". Only a response matching none of them is treated as
            // success.
            if (Data.Has(response, "_error.message"))
            {
                OnFailedResponse(new APIError(Data.Get<string>(response, "_error.message")));
            }
            else
            {
                IDictionary<string, object> data = Data.Opt<IDictionary<string, object>>(response, "r");

                if (data != null)
                {
                    if (Data.Has(data, "_error"))
                    {
                        OnFailedResponse(new APIError(Data.Opt<string>(data, "_error")));
                    }
                    else if (Data.Has(data, "error"))
                    {
                        // The "error" form goes through MapErrorCode so subclasses can turn
                        // specific codes into their own error types.
                        OnFailedResponse(MapErrorCode(data));
                    }
                    else
                    {
                        OnSuccessfulResponse(data);
                    }
                }
                else
                {
                    // A response without an "r" entry counts as success, with a null payload
                    // passed to OnSuccessfulResponse.
                    OnSuccessfulResponse(data);
                }
            }
        }
    }
}
