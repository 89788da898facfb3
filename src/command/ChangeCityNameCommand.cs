using Core;
using gs;
using Talrora.GameStates.World.UI.Settings;

namespace Talrora.Command
{
	/// <summary>
	/// Opens up the rename city screen and gives the user the ability to name their city.
	/// </summary>
	public class ChangeCityNameCommand : BaseCommand
	{
		/// <inheritdoc cref="BaseCommand.Start"/>
		public override void Start()
		{
			CityNameParams cityNameParams = new CityNameParams();

			cityNameParams.CityName           = Managers.CityPropertiesManager.CityName;
			cityNameParams.MinCityNameLength  = Managers.CityPropertiesManager.MinCityNameLength;
			cityNameParams.MaxCityNameLength  = Managers.CityPropertiesManager.MaxCityNameLength;

			ChangeCityNameUI changeCityNameUI = ChangeCityNameUI.CreateInstance(GameStates.World.WorldUI.Instance.transform);
			// The command stays open until the rename UI invokes this callback. ResultCityName is
			// read at that moment and sent with CITY_NAME_CHANGED before completing.
			changeCityNameUI.Show(cityNameParams, true, () =>
			{
				GlobalEventDispatcher.DispatchEvent("CITY_NAME_CHANGED", changeCityNameUI.ResultCityName);

				Complete();
			});
		}
	}
}
