using UnityEngine;

namespace Core
{
    /// <summary>
    /// A transition runs as a state of its own between lastState and newState, and reports through
    /// "transition_loaded" and "transition_complete" instead of the state events.
    /// </summary>
    public class BaseGameStateTransition : BaseGameState
    {
        /******************************************
        * INSTANCE PROPERTIES
        ******************************************/

        /// <summary>
        /// Holds the definition of the transition as set in the GameStateController def.
        /// </summary>
        protected GameStateTransitionDef transitionDef;

        /// <summary>
        /// Holds a reference to the last state in the transition.
        /// </summary>
        protected BaseGameState lastState;

        /// <summary>
        /// Holds a reference to the new state in the transition.
        /// </summary>
        protected BaseGameState newState;


        /******************************************
        * PROPERTIES
        ******************************************/

        public BaseGameState LastState
        {
            get { return lastState; }
            set { lastState = value; }
        }

        public BaseGameState NewState
        {
            get { return newState; }
            set { newState = value; }
        }

        public GameStateTransitionDef TransitionDef
        {
            get { return transitionDef; }
            set { transitionDef = value; }
        }

        /******************************************
        * INITIALIZATION
        ******************************************/

        /// <summary>
        /// Sets the controller, transition definition and last and new state references.
        /// </summary>
        /// <param name="controller">A reference to the controller instance maintaining this transition.</param>
        /// <param name="transitionDef">A definition of the transition.</param>
        /// <param name="lastState">Reference to the last state in the transition.</param>
        /// <param name="newState">Reference to the new state in the transition.</param>
        public void SetData(GameStateController controller, GameStateTransitionDef transitionDef, BaseGameState lastState, BaseGameState newState)
        {
            // Unlike the state overload, stateDef and the data containers are left unset.
            this.controller = controller;
            this.transitionDef = transitionDef;
            this.lastState = lastState;
            this.newState = newState;
        }

        /// <summary>
        /// Called by the state controller when beginning the process of loading this transition.
        /// In general, loading any game objects asynchronously is found here.
        /// </summary>
        public override void OnLoad()
        {
        }

        /// <summary>
        /// Called when calling goto, in the state machine. Transition should initialize the transition again.
        /// </summary>
        public override void OnInit()
        {
            base.OnInit();
        }

        /// <summary>
        /// Called when transition should begin
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
        }

        /// <summary>
        /// Called each frame, this function should keep the transition moving.
        /// </summary>
        /// <param name="elapsed">Seconds since the last frame</param>
        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);
        }

        /// <summary>
        /// Called when transition has completed.
        /// </summary>
        public override void OnExit()
        {
            // The base OnExit still releases any container or extra assets the transition holds.
            base.OnExit();
        }

        /// <summary>
        /// OnLoad here never calls this, so a subclass must call it when ready or the transition
        /// never reports loaded; DefaultGameStateTransition calls it straight after base.OnLoad.
        /// </summary>
        protected override void OnLoaded()
        {
            DispatchEvent("transition_loaded");
        }

        /// <summary>
        /// Subclasses call this when their effect ends; the default transition does so on entering.
        /// </summary>
        protected override void OnComplete()
        {
            DispatchEvent("transition_complete");
        }
    }
}
