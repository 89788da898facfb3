using System;
using Core;

namespace Talrora.GameStates.World.UI.Settings
{
	/// <summary>
	/// The city-name menu the town hall opens ("CityNameUI"): the same menu as ChangeCityNameUI, in its edit state;
	/// a new name is sent as CITY_NAME_CHANGED (CityPropertiesManager keeps it) before the closed callback runs.
	/// </summary>
	public class CityNameUI : ChangeCityNameUI
	{
		public void Show(CityNameParams cityNameParams, Action onClosedCallback)
		{
			string previousName = cityNameParams.CityName;
			Show(cityNameParams, false, () =>
			{
				if (ResultCityName != previousName)
				{
					GlobalEventDispatcher.DispatchEvent("CITY_NAME_CHANGED", ResultCityName);
				}
				if (onClosedCallback != null)
				{
					onClosedCallback();
				}
			});
		}
	}
}
