/*
 * Builds an APP_ERROR analytics event from a message and a code, and logs the same pair as an
 * error as soon as it is constructed.
 */
using gs;

namespace Talrora.Analytics
{
	public class AppErrorTracking : AnalyticsTracking
	{
		protected static gs.log.Logger logger = LoggerFactory.GetLogger<AppErrorTracking>();

		public AppErrorTracking(string message, int errorCode=0)
			: base("APP_ERROR")
		{
			AddCommonData();

			hookData.Add("error_desc", message);
			hookData.Add("error_cd", errorCode);

			logger.Error("APP-ERROR {0}: {1}", errorCode, message);
		}
	}
}
