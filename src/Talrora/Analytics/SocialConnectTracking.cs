using System.Collections.Generic;

namespace Talrora.Analytics
{
	/// <summary>
	/// A social network connected (SOCIAL_CONNECT), with the user info that FacebookSocialConnectTrackingRequest
	/// gathered (network_id, social_ref, facebook_id, user fields, last_invite_request_id).
	/// </summary>
	public class SocialConnectTracking : AnalyticsTracking
	{
		public SocialConnectTracking(IDictionary<string, object> data)
			: base("SOCIAL_CONNECT")
		{
			AddCommonData();
			foreach (var entry in data)
			{
				hookData[entry.Key] = entry.Value;
			}
		}
	}
}
