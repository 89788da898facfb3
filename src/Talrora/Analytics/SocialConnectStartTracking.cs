namespace Talrora.Analytics
{
	/// <summary>The player asked to connect a social network (SOCIAL_CONNECT_START), from where (social_ref).</summary>
	public class SocialConnectStartTracking : AnalyticsTracking
	{
		public SocialConnectStartTracking(string networkId, string socialRef)
			: base("SOCIAL_CONNECT_START")
		{
			AddCommonData();
			hookData.Add("network_id", networkId);
			hookData.Add("social_ref", socialRef);
		}
	}
}
