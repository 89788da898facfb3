namespace Core.AsyncTasks
{
    public partial class AsyncTaskError
    {
        /// <summary>
        /// Error codes of the loading tasks; the values are those of Talrora.Analytics.ErrorCode
        /// (ErrorCodeUtil casts AsyncTaskError.ErrorCode to it).
        /// </summary>
        public enum ErrorType
        {
            HTTP = 0,
            NO_INTERNET_CONNECTION = 4,
            LOAD = 5
        }

        /// <summary>Generic task failure (ErrorCode.GenericError).</summary>
        public const int TaskError = 3;
    }
}
