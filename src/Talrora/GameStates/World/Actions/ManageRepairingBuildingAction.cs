/*
 * Follows the construction-timer flow, but for repairs: the widget counts down the repair, and the
 * repair-complete event ends the action. The rush button pays premium currency to finish early,
 * and exiting unhooks the event and hides the widget.
 */
using Talrora.DataModel;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.Utils;
using UnityEngine;

namespace Talrora.GameStates.World.Actions
{
	/// <summary>A tap on a building under repair: the timer widget, whose button rushes the repair with gems.</summary>
	public class ManageRepairingBuildingAction : ManageBuildingAction
	{
		public override void OnEnter()
		{
			base.OnEnter();

			if (building.Timer == null)
			{
				Complete();
				return;
			}

			building.BuildingRepairTimeCompleteEvent += OnTimeComplete;
			Owner.Container.ShowInstantCompleteTimerWidget(building.CachedTransform, Vector3.zero, (int)building.Model.BuildingDef.BuildTimeRequirement,
				building.Timer, LocalizationUtils.Get(building.Model.BuildingDef.DisplayNameId), ManageConstructingBuildingAction.COST_ICON_ASSET_ID,
				EconomyManager.RushCategory.BuildingRepairing, OnInstantComplete);
		}

		public override void OnExit()
		{
			base.OnExit();

			building.BuildingRepairTimeCompleteEvent -= OnTimeComplete;
			Owner.Container.HideInstantCompleteTimerWidget();
		}

		private void OnInstantComplete()
		{
			if (building.Timer == null)
			{
				Complete();
				return;
			}

			// The rush cost comes from the seconds left on the timer. When the player lacks that
			// much premium currency, the method returns and the widget stays up. A zero cost
			// charges nothing.
			int cost = EconomyManager.GetRushCost(EconomyManager.RushCategory.BuildingRepairing, building.Timer.SecondsRemaining);
			if (!UIUtil.PremiumCurrencyAvailable(cost))
			{
				return;
			}
			if (cost > 0)
			{
				PlayerModel.Instance.CurrencyConsume("premium", cost).Apply();
			}
			// The action is completed first, then the building finishes its repair under the
			// current timer's id.
			Complete();
			building.OnBuildingRepaired(building.Timer.Id);
		}

		private void OnTimeComplete(BaseBuilding repairedBuilding)
		{
			Complete();
		}
	}
}
