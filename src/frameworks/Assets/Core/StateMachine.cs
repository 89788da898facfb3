using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;


namespace Core
{
	/// <summary>
	/// A state machine is for larger parts of game logic like the app structure.
	/// Reusable classes for creating a classical state machine.
	/// Useful for game logic, AI behavior, context sensitive code.
	/// States are generic and can be set to restrict context requirements.
	/// For example, a MenuState can require a MenuView object or a GameState can require a GameType.
	/// 
	/// Example:
	/// /// MenuState
	/// protected static GestureManager gestureManager = FindObjectOfType(typeof(GestureManager));
	/// /// StoreMediator
	/// StateMachine<IMediatorFacade> _stateMachine = new StateMachine<IMediatorFacade>( this );
	/// 
	/// /// Setting up the state machine for a mediator
	/// StateMachine stateMachine = new StateMachine( this )
	/// MenuState menuState = new MenuState( gestureManager );
	/// MenuView menuView = new MenuView();
	/// 		
	/// startState = new IntroState(loader, gui);
	/// endState = new EndState();
	/// introState.onComplete += onIntroComplete;
	/// 
	/// setState(introState);
	/// </summary>
	public class StateMachine<T> where T : class
	{
		// This string gets passed around by properties and is invalid as a valid state.
		public const string EMPTY_STATE = "none"; 

		protected State<T> currentState;
		private Stack<State<T>> stateStack = new Stack<State<T>>();
		protected Type lastStateType; // Used to get the type of the previous state 
		protected PropertyContainer lastStateData; // Used to get the data of the previous state

		public T Owner;

	    public State<T> CurrentState
	    {
	        get { return currentState; }
	    }

		public Type LastStateType
		{
			get { return lastStateType; }
		}
		
		public StateMachine(T owner)
		{
			Owner = owner;
			MonoBehaviourProxy.Instance.UpdateEvent += OnMonobehaviourUpdate;
            InputManager.InputEvent += OnInputEvent;
		}

	    public virtual bool HandleBackButton()
	    {
            return (currentState != null && currentState.HandleBackButton()) || stateStack.Any(state => state != null && state.HandleBackButton());
	    }

	    private void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
	    {
            if (currentState != null)
            {
                currentState.OnInputEvent(inputEvent, inputEventInfo);
            }
	    }

	    public bool IsRunning
	    {
	        get { return (currentState != null || (PeekState() != null)); }
	    }
		
		private void OnMonobehaviourUpdate()
		{
			Update();
		}

        public virtual void Dispose()
        {
            MonoBehaviourProxy.Instance.UpdateEvent -= OnMonobehaviourUpdate;
            InputManager.InputEvent -= OnInputEvent;

            if (currentState != null)
            {
                currentState.Dispose();
                currentState = null;
            }

            foreach (State<T> state in stateStack)
            {
                state.Dispose();
            }
            stateStack.Clear();
            lastStateData = null;
            lastStateType = null;
            Owner = null;
        }
		
		public virtual void ChangeState( State<T> newState, PropertyContainer stateData, bool clearStack = true )
		{
		    if (clearStack)
		    {
                Clear();
                lastStateData = null;
            }

            lastStateType = null;

			// Get rid of previous
			if( currentState != null )
			{
				currentState.OnComplete -= OnStateComplete;
                lastStateData = currentState.StateData;
				lastStateType = currentState.GetType();
				currentState.OnExit();
				currentState = null;
			}
			
			// Setup new state
			if( newState != null )
			{
				currentState = newState;
				currentState.LastStateData = lastStateData;
				if(newState.IsSuspended) 
				{
					newState.Resume();
				}
				else
				{
					InitState( currentState, stateData );
					currentState.OnEnter();
				}
			}
		}

        protected void InitState( State<T> state, PropertyContainer stateData )
        {
			state.OnComplete -= OnStateComplete;
            state.OnComplete += OnStateComplete;
            state.StateData = stateData;
            state.StateMachine = this;
			state.Owner = Owner;
        }
		
		public virtual void PushState(State<T> state, PropertyContainer stateData )
		{
			if (state == null)
			{
				Logger.Log("StateMachine::PushState - attempting to push a null state.");
				return;
			}
			
			// Backup current state
			if( currentState != null )
			{
				currentState.Suspend();
				stateStack.Push( currentState );
				lastStateData = currentState.StateData;
				currentState = null;
			}

            InitState( state, stateData );
			ChangeState( state, stateData, false );
		}
		
		public void PopState()
		{
			// Pull previous state
			State<T> previousState = null;
			if( stateStack.Count > 0 )
			{
				previousState = stateStack.Pop();
			}
			else
			{
				Debug.LogError( "State machine has no states to pop" );
			}
			ChangeState( previousState, null, false );
		}

		public State<T> PeekState()
		{
			if( stateStack.Count == 0 )
			{
				return null;
			}
		   return stateStack.Peek();
		}

		public void SuspendState()
		{
			if( currentState != null && !currentState.IsSuspended)
			{
				currentState.Suspend();
			}
		}

		public void ResumeState()
		{
			if( currentState != null && currentState.IsSuspended)
			{
				currentState.Resume();
			}
		}

		private void Update()
		{
			if( currentState != null )
			{
				currentState.Update( Time.deltaTime );
			}
		}

		public void Clear()
		{
			stateStack.Clear();
		}

		public void DispatchEvent( string e, PropertyContainer propertyContainer )
		{
			if( currentState != null )
			{
				currentState.OnStateMachineEvent( e, propertyContainer );
			}
		}
		
		protected virtual void OnStateComplete( State<T> state )
		{
			// Since all our states can trigger callbacks, make sure the callback came from the current state and 
			// ignore it if it doesn't match
			if( state != currentState )
			{
				Logger.Log( "StateMachine::OnStateComplete - recieved callback from a state that is not the current state" );
				return;
			}

            PopState();
		}
	}
}
