/*
 * Game state for the landing screen that reacts to the container's Play event by switching the
 * controller to the World state.
 */
using System;
using Core;
using Talrora.Analytics;
using Talrora.Connection;
using Talrora.DebugConsole;
using Talrora.GameStates.World;
using Talrora.Managers;
using Talrora.Misc;
using Talrora.Utils;
using GameObjectUtils=Core.GameObjectUtils;
using Environment=System.Environment;
using Talrora.AsyncTasks;
using Core.AsyncTasks;
using gs;
using gs.log;
using Talrora.Versioning;
using gs.data;
using gs.util;
using Talrora.GameStates.Transitions;
using Talrora.UI;

namespace Talrora.GameStates.Landing {
	public class LandingState : GameState<LandingContainer> {
		
		public const string ENTER_WORLD_EVENT   = "enter_world_event";

		public override void OnEnter() {
			
		}
		
		protected override void OnLoaded() {
			base.OnLoaded();
		}
		
		public override void OnStateMachineEvent(string e, PropertyContainer data) {
			base.OnStateMachineEvent(e, data);
			switch (e) {
				case ENTER_WORLD_EVENT:
					// The container's PropertyContainer, holding worldName, is passed on unchanged
					// as the World state's parameters; other events get only the base handling.
					controller.ChangeState("World", data);
					break;
			}
		}
	}
}
