/*
 * Builds an APP_POPUP_SHOWED event naming the popup and the source that showed it.
 */
namespace Talrora.Analytics
{
	public class AppPopupShowedTracking : AnalyticsTracking
	{
		public AppPopupShowedTracking(string popupCD, string source)
			: base("APP_POPUP_SHOWED")
		{
			AddCommonData();
			hookData.Add("popup_cd", popupCD);
			hookData.Add("src", source);
		}
	}
}
