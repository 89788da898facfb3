/*
 * Sends the Facebook connect-start hook at once. TrackFBConnect instead runs a
 * FacebookSocialConnectTrackingRequest, and only when that request completes does it send its
 * result as the SOCIAL_CONNECT hook and pass it to the optional callback. A failed request sends
 * nothing and only logs a warning.
 */
using System;
using Core.AsyncTasks;
using Talrora.Managers;

namespace Talrora.Analytics
{
	/// <summary>Tracks a social connect: its start, and once Facebook is connected, the user's data.</summary>
	public static class SocialConnectUtils
	{
		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger("Talrora.Analytics.SocialConnectUtils");

		public static void TrackConnectStart(string socialRef)
		{
			AnalyticsManager.TrackEvent(new SocialConnectStartTracking("fb", socialRef));
		}

		public static void TrackFBConnect(string socialRef, Action<SocialConnectTracking> callback = null)
		{
			var request = new FacebookSocialConnectTrackingRequest(socialRef);
			request.TaskCompleted += delegate(IAsyncTask task)
			{
				AnalyticsManager.TrackEvent(request.Result);
				if (callback != null)
				{
					callback(request.Result);
				}
			};
			request.TaskError += delegate(IAsyncTask task)
			{
				// The message falls back to "unknown" when the request holds no error result.
				logger.Warn("Social connect tracking failed: {0}", request.ErrorResult != null ? request.ErrorResult.Message : "unknown");
			};
			request.StartTask();
		}
	}
}
