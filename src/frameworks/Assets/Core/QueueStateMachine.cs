using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    /// <summary>
    /// States are set and will advance to the next state in queue when the current one completes
    /// </summary>
    public class QueueStateMachine<T> : StateMachine<T> where T : class
    {
        /// <summary>
        /// States waiting behind currentState, in the order they were queued.
        /// </summary>
        private Queue<State<T>> stateQueue = new Queue<State<T>>();

        public QueueStateMachine(T owner) : base(owner) { }


        #region public

        /// <summary>
        /// Queues a state to run once the states ahead of it have completed.
        /// </summary>
        public void QueueState(State<T> newState, PropertyContainer stateData)
        {
            // Make sure we don't pass a null state.
            // If you want to switch to a null state use ClearQueue() instead!
            if (newState == null)
            {
                Logger.Log("StateMachine::QueueState - attempting to queue a null state.");
                return;
            }

            // Initialized at queue time so the state already holds its data and completion
            // listener when PumpQueue later starts it.
            InitState(newState, stateData);

            // Only an idle machine with nothing waiting starts the state at once. Otherwise it
            // goes to the back, which keeps queue order.
            if (currentState == null && stateQueue.Count == 0)
            {
                // It's the first state, so directly change it
                ChangeState(newState, stateData);
            }
            else
            {
                stateQueue.Enqueue(newState);
            }
        }

        #endregion


        #region MonoBehaviour

        // NOTE: Unity will only call this if there is a extended monobehaviour attached to game object.
        // The state machine itself is a POCO
        private void Update()
        {
            if (currentState != null)
            {
                currentState.Update(Time.deltaTime);
            }
        }

        #endregion


        #region StateMachine overrides

        /// <summary>
        /// Called when a state reports its complete.
        /// Advance our queue here.
        /// </summary>
        protected override void OnStateComplete(State<T> state)
        {
            // Since all our states can trigger callbacks, make sure the callback came from the current state and 
            // ignore it if it doesn't match
            if (state != currentState)
            {
                Logger.Log("StateMachine::OnStateComplete - recieved callback from a state that is not the current state");
                return;
            }

            // Replaces the base behaviour of popping the stack: completion advances the queue
            // instead.
            PumpQueue();
        }

        /// <summary>
        /// With an empty queue this changes to null, so the finishing state exits and the machine
        /// goes idle. ChangeState's default clearStack also empties any pushed states.
        /// </summary>
        private void PumpQueue()
        {
            State<T> nextState = null;
            PropertyContainer data = null;

            if (stateQueue.Count > 0)
            {
                nextState = stateQueue.Dequeue();
                // This is the data given to QueueState, which InitState stored on the state.
                data = nextState.StateData;
            }

            ChangeState(nextState, data);
        }

        public void ClearQueue()
        {
            // Queued states are dropped without OnExit or Dispose. Only the current state exits.
            stateQueue.Clear();
            ChangeState(null, null);
        }

        #endregion

        /// <summary>
        /// Returns the most recently queued state, or the current state (possibly null) when
        /// nothing is waiting. ToArray copies the queue on every call.
        /// </summary>
        public State<T> LastStateInQueue
        {
            get
            {
                if (stateQueue.Count == 0)
                {
                    return currentState;
                }
                else
                {
                    State<T>[] states = stateQueue.ToArray();
                    return states[states.Length - 1];
                }
            }
        }
    }
}
