/*
 * Builds an APP_POPUP_CLICKED event naming the popup and the option clicked, with yes and no
 * supplied as constants.
 */
namespace Talrora.Analytics
{
	public class AppPopupClickedTracking : AnalyticsTracking
	{
		public const string YES_CLICK_CD = "yes";
		public const string NO_CLICK_CD = "no";

		public AppPopupClickedTracking(string popupCD, string clickCD)
			: base("APP_POPUP_CLICKED")
		{
			AddCommonData();

			hookData.Add("popup_cd", popupCD);
			hookData.Add("click_cd", clickCD);
		}
	}
}
