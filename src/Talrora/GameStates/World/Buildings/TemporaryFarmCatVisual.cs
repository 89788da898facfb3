/*
 * Switches a cat's animation between idle and working, depending on whether any farm plot under a
 * root object is growing.
 */
using UnityEngine;

using System.Linq;

using Talrora.DataModel.Buildings;

namespace Talrora.GameStates.World.Buildings
{
	public class TemporaryFarmCatVisual : MonoBehaviour
	{
		[SerializeField]
		private GameObject farmPlotsRoot = null;
		[SerializeField]
		private Animator animator = null;

		[SerializeField]
		private string idleAnimStateName = null;
		[SerializeField]
		private string workingAnimStateName = null;

		private FarmPlot[] farmPlots = null;
		private bool working = false;
		private bool Working
		{
			get { return working; }
			set
			{
				// Playing only when the value changes keeps the clip from restarting every frame;
				// each switch starts the clip from its beginning on layer 0.
				if(working != value)
				{
					animator.Play(value ? workingAnimStateName : idleAnimStateName, 0, 0f);
					working = value;
				}
			}
		}

		private void Start()
		{
			// Plots are gathered once at Start, so plots added or activated later are not seen.
			farmPlots = farmPlotsRoot.GetComponentsInChildren<FarmPlot>();
		}

		private void Update()
		{
			Working = farmPlots.Any((FarmPlot plot) => { return plot.Model.PlotState == FarmPlotModel.PlotStates.Growing; });
		}
	}
}
