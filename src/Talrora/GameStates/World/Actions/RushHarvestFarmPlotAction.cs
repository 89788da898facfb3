using Core;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.Utils;

namespace Talrora.GameStates.World.Actions
{
	/// <summary>
	/// A tap on a growing plot: shows the rush menu over it; a rush charges the gems and grows the crop at once,
	/// then moves on to the farm's next growing plot (or completes, if CompleteAfterFirstRush).
	/// </summary>
	public class RushHarvestFarmPlotAction : BaseFarmPlotAction
	{
		private int overrideCost = -1;

		public bool CompleteAfterFirstRush { get; set; }

		public void OverrideCost(int cost)
		{
			overrideCost = cost;
		}

		public override void OnEnter()
		{
			FarmPlot preselectedPlot = selectedFarmPlot;

			base.OnEnter();

			SelectPlot(preselectedPlot != null ? preselectedPlot : selectedFarmPlot);
			ShowRushMenu();
		}

		public override void OnExit()
		{
			base.OnExit();

			Owner.Container.HideRushHarvestMenu();
		}

		private void ShowRushMenu()
		{
			Owner.Container.ShowRushHarvestMenu(selectedFarmPlot, OnRushHarvest, OnCancelHarvest, overrideCost);
		}

		private void OnRushHarvest()
		{
			FarmPlot plot = selectedFarmPlot;
			if (plot == null || plot.Model.PlotState == FarmPlotModel.PlotStates.Available)
			{
				Complete();
				return;
			}

			int cost = overrideCost != -1 ? overrideCost : EconomyManager.GetRushCost("production", plot.Model.GrowTimeLeft);
			if (cost > 0)
			{
				if (!UIUtil.PremiumCurrencyAvailable(cost))
				{
					return;
				}
				PlayerModel.Instance.CurrencyConsume("premium", cost).Apply();
			}

			plot.RushGood();
			Owner.Container.HideRushHarvestMenu();

			FarmPlot nextPlot = null;
			foreach (FarmPlot farmPlot in plot.Owner.FarmPlots)
			{
				if (farmPlot.Model.IsGrowing)
				{
					nextPlot = farmPlot;
					break;
				}
			}

			if (CompleteAfterFirstRush || nextPlot == null)
			{
				Complete();
				return;
			}

			SelectPlot(nextPlot);
			ShowRushMenu();
		}

		private void OnCancelHarvest()
		{
			Complete();
		}
	}
}
