using System;
using System.Collections.Generic;
using Core.AsyncTasks;
using gs;

namespace Talrora.AsyncTasks
{
    /// <summary>
    /// Base of the tasks that run one game-server operation (GsApiTask, NamedAsyncOpTask and the ops).
    /// Subclasses start the operation in StartTask and end it with Succeed or Fail.
    /// </summary>
    public abstract class AsyncOpTask : AsyncTask
    {
        public event Action<IDictionary<string, object>> OperationSucceeded;

        public event Action<APIError> OperationFailed;

        public IDictionary<string, object> SuccessResponse { get; private set; }

        public APIError ErrorResponse { get; private set; }

        protected virtual void Succeed(IDictionary<string, object> response)
        {
            SuccessResponse = response;

            if (OperationSucceeded != null)
            {
                OperationSucceeded(response);
            }

            Complete();
        }

        protected virtual void Fail(APIError error)
        {
            ErrorResponse = error;
            AsyncTaskError = new AsyncTaskError(error != null ? error.Message : "Operation failed", AsyncTaskError.TaskError);

            if (OperationFailed != null)
            {
                OperationFailed(error);
            }

            Error();
        }
    }
}
