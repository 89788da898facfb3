/*
 * Shared base for farm-plot actions: OnEnter reads the chosen plot and its visual from the state
 * data under "farmPlot" and "farmPlotVisual", and subclasses then open the farm menu through
 * CreateFarmBuildingMenu, which needs that plot to be set. A click on any plot writes it back
 * under the same keys and hands over to ManageFarmPlotAction. A click that hits no plot completes
 * the action. Drags pan the camera, and on exit every plot of the building is un-highlighted.
 */
using System;
using UnityEngine;
using Core;
using Core.AssetManager;
using Talrora.GameStates.World.Buildings;

namespace Talrora.GameStates.World.Actions
{
	public class BaseFarmPlotAction : BaseAction
	{
		protected FarmPlot selectedFarmPlot;
		protected FarmPlotVisual selectedFarmPlotVisual;
		protected int farmPlotLayerMask;
		/// <summary>
		/// At most one menu exists at a time: CreateFarmBuildingMenu tears down the old one first,
		/// and both teardown paths null this field before destroying.
		/// </summary>
		protected FarmBuildingMenu farmBuildingMenu;
		
		public BaseFarmPlotAction()
		{
			this.handlesPlaceableSelection = false;
			this.handlesBuildingSelection = false;
			this.handlesWorldDrag = true;
			this.handlesQuestProductionSwap = true;
		}
		
		public override void OnEnter()
		{
			base.OnEnter();
			
			this.selectedFarmPlot = stateData.Get<FarmPlot>("farmPlot");
			this.selectedFarmPlotVisual = stateData.Get<FarmPlotVisual>("farmPlotVisual");
		}
		
		public override void OnExit()
		{
			base.OnExit();
			
			// Relies on selectedFarmPlot being set, and resets highlights on all plots of that
			// building, not just the selected one.
			foreach(FarmPlot plot in this.selectedFarmPlot.Owner.FarmPlots)
			{
				plot.Clicked(false);
			}
		}
		
		public override void Dispose()
		{
			if(this.farmBuildingMenu != null)
			{
				// Unlike DestroyFarmBuildingMenu, this destroys the menu at once, with no hide
				// animation and no menu events.
				FarmBuildingMenu menu = this.farmBuildingMenu;
				this.farmBuildingMenu = null;
				
				menu.Dispose();
				UnityEngine.Object.Destroy(menu.gameObject);
			}
			
			base.Dispose ();
		}
		
		public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
		{
			if(!this.handlesInput)
			{
				return;
			}
			
			base.OnInputEvent(inputEvent, inputEventInfo);
			
			FarmPlotVisual plotVisual;
			FarmPlot plot;
			switch(inputEvent)
			{
				case InputEvents.Clicked:
					// check to see if farm plot is raycasted
					plot = ManageFarmBuildingAction.GetRaycastedFarmPlot(inputEventInfo.Position, out plotVisual);
					if(plot != null)
					{
						if(this.selectedFarmPlot != null && plot.Owner != this.selectedFarmPlot.Owner)
						{
							// The camera moves only when the clicked plot belongs to a different
							// farm building.
							WorldCamera.ActiveInstance.FocusOnTarget(plot.Owner.transform.position);
						}
						
						this.stateData["farmPlot"] = plot;
						this.stateData["farmPlotVisual"] = plotVisual;
						// ManageFarmPlotAction reads the same keys and picks planting, harvesting
						// or rushing from the plot's state.
						this.HandleChangeAction(new ManageFarmPlotAction(), this.stateData);
					}
					else 
					{
						// The player clicked outside of the Farm building, mission complete
						this.Complete();
					}
				break;
			}
		}
		
		public override bool TryHandleDragBegin(InputManager.InputEventInfo inputEventInfo)
		{
			if (handlesWorldDrag)
			{
				PropertyContainer data = new PropertyContainer();
				data.Add("inputAnchor", inputEventInfo.Position);
				data.Add("cameraAnchor", Vector3.zero);
				this.stateMachine.ChangeState(new DragCameraAction(inputEventInfo), data, false);
				return true;
			}
			
			return base.TryHandleDragBegin(inputEventInfo);
		}
		
		protected void CreateFarmBuildingMenu(string farmingState)
		{
			this.DestroyFarmBuildingMenu();
			this.farmBuildingMenu = AssetManager.Instance.Instantiate<GameObject>("FarmBuildingUI").GetComponent<FarmBuildingMenu>();
			this.farmBuildingMenu.transform.SetParent(WorldUI.Instance.transform, false);
			this.farmBuildingMenu.Init(this.selectedFarmPlot.Owner, farmingState);
			GlobalEventDispatcher.DispatchEvent("FARM_MENU_OPENED", null);
		}
		
		protected void DestroyFarmBuildingMenu()
		{
			GlobalEventDispatcher.DispatchEvent("FARM_MENU_CLOSING", null);
			
			if(this.farmBuildingMenu != null)
			{
				// The field is cleared before the hide starts, so the callback destroys the object
				// held in this local even if a new menu is created meanwhile.
				FarmBuildingMenu menuProxy = this.farmBuildingMenu; //Keep proxy
				this.farmBuildingMenu.transform.SetParent(null);
				this.farmBuildingMenu = null;
				
				menuProxy.Hide(()=>UnityEngine.Object.Destroy(menuProxy.gameObject));
			}
			
			GlobalEventDispatcher.DispatchEvent("FARM_MENU_CLOSED", null);
		}
		
		public void SelectPlot(FarmPlot plot)
		{
			if(plot != null)
			{
				if(this.selectedFarmPlot != null)
				{
					this.selectedFarmPlot.Clicked(false);
				}
				
				this.selectedFarmPlot = plot;
				this.selectedFarmPlotVisual = plot.Visual;
				
				this.selectedFarmPlot.Clicked(true);
			}
		}
	}
}
