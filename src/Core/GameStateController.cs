/*
 * Runs a stack-based game state machine where each switch between states can pass through a
 * transition object. ChangeStateInternal stages a change by picking the new state (instantiated
 * from the definition, or taken from the stack on a pop) and, when a state is current, a
 * transition. It then hands control to the states and transitions, which report progress through
 * DispatchEvent using the event name constants. OnStateMachineEvent routes those events to
 * handlers that load, init, enter, resume and exit the objects in a fixed order. While a change is
 * in flight, isTransitioning blocks further change, push and pop requests, and Update forwards
 * frame time to whatever transition and state are active.
 */
#region

using System.Collections.Generic;
using UnityEngine;

#endregion
namespace Core {
    public class GameStateController : MonoBehaviour {

        /// <summary>
        /// These five names form the handshake of a change: states and transitions dispatch them,
        /// and OnStateMachineEvent maps each one to the next step of the sequence.
        /// </summary>
        public const string TRANSITION_LOADED_EVENT = "transition_loaded";

        public const string TRANSITION_COMPLETE_EVENT = "transition_complete";

        public const string STATE_LOADED_EVENT = "state_loaded";

        public const string STATE_PREPARED_TO_RESUME_EVENT = "state_prepared_to_resume";

        public const string STATE_COMPLETE_EVENT = "state_complete";

        /// <summary>
        /// Set in Begin only when the definition is valid; until then Instance returns null.
        /// </summary>
        protected static GameStateController instance;

        /// <summary>
        /// During a change, newState holds the staged state, currentState is null, and lastState
        /// keeps the outgoing state so OnTransitionComplete can suspend or exit it.
        /// </summary>
        protected BaseGameState newState;
        protected BaseGameState currentState;
        protected BaseGameState lastState;

        /// <summary>
        /// A transition stays in newTransition until the new state has loaded or prepared to
        /// resume, then moves to currentTransition while it runs.
        /// </summary>
        protected BaseGameStateTransition newTransition;
        protected BaseGameStateTransition currentTransition;

        /// <summary>
        /// Set when a change is staged and cleared once the new state becomes current;
        /// CanChangeState reads it to refuse overlapping changes.
        /// </summary>
        protected bool isTransitioning;

        /// <summary>
        /// Empty when the change started with no current state.
        /// </summary>
        protected string lastStateName = string.Empty;

        protected PropertyContainer lastStateData;

        /// <summary>
        /// Holds states suspended by a push, with the most recent on top; a pop resumes the top one
        /// instead of creating a new instance.
        /// </summary>
        private Stack<BaseGameState> stateStack = new Stack<BaseGameState>();

        private bool initialized;

        /// <summary>
        /// Recorded per change so the later event handlers can choose between load and
        /// prepare-resume, and between enter and resume.
        /// </summary>
        private StateChangeTypes currentStateChangeType;

        protected static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<GameStateController>();

        [SerializeField]
        private GameStateControllerDef gameStateControllerDefinition;

        private void Awake() {
            Begin();
        }

        /// <summary>
        /// An invalid definition returns before initialized is set, so every later change request
        /// fails ValidateInitialized; Application.Quit is ignored in the Unity editor, so the
        /// component can stay alive there in this state.
        /// </summary>
        protected virtual void Begin() {
            if (gameStateControllerDefinition == null || !gameStateControllerDefinition.IsValid) {
                logger.Error("The game state definition is invalid.");
                Application.Quit();
                return;
            }

            logger.Info("Initialized");

            instance = this;

            initialized = true;
            
            // No state is current on the first change, so no transition is built and loading
            // starts straight away.
            ChangeState(gameStateControllerDefinition.DefaultState);
        }

        /// <summary>
        /// With clearStack set, suspended states are dropped before the new state is staged.
        /// </summary>
        public virtual void ChangeState(string stateName, PropertyContainer stateData = null, bool clearStack = false)
        {
            LogDebug("Changing game state to {0}; state data: {1}; clear stack? {2}", stateName, stateData != null ? stateData.ToString() : "null", clearStack);
            ChangeStateInternal(stateName, stateData, clearStack, StateChangeTypes.Change);
        }

        protected void ChangeStateInternal(string stateName, PropertyContainer stateData, bool clearStack, StateChangeTypes type) {
            if (!ValidateInitialized()) {
                return;
            }

            if (!CanChangeState()) {
                return;
            }

            // The stack is cleared before the new state is looked up, so it is already empty if
            // validation fails below.
            if (clearStack) {
                Clear();
            }

            // A fresh container lets ValidateStateData write defaults for optional parameters that
            // were not supplied.
            if (stateData == null)
            {
                stateData = new PropertyContainer();
            }
            GameStateDef newStateDef = null;
            BaseGameState newStateInstance = null;

            // Stored before any checks below, because the event handlers that run later read it.
            currentStateChangeType = type;
            switch (currentStateChangeType) {
                case StateChangeTypes.Change:
                case StateChangeTypes.Push:
                    // For Change and Push, an unknown name or invalid data aborts here, before any
                    // state or transition field is touched.
                    newStateDef = gameStateControllerDefinition.GetGameStateDef(stateName);

                    if (newStateDef == null || !ValidateStateData(newStateDef, stateData))
                    {
                        logger.Error("GameStateController - State Data is invalid");
                        return;
                    }

                    newStateInstance = gameStateControllerDefinition.InstantiateState(newStateDef.StateClassName);
                    if (newStateInstance == null) {
                        logger.Error("GameStateController - Can not instantiate state: " + stateName);
                        return;
                    }
                    break;
                case StateChangeTypes.Pop:
                    // A pop reuses the suspended instance together with its own definition and
                    // data, so the stateName and stateData arguments go unused; PopState has
                    // already confirmed the stack is not empty.
                    newStateInstance = stateStack.Pop();
                    newStateDef = newStateInstance.StateDef;
                    stateData = newStateInstance.StateData;
                    break;
            }
            PropertyContainer lastStateData = null;

            // Transitions are defined on the outgoing state's definition and keyed by the incoming
            // state's name; if none is found, the change aborts.
            if (currentState != null) {
                var oldStateDef = currentState.StateDef;
                var transitionDef = oldStateDef.GetTransition(newStateDef.Name);
                if (transitionDef == null) {
                    logger.Error("GameStateController - There is no transition from " + oldStateDef.Name + " to " + newStateDef.Name);
                    return;
                }
                var newTransitionInstance = gameStateControllerDefinition.InstantiateTransition(transitionDef.ClassName);
                if (newTransitionInstance == null) {
                    logger.Error("GameStateController - Transition can not be instantiated: " + transitionDef.ClassName);
                    return;
                }

                // The outgoing state's name and data are captured here so they can be handed to
                // the incoming state.
                lastStateData = currentState.StateData;
                lastStateName = currentState.StateDef.Name;

                newTransition = newTransitionInstance;
                newTransition.SetData(this, transitionDef, currentState, newStateInstance);
            }
            else {
                lastStateName = string.Empty;
            }

            // Clearing currentState stops Update, DispatchEvent and HandleBackButton from reaching
            // the outgoing state while the change runs.
            lastState = currentState;
            currentState = null;

            newState = newStateInstance;
            // A popped state also goes through SetData, which gives it the data of the state it is
            // returning from as last data.
            newState.SetData(this, newStateDef, stateData, lastStateData);

            isTransitioning = true;

            // With a transition, its load must finish by dispatching TRANSITION_LOADED_EVENT;
            // without one, the next step runs right away in this call.
            if (newTransition != null) {
                LogDebug("Started transition load: {0}", newTransition);
                newTransition.OnLoad();
            }
            else {
                OnTransitionLoaded();
            }
        }

        /// <summary>
        /// The state below is not removed here; it is suspended and pushed only in
        /// OnTransitionComplete.
        /// </summary>
        public void PushState(string stateName, PropertyContainer stateData)
        {
            LogDebug("Pushing game state {0}; state data: {1}", stateName, stateData != null ? stateData.ToString() : "null");
            if (!ValidateInitialized())
            {
                return;
            }

            if (!CanChangeState())
            {
                return;
            }

            ChangeStateInternal(stateName, stateData, false, StateChangeTypes.Push);
        }

        public void PopState()
        {
            LogDebug("Popping game state: {0}", currentState);
            if (!ValidateInitialized())
            {
                return;
            }

            if (!CanChangeState())
            {
                return;
            }

            // This guard is required because Stack.Pop throws InvalidOperationException on an
            // empty stack.
            if (stateStack.Count == 0)
            {
                logger.Error("There is no state to pop.");
                return;
            }

            ChangeStateInternal(null, null, false, StateChangeTypes.Pop);
        }

        /// <summary>
        /// Returns the top suspended state without removing it, or null instead of throwing when
        /// the stack is empty.
        /// </summary>
        public BaseGameState PeekState()
        {
            if (stateStack.Count == 0)
            {
                return null;
            }
            return stateStack.Peek();
        }
        
        /// <summary>
        /// The IsSuspended checks make repeated suspend or resume calls do nothing.
        /// </summary>
        public void SuspendState()
        {
            LogDebug("Suspending game state: {0}", currentState);
            if (currentState != null && !currentState.IsSuspended) {
                currentState.OnSuspend();
            }
        }

        public void ResumeState()
        {
            LogDebug("Resuming game state: {0}", currentState);
            if (currentState != null && currentState.IsSuspended)
            {
                currentState.OnResume();
            }
        }

        /// <summary>
        /// Returns false while a change is in flight, because currentState is null then.
        /// </summary>
        public virtual bool HandleBackButton()
        {
            if (currentState != null)
            {
                return currentState.HandleBackButton();
            }
            return false;
        }

        /// <summary>
        /// The transition is updated before the state; during a change only the transition runs,
        /// since currentState is null.
        /// </summary>
        private void Update() {
            if (currentTransition != null) {
                currentTransition.OnUpdate(Time.deltaTime);
            }
            if (currentState != null) {
                currentState.OnUpdate(Time.deltaTime);
            }
        }

        /// <summary>
        /// Suspended states are dropped without OnExit being called on them.
        /// </summary>
        public void Clear()
        {
            LogDebug("Clearing {0} game states", stateStack.Count);
            stateStack.Clear();
        }

        /// <summary>
        /// Delivery order is the controller's own handler, then the current state and its
        /// container, then the current transition and its container.
        /// </summary>
        public void DispatchEvent(string e, PropertyContainer data = null) {
            LogDebug("Dispatching game state event {0}; data: {1}", e, data != null ? data.ToString() : "null");

            OnStateMachineEvent(e, data);

            if (currentState != null) {
                currentState.OnStateMachineEvent(e, data);
                // currentState is checked again because the state's own handler may have started a
                // change, which sets it to null.
                if (currentState != null && currentState.Container != null) {
                    currentState.Container.OnStateMachineEvent(e, data);
                }
            }

            if (currentTransition != null) {
                currentTransition.OnStateMachineEvent(e, data);
                // The same re-check applies here, since a transition's handler can complete the
                // transition and set currentTransition to null.
                if (currentTransition != null && currentTransition.Container != null) {
                    currentTransition.Container.OnStateMachineEvent(e, data);
                }
            }
        }

        /// <summary>
        /// Names other than the five constants pass through without any effect on the controller.
        /// </summary>
        public virtual void OnStateMachineEvent(string e, PropertyContainer data) {
            switch (e) {
                case TRANSITION_LOADED_EVENT:
                    OnTransitionLoaded();
                    break;
                case STATE_LOADED_EVENT:
                    OnNewStateLoaded();
                    break;
                case STATE_PREPARED_TO_RESUME_EVENT:
                    OnNewStatePreparedToResume();
                    break;
                case TRANSITION_COMPLETE_EVENT:
                    OnTransitionComplete();
                    break;
                case STATE_COMPLETE_EVENT:
                    OnStateComplete();
                    break;
            }
        }

        /// <summary>
        /// The transition is initialised first; then a pushed or changed state loads (and later
        /// dispatches STATE_LOADED_EVENT), while a popped state prepares to resume (and later
        /// dispatches STATE_PREPARED_TO_RESUME_EVENT).
        /// </summary>
        private void OnTransitionLoaded()
        {
            LogDebug("Transition loaded: {0}", newTransition);
            if (newTransition != null)
            {
                newTransition.OnInit();
            }

            switch (currentStateChangeType)
            {
                case StateChangeTypes.Change:
                case StateChangeTypes.Push:
                    LogDebug("Started state load: {0}", newState);
                    newState.OnLoad();
                    break;
                case StateChangeTypes.Pop:
                    LogDebug("Started state resume preparation: {0}", newState);
                    newState.OnPrepareResume();
                    break;
            }
        }

        /// <summary>
        /// With no transition, the state becomes current and the change ends here; otherwise the
        /// transition is entered and the state waits for TRANSITION_COMPLETE_EVENT.
        /// </summary>
        private void OnNewStateLoaded()
        {
            LogDebug("State loaded: {0}", newState);
            newState.OnInit();

            if (newTransition != null) {
                currentTransition = newTransition;
                newTransition.OnEnter();
                newTransition = null;
            }
            else {
                currentState = newState;
                currentState.OnEnter();
                isTransitioning = false;
            }
        }

        /// <summary>
        /// This mirrors OnNewStateLoaded for pops, except that the state is resumed rather than
        /// entered.
        /// </summary>
        private void OnNewStatePreparedToResume()
        {
            LogDebug("State prepared to resume; transition: {0}, state: {1}", newTransition, newState);
            if (newTransition != null)
            {
                currentTransition = newTransition;
                newTransition.OnEnter();
                newTransition = null;
            }
            else
            {
                currentState = newState;
                currentState.OnResume();
                isTransitioning = false;
            }
        }

        /// <summary>
        /// Only a push keeps the outgoing state, suspending it and placing it on the stack; Change
        /// and Pop exit it. After that the transition exits, and finally the new state is entered
        /// or resumed.
        /// </summary>
        private void OnTransitionComplete()
        {
            LogDebug("Transition complete; last state: {0}, transition: {1}, new state: {2}", lastState, newTransition, newState);
            if (lastState != null) {

                if (currentStateChangeType == StateChangeTypes.Push) {
                    lastState.OnSuspend();
                    stateStack.Push(lastState);
                }
                else {
                    lastState.OnExit();
                }

                lastState = null;
            }

            if (currentTransition != null) {
                currentTransition.OnExit();
                currentTransition = null;
            }

            if (newState != null) {
                currentState = newState;
                newState = null;
                switch(currentStateChangeType)
                {
                    case StateChangeTypes.Change:
                    case StateChangeTypes.Push:
                        currentState.OnEnter();
                        break;
                    case StateChangeTypes.Pop:
                        currentState.OnResume();
                        break;
                }
            }

            isTransitioning = false;
        }

        /// <summary>
        /// Finishing a state returns to the one below it; if the stack is empty, PopState logs an
        /// error and the current state stays in place.
        /// </summary>
        protected virtual void OnStateComplete()
        {
            LogDebug("State complete: {0}", currentState);
            PopState();
        }

        /// <summary>
        /// Checks each expected parameter and writes defaults into stateData, so the state receives
        /// the completed container. A required parameter must pass ValidateType. For an optional
        /// one, a null value gets its default added, or null for Object-typed parameters; a
        /// non-null value must still pass ValidateType. The first failing parameter makes the
        /// method return false.
        /// </summary>
        private bool ValidateStateData(GameStateDef newStateDef, PropertyContainer stateData)
        {
            int numParams = newStateDef.ExpectedParameters.Length;
            for (var i = 0; i < numParams; i++) {
                var param = newStateDef.ExpectedParameters[i];
                var val = stateData[param.Key];
                if (param.Required)
                {
                    if (!GameStateExpectedParameterDef.ValidateType(param.Type, val))
                    {
                        logger.Error("GameStateController - State Data has missing or invalid property type for key: " + param.Key);
                        return false;
                    }
                }
                else
                {
                    if (val == null)
                    {
                        if (param.Type == GameStateExpectedParameterDef.ParameterDataTypes.Object)
                        {
                            logger.Info("GameStateController - State Data is missing property for key: " + param.Key + ". Cannot use defaults for type Object, using null.");
                            stateData.Add(param.Key, null);
                        }
                        else
                        {
                            logger.Info("GameStateController - State Data is missing property for key: " + param.Key + ". Using default.");
                            stateData.Add(param.Key, param.DefaultValueObject);
                        }
                    }
                    else
                    {
                        if (!GameStateExpectedParameterDef.ValidateType(param.Type, val))
                        {
                            logger.Error("GameStateController - State Data has missing or invalid property type for key: " + param.Key);
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        private bool ValidateInitialized()
        {
            if (!initialized)
            {
                logger.Error("GameStateController - GameStateController is not initialized");
            }

            return initialized;
        }

        private bool CanChangeState()
        {
            if (isTransitioning)
            {
                logger.Error("GameStateController - Cannot change state while transitioning.");
                return false;
            }

            return true;
        }

        protected enum StateChangeTypes
        {
            Change, Push, Pop
        }

        public BaseGameState CurrentState
        {
            get
            {
                return currentState;
            }
        }

        public string LastStateName
        {
            get
            {
                return lastStateName;
            }
        }

        /// <summary>
        /// True while a state is current or one is suspended; during a change with an empty stack
        /// it returns false, because currentState is null.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return currentState != null  || PeekState() != null;
            }
        }

        public static GameStateController Instance {
            get {
                return instance;
            }
        }

        /// <summary>
        /// The body is empty, so debug messages are discarded, though the call sites still build
        /// their arguments, such as ToString on state data.
        /// </summary>
        private static void LogDebug(string fmt, params object[] args) {
        }

    }

}
