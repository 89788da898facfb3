/*
 * Shows the city name menu on entry, with Complete as its callback, and hides it on exit.
 */
using UnityEngine;

namespace Talrora.GameStates.World.Actions {
public class ManageTownHallBuildingAction : ManageBuildingAction {
	public override void OnEnter()
	{
		base.OnEnter();

		Owner.Container.ShowCityNameMenu(Complete);
	}

	public override void OnExit()
	{
		base.OnExit();

		Owner.Container.HideCityNameMenu();
	}
}
}
