/*
 * Turns error codes into APP_ERROR tracking objects and sends them through AnalyticsManager.
 * Integer codes are mapped onto ErrorCode, falling back to UnknownError when the value is not a
 * defined member, and a missing message is filled in from a table of default texts.
 */
using System;
using System.Collections.Generic;

using Talrora.Managers;

namespace Talrora.Analytics
{
	public static class ErrorCodeUtil
	{
		private static readonly Dictionary<ErrorCode, string> DEFAULT_MESSAGES = new Dictionary<ErrorCode, string> {
			{ ErrorCode.NoGameServerConnection, "No connection to game server" },
			{ ErrorCode.StateBranchingException, "Invalid state branch attempt" },
			{ ErrorCode.UnknownError, "Unknown error" },
			{ ErrorCode.GenericError, "Generic error" },
			{ ErrorCode.NoInternetConnection, "No internet connection" },
			{ ErrorCode.MissingRequiredAssets, "Missing required assets" }
		};

		public static AppErrorTracking CreateTracking(ErrorCode errorCode, string message = null)
		{
			// A non-empty caller message wins; otherwise the table is tried, and codes absent from
			// it get "Unknown error".
			if (string.IsNullOrEmpty(message) && !DEFAULT_MESSAGES.TryGetValue(errorCode, out message))
			{
				message = "Unknown error";
			}
			// The tracking carries the mapped code, so an undefined int passed to the int
			// overloads is sent as UnknownError's value rather than the original number.
			return new AppErrorTracking(message, (int) errorCode);
		}

		public static AppErrorTracking CreateTracking(int errorCode, string message = null)
		{
			return CreateTracking(CastErrorCode(errorCode), message);
		}

		public static void TrackAppError(ErrorCode errorCode, string message = null)
		{
			AnalyticsManager.TrackEvent(CreateTracking(errorCode, message));
		}

		public static void TrackAppError(int errorCode, string message = null)
		{
			AnalyticsManager.TrackEvent(CreateTracking(CastErrorCode(errorCode), message));
		}

		private static ErrorCode CastErrorCode(int errorCode)
		{
			ErrorCode code = ErrorCode.UnknownError;

			if (Enum.IsDefined(typeof(ErrorCode), errorCode))
			{
				code = (ErrorCode) errorCode;
			}

			return code;
		}
	}
}
