using UnityEngine;
using System;
using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// Individual state for the state machine. Each possible state should derive from the correct <State> class.
    /// State classes are responsible for owning the data the contextually represents the game state.
    /// Example: _gameState.Name = "menu";
    /// </summary>
    public class State<T> : System.IDisposable where T : class
    {

        /// <summary>
        /// Simple object to represent a piece of data that will be sent to the state for processing
        /// </summary>
        public class StateDataValidator
        {
            public readonly string key;
            public readonly Type type;
            public StateDataValidator(string key, Type type)
            {
                this.key = key;
                this.type = type;
            }

            /// <summary>
            /// Accepts a value whose type is exactly type or whose immediate base type is type.
            /// Deeper ancestors, interfaces and a null value all fail.
            /// </summary>
            public bool Validate(PropertyContainer stateData)
            {
                return stateData[key] != null && (stateData[key].GetType().Equals(type) || stateData[key].GetType().BaseType.Equals(type));
            }
        }

        private T owner;
        protected PropertyContainer stateData;
        protected PropertyContainer lastStateData;
        protected StateMachine<T> stateMachine;

        /// <summary>
        /// Set by Suspend and cleared by Resume. While set, ChangeState resumes the state instead
        /// of re-initializing it and calling OnEnter.
        /// </summary>
        protected bool suspended;

        public event System.Action<State<T>> OnComplete; // Used to call back to the state machine when the state
                                                         // has completed

        public virtual void Dispose() { }

        /// <summary>
        /// Overwritten whenever the state machine runs InitState on this state.
        /// </summary>
        public PropertyContainer StateData
        {
            get { return stateData; }
            set { stateData = value; }
        }
        /// <summary>
        /// ChangeState sets this to the data of the state that was current before this one, or
        /// null.
        /// </summary>
        public PropertyContainer LastStateData
        {
            get { return lastStateData; }
            set { lastStateData = value; }
        }

		public T Owner
		{
			get { return owner; }
			set { owner = value; }
		}
		
		public StateMachine<T> StateMachine
		{
			get { return stateMachine; }
			set { stateMachine = value; }
		}
		
		public bool IsSuspended
		{
			get { return suspended; }
		}

        /// <summary>
        /// Called when the state is entered and becomes the current state of the state machine
        /// Called once.
        /// </summary>
        public virtual void OnEnter() { }

        /// <summary>
        /// Called every frame while the state is active.
        /// </summary>
        public virtual void Update(float elapsed) { }

        /// <summary>
        /// Called when the state exits and is no longer the current state.
        /// NOTE: Is called before OnComplete.
        /// Called once.
        /// </summary>
        public virtual void OnExit() { }

        /// <summary>
        /// Call this method when you want to tell the state machine 
        /// that the state wants to change.
        /// </summary>
        public virtual void Complete()
        {
            // With no subscriber this does nothing. The state machines ignore completions from any
            // state other than their current one.
            if (OnComplete != null)
            {
                OnComplete(this);
            }
        }

        /// <summary>
        /// Call this method when you want to tell the state machine 
        /// that it should suspend the state (not call OnEnter on it when it's pushed to the top of the stack).
        /// </summary>
        public virtual void Suspend()
        {
            suspended = true;
        }

        /// <summary>
        /// Call this method when you want to tell the state machine
        /// that it should resume the state (call OnEnter on it when it's pushed to the top of the stack).
        /// </summary>
        public virtual void Resume()
        {
            suspended = false;
        }

        /// <summary>
        /// Handle events dispatched from the StateMachine.
        /// </summary>
        public virtual void OnStateMachineEvent(string e, PropertyContainer propertyContainer) { }

        /// <summary>
        /// Ensures that the stateData exists and the expected data are present.
        /// </summary>
        public virtual void AssertStateData(List<StateDataValidator> validators)
        {
            if (stateData == null)
            {
                throw new UnityException("State - stateData is null");
            }

            // Validators run in list order, and the first failure throws with that key in the
            // message.
            foreach (StateDataValidator validator in validators)
            {
                if (!validator.Validate(stateData))
                {
                    throw new UnityException("State - stateData does not contain " + validator.key + " or the type is invalid.");
                }
            }
        }

        public virtual void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo) { }

        public virtual bool HandleBackButton()
        {
            return false;
        }

		/// <summary>
		/// Unlike Validate alone, this throws when stateData is null instead of returning false.
		/// </summary>
		public virtual bool ValidateStateDataEntry ( StateDataValidator validator )
		{
			if( stateData == null )
			{
				throw new UnityException("State - stateData is null");
			}

			return validator.Validate( stateData );
		}
	}
}
