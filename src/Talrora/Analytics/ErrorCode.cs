namespace Talrora.Analytics
{
	/// <summary>
	/// Codes of the APP_ERROR hook (AppErrorTracking error_cd). The values are those the loading tasks give their
	/// AsyncTaskError (AsyncTaskError.ErrorType, AsyncTaskError.TaskError, StateBranchingMonitor), which
	/// ErrorCodeUtil casts back to this enum.
	/// </summary>
	public enum ErrorCode
	{
		NoGameServerConnection = 0,
		StateBranchingException = 1,
		UnknownError = 2,
		GenericError = 3,
		NoInternetConnection = 4,
		MissingRequiredAssets = 5
	}
}
