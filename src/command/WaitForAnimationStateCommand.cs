/*
 * Waits for a specific Animator, found on a named character or building, to leave a named state,
 * and then completes. Start resolves the animator and subscribes to the global
 * ANIMATOR_STATE_EXITED event. HandleEvent passes each such event to OnStateExit, which checks the
 * animator, state name and layer, then unsubscribes and completes. Auto runs complete at once
 * without waiting.
 */
using Core;
using gs;
using gs.data;
using Talrora.Characters;
using Talrora.Events;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using UnityEngine;

namespace Talrora.Command
{
    /// <summary>
    /// Waits until a character or building has exited a given state, as an alternative to having an animation event.
    /// </summary>
    public class WaitForAnimationStateCommand : BaseCommand, IEventHandler
    {
        private const string LAYER_INDEX_KEY = "layer-index";
        private const string ANIMATOR_STATE_EXITED_EVENT = "ANIMATOR_STATE_EXITED";

        
        /// <summary>
        /// Holds the animator resolved by Start, and events from any other animator are ignored.
        /// </summary>
        private Animator animator;
        private string   stateName;
        private int      layerIndex;

	    /// <inheritdoc cref="BaseCommand.Start"/>
        public override void Start()
        {
            stateName = gs.data.Data.Opt(data, STATE_KEY, (string) null);
            if (string.IsNullOrEmpty(stateName))
            {
                logger.Error("Missing state name");
                Complete();
                return;
            }
            
            // A missing layer index gives -1, which accepts a state exit on any layer. A value of
            // 2, for example, only accepts exits reported on layer 2.
            layerIndex = gs.data.Data.Opt(data, LAYER_INDEX_KEY, -1);
            
            string characterId = gs.data.Data.Opt(data, CHARACTER_ID_KEY, (string)null);
            string buildingId  = gs.data.Data.Opt(data, BUILDING_ID_KEY, (string)null);
            
            if (string.IsNullOrEmpty(characterId) && string.IsNullOrEmpty(buildingId))
            {
                logger.Error("{0} requires either a character ID or a building ID", ToString());
                Complete();
                return;    
            }
            
            // When both ids are given, the character is used and the building id is ignored.
            if (!string.IsNullOrEmpty(characterId))
            {
                Character character = CharacterManager.GetCharacter(characterId);
                if (character == null)
                {
                    logger.Error("Unable to locate character {0}", characterId);
                    Complete();
                    return;
                }
                
                animator = character.GetComponent<Animator>();
                //Search for the animator component inside the other transforms, otherwise returns null
                if (animator == null)
                {
                    // This second search finds an animator on a child object when none is on the
                    // character's own object.
                    animator = character.GetComponentInChildren<Animator>();
                }

                if (animator == null)
                {
                    logger.Error("No animator found for character {0}", characterId);
                    Complete();
                    return;
                }

                // Subscribing only after the animator is found means a failed lookup never leaves
                // a handler registered.
                GlobalEventDispatcher.Subscribe(ANIMATOR_STATE_EXITED_EVENT, this, true);
            }
            else
            {
                BaseBuilding building = BuildingManager.GetBuilding(buildingId);
                if (building == null)
                {
                    logger.Error("Can't find building {0}", buildingId);
                    Complete();
                    return;
                }

                animator = building.GetComponent<Animator>();
                if (animator == null)
                {
                    animator = building.GetComponentInChildren<Animator>();
                }

                if (animator == null)
                {
                    logger.Error("No animator found for building {0}", buildingId);
                    Complete();
                    return;
                }

                GlobalEventDispatcher.Subscribe(ANIMATOR_STATE_EXITED_EVENT, this, true);
            }
        }

	    /// <inheritdoc cref="BaseCommand.AutoRun"/>
        public override void AutoRun()
        {
            // Auto runs complete immediately instead of waiting for an animation.
            Complete();
        }
        
	    /// <inheritdoc cref="IEventHandler.HandleEvent"/>
        public void HandleEvent(string eventType, object eventData)
        {
            if (eventType == ANIMATOR_STATE_EXITED_EVENT)
            {
                // The event data is cast without a check, so this relies on every
                // ANIMATOR_STATE_EXITED sender passing AnimationStateEventArgs.
                AnimationStateEventArgs args = (AnimationStateEventArgs) eventData;
                OnStateExit(args.Animator, args.AnimatorStateInfo, args.LayerIndex);
            }
        }

	    /// <summary>
	    /// Called when the observed animator component's state has exited.
	    /// </summary>
	    /// <param name="animator">Animator component.</param>
	    /// <param name="stateInfo">State information.</param>
	    /// <param name="layerIndex">Layer index.</param>
        private void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
	        // The parameter has the same name as the field, so this.animator is the one being
	        // watched. The state name is matched through AnimatorStateInfo.IsName.
	        if (animator == this.animator && stateInfo.IsName(stateName))
	        {
		        if (this.layerIndex == -1 || this.layerIndex == layerIndex)
		        {
			        // Unsubscribing before Complete stops later exits from the same state from
			        // completing the command a second time.
			        GlobalEventDispatcher.Unsubscribe(ANIMATOR_STATE_EXITED_EVENT, this);
			        Complete();
		        }
	        }
        }
    }
}
