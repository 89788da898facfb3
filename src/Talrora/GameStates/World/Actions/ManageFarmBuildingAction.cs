using Core;
using Talrora.DataModel.Buildings;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using UnityEngine;

namespace Talrora.GameStates.World.Actions
{
	/// <summary>
	/// A tap on a farm: picks the tapped plot (or the plot an FTUE step names in "farmPlot", or the farm's most
	/// useful plot) and hands over to ManageFarmPlotAction, which plants, harvests or rushes it.
	/// </summary>
	public class ManageFarmBuildingAction : ManageBuildingAction
	{
		private PropertyContainer presetStateData;

		/// <summary>State data; what is set before the action is entered (FTUE, on WILL_CHANGE_ACTION_EVENT) is kept and read on enter.</summary>
		public new PropertyContainer StateData
		{
			get { return stateData != null ? stateData : presetStateData; }
			set
			{
				if (stateData == null)
				{
					presetStateData = value;
				}
				else
				{
					stateData = value;
				}
			}
		}

		public override void OnEnter()
		{
			base.OnEnter();

			FarmBuilding farm = building as FarmBuilding;
			FarmPlotVisual plotVisual = null;
			FarmPlot plot = null;
			if (presetStateData != null)
			{
				plot = presetStateData.Get<FarmPlot>(ManageFarmPlotAction.STATE_DATA_FARM_PLOT_KEY);
			}
			if (plot == null)
			{
				plot = stateData.Get<FarmPlot>(ManageFarmPlotAction.STATE_DATA_FARM_PLOT_KEY);
			}
			if (plot == null && stateData.ContainsKey("mouseClickPosition"))
			{
				plot = GetRaycastedFarmPlot(stateData.Get<Vector2>("mouseClickPosition"), out plotVisual);
			}
			if ((plot == null || plot.Owner != farm) && farm != null)
			{
				plot = GetDefaultPlot(farm);
				plotVisual = null;
			}
			if (plot == null)
			{
				Complete();
				return;
			}

			PropertyContainer data = new PropertyContainer();
			data.Add("building", building);
			data.Add(ManageFarmPlotAction.STATE_DATA_FARM_PLOT_KEY, plot);
			data.Add(ManageFarmPlotAction.STATE_DATA_FARM_PLOT_VISUAL_KEY, plotVisual != null ? plotVisual : plot.Visual);
			HandleChangeAction(new ManageFarmPlotAction(), data);
		}

		/// <summary>The first plot ready to harvest, else the first free one, else the first plot.</summary>
		private static FarmPlot GetDefaultPlot(FarmBuilding farm)
		{
			FarmPlot available = null;
			foreach (FarmPlot plot in farm.FarmPlots)
			{
				if (plot.Model.PlotState == FarmPlotModel.PlotStates.ReadyToHarvest)
				{
					return plot;
				}
				if (available == null && plot.Model.PlotState == FarmPlotModel.PlotStates.Available)
				{
					available = plot;
				}
			}
			if (available == null && farm.FarmPlots.Length > 0)
			{
				available = farm.FarmPlots[0];
			}
			return available;
		}

		public static FarmPlot GetRaycastedFarmPlot(Vector2 screenPosition)
		{
			FarmPlotVisual plotVisual;
			return GetRaycastedFarmPlot(screenPosition, out plotVisual);
		}

		/// <summary>The nearest farm plot under the screen position (a ray from the world camera against the plots' colliders).</summary>
		public static FarmPlot GetRaycastedFarmPlot(Vector2 screenPosition, out FarmPlotVisual plotVisual)
		{
			plotVisual = null;
			if (WorldCamera.ActiveInstance == null)
			{
				return null;
			}

			Ray ray = WorldCamera.ActiveInstance.Camera.ScreenPointToRay(screenPosition);
			FarmPlot nearest = null;
			float nearestDistance = Mathf.Infinity;
			foreach (BaseBuilding farmBuilding in BuildingManager.GetBuildingsOfType(typeof(FarmBuilding)))
			{
				foreach (FarmPlot plot in ((FarmBuilding)farmBuilding).FarmPlots)
				{
					foreach (Collider collider in plot.GetComponentsInChildren<Collider>())
					{
						RaycastHit hit;
						if (collider.enabled && collider.Raycast(ray, out hit, nearestDistance) && hit.distance < nearestDistance)
						{
							nearest = plot;
							nearestDistance = hit.distance;
						}
					}
				}
			}

			if (nearest != null)
			{
				plotVisual = nearest.Visual;
			}
			return nearest;
		}
	}
}
