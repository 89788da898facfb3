/*
 * Applies a one-shot setup to a farm. After base caching resolves the farm, Start reads three
 * values from the command data: the clear-plots flag, the crop to fill plots with and the crop to
 * clear. It then changes the plots and completes at once. AutoRun only calls Start, so skipping
 * the step still applies the same setup.
 */
using System;
using Talrora.GameStates.World.Buildings;
using Talrora.Tracking;

namespace Talrora.Command
{
	public class FtueFarmConfigureCommand : FtueFarmBaseCommand
	{
		public const string FILL_PLOTS_WITH_CROP_KEY = "fill-plots-with-crop";
		public const string CLEAR_PLOTS_KEY = "clear-plots";
		public const string CROP_TO_CLEAR = "crop-to-clear";
		
		private bool clearPlots;
		private string goodIdToFillPlots;
		private string cropToClear;
		private const int CROP_CLEARING_ACTION_TRACK_ENTRY_REMOVAL_VALUE = -1;

		public FtueFarmConfigureCommand() : base() {}
		
		public override void Start()
		{
			base.Start();
			
			clearPlots = gs.data.Data.Opt<bool>(data, CLEAR_PLOTS_KEY);
			goodIdToFillPlots = gs.data.Data.Opt<string>(data, FILL_PLOTS_WITH_CROP_KEY);
			cropToClear = gs.data.Data.Opt<string>(data, CROP_TO_CLEAR);
			
			ConfigureFarm();	
			Complete();
		}
		
		private void ConfigureFarm()
		{
			if (farmBuilding != null)
			{
				if (clearPlots)
				{
					if (!string.IsNullOrEmpty(cropToClear))
					{
						// Tracks the removal value -1 under the crop's goodplanted path before
						// that crop's plots are cleared; with no crop named, nothing is tracked
						// but ClearPlots still runs.
						ActionTracker.Track(ActionTracker.ConstructPath(cropToClear, "goodplanted"), CROP_CLEARING_ACTION_TRACK_ENTRY_REMOVAL_VALUE);
					}
					
					farmBuilding.ClearPlots(cropToClear);
				}
				
				if (!String.IsNullOrEmpty(goodIdToFillPlots))
				{
					farmBuilding.FillPlots(goodIdToFillPlots);
				}
				
				// Runs whenever a farm was found, so plot visuals match the plots after any
				// clearing or filling.
				farmBuilding.UpdatePlotVisuals();
			}
			else
			{
				// Reached when base caching failed; FailedComplete has already run by then, and
				// Start still calls Complete after this.
				logger.Error("Requested farm with id '{0}' was not found or it was not a farm!", farmId);
			}
		}
		
		public override void AutoRun()
		{
			Start();
		}
	}
}
