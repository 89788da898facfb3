using Talrora.Managers;
using UnityEngine;

namespace Talrora.Analytics
{
	/// <summary>The device and player data of a session (SESSION_DATA), sent once the world has loaded.</summary>
	public class SessionDataTracking : AnalyticsTracking
	{
		public SessionDataTracking()
			: base("SESSION_DATA")
		{
			AddCommonData();

			hookData.Add("device_model", SystemInfo.deviceModel);
			hookData.Add("os", SystemInfo.operatingSystem);
			hookData.Add("total_memory", SystemInfo.systemMemorySize);
			hookData.Add("platform", Application.platform.ToString());
		}

		public static void TrackSessionData()
		{
			AnalyticsManager.TrackEvent(new SessionDataTracking());
		}
	}
}
