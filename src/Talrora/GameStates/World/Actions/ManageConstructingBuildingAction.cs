/*
 * Drives the timer widget over a building under construction. The action subscribes to the
 * building's construction-complete event on enter and drops it on exit. It ends either when the
 * timer runs out or when the widget's rush button succeeds.
 */
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.Utils;
using UnityEngine;

namespace Talrora.GameStates.World.Actions
{
	/// <summary>A tap on a building under construction: the timer widget, whose button rushes the construction with gems.</summary>
	public class ManageConstructingBuildingAction : ManageBuildingAction
	{
		public const string COST_ICON_ASSET_ID = "hard-currency-icon";

		public override void OnEnter()
		{
			base.OnEnter();

			// With no timer there is nothing to show or rush, so the action ends at once.
			if (building.Timer == null)
			{
				Complete();
				return;
			}

			building.BuildingConstructionTimeCompleteEvent += OnTimeComplete;
			Owner.Container.ShowInstantCompleteTimerWidget(building.CachedTransform, Vector3.zero, (int)building.Model.BuildingDef.BuildTimeRequirement,
				building.Timer, LocalizationUtils.Get(building.Model.BuildingDef.DisplayNameId), COST_ICON_ASSET_ID,
				EconomyManager.RushCategory.BuildingConstruction, OnInstantComplete);
		}

		public override void OnExit()
		{
			base.OnExit();

			building.BuildingConstructionTimeCompleteEvent -= OnTimeComplete;
			Owner.Container.HideInstantCompleteTimerWidget();
		}

		private void OnInstantComplete()
		{
			if (building.Timer == null)
			{
				Complete();
				return;
			}

			// The rush price comes from the seconds left on the timer. The action stays open if
			// the player cannot pay or the construction cannot be completed.
			int cost = EconomyManager.GetRushCost(EconomyManager.RushCategory.BuildingConstruction, building.Timer.SecondsRemaining);
			if (UIUtil.PremiumCurrencyAvailable(cost) && BuildingManager.TryCompleteBuildingConstruction(building))
			{
				Complete();
			}
		}

		private void OnTimeComplete(BaseBuilding constructedBuilding)
		{
			Complete();
		}
	}
}
