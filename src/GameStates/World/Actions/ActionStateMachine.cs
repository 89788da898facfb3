using System;
using Core;
using gs;
using Talrora.GameStates.World.Buildings;
using UnityEngine;

namespace Talrora.GameStates.World.Actions
{
	/// <summary>
	/// This state machine manages all user actions (idle, exploring, moving, building, etc).  The Finite State Machine passed in is to its owning state
	/// </summary>
	public class ActionStateMachine : StateMachine<WorldState>
	{
		public ActionStateMachine(WorldState owner) : base(owner)
		{
			
		}
		
		/// <summary>
		/// Handles an action change.  If we're currently in an idle state, the given new action will be pushed into our stack.  
		/// Otherwise, the change action will replace whatever action is in our stack.
		/// </summary>
		/// <param name="action">Action.</param>
		/// <param name="properties">Properties.</param>
		public virtual void HandleChangeAction(BaseAction action, PropertyContainer properties)
		{
			// From idle the action is pushed so idle stays underneath to return to. Otherwise the
			// top action is replaced with clearStack false, so idle below survives.
			if (CurrentState is IdleAction)
			{
				PushState(action, properties);
			}
			else
			{
				ChangeState(action, properties, false);
			}
		}
		
		/// <summary>
		/// We overrode PushState to provide a WILL_CHANGE_ACTION_EVENT.  This is primarily used so that buildings can save their artwork prior to the IdleAction stomping on it.
		/// </summary>
		/// <param name="newState">New state.</param>
		/// <param name="stateData">State data.</param>
		public override void PushState(State<WorldState> newState, PropertyContainer stateData)
		{
			// WILL_CHANGE_ACTION_EVENT is sent before the stack changes, so listeners act while
			// the old action is still current. ACTION_CHANGED_EVENT follows once the new action is
			// in place. Listeners match these exact strings.
			GlobalEventDispatcher.DispatchEvent("WILL_CHANGE_ACTION_EVENT", newState);
			base.PushState(newState, stateData);
			GlobalEventDispatcher.DispatchEvent("ACTION_CHANGED_EVENT", newState);
		}
		
		/// <summary>
		/// We overrode ChangeState to provide a WILL_CHANGE_ACTION_EVENT.  This is primarily used so that buildings can save their artwork prior to the IdleAction stomping on it.
		/// </summary>
		/// <param name="newState">New state.</param>
		/// <param name="stateData">State data.</param>
		/// <param name="clearStack">If set to <c>true</c> clear stack.</param>
		public override void ChangeState(State<WorldState> newState, PropertyContainer stateData, bool clearStack = true)
		{
			// Same ordering as PushState: the will-change event goes out before the change, and
			// the changed event after it.
			GlobalEventDispatcher.DispatchEvent("WILL_CHANGE_ACTION_EVENT", newState);
			base.ChangeState(newState, stateData, clearStack);
			GlobalEventDispatcher.DispatchEvent("ACTION_CHANGED_EVENT", newState);
		}
	}
}
