/*
 * Adapts GS API calls that take up to four arguments, followed by a success and a failure
 * callback, into AsyncOpTask instances. The arguments and the function are captured at
 * construction. StartTask makes the call, passing the task's own Succeed and Fail as the
 * callbacks, so the API's response decides how the task ends.
 */
using System;
using System.Collections.Generic;
using gs;

namespace Talrora.AsyncTasks
{
    public class GsApiTask : AsyncOpTask
    {
        private readonly Action<Action<IDictionary<string, object>>, Action<APIError>> apiFunc;

        public GsApiTask(Action<Action<IDictionary<string, object>>, Action<APIError>> apiFunc)
        {
            this.apiFunc = apiFunc;
        }

        public override void StartTask()
        {
            // Exceptions thrown by apiFunc are not caught and propagate out of StartTask.
            apiFunc(Succeed, Fail);
        }
    }

    public class GsApiTask<T1> : AsyncOpTask
    {
        private readonly Action<T1, Action<IDictionary<string, object>>, Action<APIError>> apiFunc;
        private readonly T1 param1;

        public GsApiTask(Action<T1, Action<IDictionary<string, object>>, Action<APIError>> apiFunc,
            T1 param1)
        {
            this.apiFunc = apiFunc;
            this.param1 = param1;
        }

        public override void StartTask()
        {
            apiFunc(param1, Succeed, Fail);
        }
    }

    public class GsApiTask<T1, T2> : AsyncOpTask
    {
        private readonly Action<T1, T2, Action<IDictionary<string, object>>, Action<APIError>> apiFunc;
        private readonly T1 param1;
        private readonly T2 param2;

        public GsApiTask(Action<T1, T2, Action<IDictionary<string, object>>, Action<APIError>> apiFunc,
            T1 param1, T2 param2)
        {
            this.apiFunc = apiFunc;
            this.param1 = param1;
            this.param2 = param2;
        }

        public override void StartTask()
        {
            apiFunc(param1, param2, Succeed, Fail);
        }
    }

    public class GsApiTask<T1, T2, T3> : AsyncOpTask
    {
        /// <summary>
        /// This nested five-parameter delegate is what the apiFunc field's outer Action resolves to
        /// within this class. The one-argument callback types still resolve to System.Action,
        /// because member lookup also matches on type-argument count.
        /// </summary>
        public delegate void Action<TA1, TA2, TA3, TA4, TA5>(TA1 p1, TA2 p2, TA3 p3, TA4 p4, TA5 p5);

        private readonly Action<T1, T2, T3, Action<IDictionary<string, object>>, Action<APIError>> apiFunc;
        private readonly T1 param1;
        private readonly T2 param2;
        private readonly T3 param3;

        public GsApiTask(Action<T1, T2, T3, Action<IDictionary<string, object>>, Action<APIError>> apiFunc,
            T1 param1, T2 param2, T3 param3)
        {
            this.apiFunc = apiFunc;
            this.param1 = param1;
            this.param2 = param2;
            this.param3 = param3;
        }

        public override void StartTask()
        {
            apiFunc(param1, param2, param3, Succeed, Fail);
        }
    }

    public class GsApiTask<T1, T2, T3, T4> : AsyncOpTask
    {
        /// <summary>
        /// The same arrangement with six parameters: the outer Action of apiFunc binds to this
        /// nested delegate, and the callback Actions bind to System.Action.
        /// </summary>
        public delegate void Action<TA1, TA2, TA3, TA4, TA5, TA6>(TA1 p1, TA2 p2, TA3 p3, TA4 p4, TA5 p5, TA6 p6);

        private readonly Action<T1, T2, T3, T4, Action<IDictionary<string, object>>, Action<APIError>> apiFunc;
        private readonly T1 param1;
        private readonly T2 param2;
        private readonly T3 param3;
        private readonly T4 param4;

        public GsApiTask(Action<T1, T2, T3, T4, Action<IDictionary<string, object>>, Action<APIError>> apiFunc,
            T1 param1, T2 param2, T3 param3, T4 param4)
        {
            this.apiFunc = apiFunc;
            this.param1 = param1;
            this.param2 = param2;
            this.param3 = param3;
            this.param4 = param4;
        }

        public override void StartTask()
        {
            apiFunc(param1, param2, param3, param4, Succeed, Fail);
        }
    }
}
