using System;
using gs.log;

namespace Core.AsyncTasks
{
    public partial class AsyncTaskError : Exception
    {
        public int ErrorCode { get; private set; }

        public string UserFacingErrorMessageId { get; private set; }

        /// <summary>
        /// userFacingMessageLocId is optional and stays null when omitted. The message becomes
        /// Exception.Message.
        /// </summary>
        public AsyncTaskError(string message, int errorCode, string userFacingMessageLocId = null)
            : base(message)
        {
            ErrorCode = errorCode;
            UserFacingErrorMessageId = userFacingMessageLocId;
        }
    }
}
