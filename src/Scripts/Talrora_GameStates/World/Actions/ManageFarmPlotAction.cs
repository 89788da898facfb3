/*
 * Routes a selected farm plot to the matching action by its state and then finishes: Available
 * goes to planting, ReadyToHarvest to harvesting, and any other state to rushing.
 */
using Talrora.GameStates.World.Buildings;
using Core;

namespace Talrora.GameStates.World.Actions
{
	public class ManageFarmPlotAction : BaseAction
	{
		public const string STATE_DATA_FARM_PLOT_KEY = "farmPlot";
		public const string STATE_DATA_FARM_PLOT_VISUAL_KEY = "farmPlotVisual";
		
		public ManageFarmPlotAction()
		{
		}
		
		public override void OnEnter ()
		{
			base.OnEnter();
			
			// The HUD is hidden here; the planting and harvesting actions show it again on exit.
			Owner.Container.HideHud();
			
			FarmPlot plot = this.stateData.Get<FarmPlot>(STATE_DATA_FARM_PLOT_KEY);
			switch(plot.Model.PlotState)
			{
				case DataModel.Buildings.FarmPlotModel.PlotStates.Available:
					this.HandleChangeAction(new PlantHarvestableFarmPlotAction(), this.stateData);
				break;
				case DataModel.Buildings.FarmPlotModel.PlotStates.ReadyToHarvest:
					this.HandleChangeAction(new HarvestFarmPlotAction(), this.stateData);
				break;
				default:
					this.HandleChangeAction(new RushHarvestFarmPlotAction(), this.stateData);
				break;
			}
		}
		
		/// <summary>
		/// Once control returns from the chosen action, this one completes at once.
		/// </summary>
		public override void Resume()
		{
			this.Complete();
		}
		
		public override void OnExit ()
		{
			base.OnExit();
		}
	}
}
