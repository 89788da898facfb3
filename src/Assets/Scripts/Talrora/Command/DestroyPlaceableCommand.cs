/*
 * Removes a placeable named in command data, choosing one of three ways. If its animator has a
 * "destroy" state, it subscribes to the global animator state-exited event, triggers the Destroy
 * action, and destroys the placeable when that state exits; otherwise a PlaceableCutscenePlayer on
 * the object is played and the placeable is destroyed when the cutscene finishes; failing both, it
 * is destroyed at once. In the two delayed cases Complete runs immediately, so the chain moves on
 * while the animation or cutscene still plays. The auto-run paths skip both and destroy right
 * away.
 */
using gs.data;
using Talrora.GameStates.World;
using Talrora.Managers;
using Talrora.Utils;
using Core;
using Talrora.Events;
using UnityEngine;

namespace Talrora.Command {
    public class DestroyPlaceableCommand : BaseCommand, IEventHandler {
        public const string PLACEABLE_ID_KEY = "placeable-id";

        private const string ANIMATOR_DESTROY_STATE = "destroy";
        private const string ANIMATOR_STATE_EXITED_EVENT = "ANIMATOR_STATE_EXITED";

        private string placeableId;
        private PlaceableCutscenePlayer cutscenePlayer;

        public DestroyPlaceableCommand() {}

        public override void Start() {
            placeableId = gs.data.Data.Opt<string>(Data, PLACEABLE_ID_KEY, null);
            if (string.IsNullOrEmpty(placeableId)) {
                logger.Error("Missing placeable id");
                Complete();
                return;
            }

            Placeable placeable = PlaceableManager.GetPlaceable(placeableId);
            if (placeable == null) {
                logger.Error("Placeable {0} does not exist", placeableId);
                Complete();
                return;
            }

            UnityEngine.Animator animator = placeable.Animator;
            if (animator != null && animator.HasState(ANIMATOR_DESTROY_STATE)) {
                // Subscribe to event before playing destroy animation
                GlobalEventDispatcher.Subscribe(ANIMATOR_STATE_EXITED_EVENT, this, true);
                placeable.SetAnimatorPlaceableAction("Destroy");
                Complete();
            } else {
                cutscenePlayer = placeable.GetComponent<PlaceableCutscenePlayer>();
                if (cutscenePlayer != null) {
                    cutscenePlayer.CutsceneCompleteEvent += OnCutsceneComplete;
                    
                    //play
                    cutscenePlayer.Play();

                    Complete();
                }
                else {
                    PlaceableManager.DestroyPlaceable(placeableId);
                    Complete();
                }
            }
        }

        /// <summary>
        /// Used by the auto-run paths; it does not look the placeable up before asking
        /// PlaceableManager to destroy it.
        /// </summary>
        private void DestroyPlaceableImmediately() {
            placeableId = gs.data.Data.Opt<string>(Data, PLACEABLE_ID_KEY, null);
            if (string.IsNullOrEmpty(placeableId)) {
                logger.Error("Missing placeable id");
                Complete();
                return;
            }

            // Destroy placeable
            PlaceableManager.DestroyPlaceable(placeableId);
        }

        public override void AutoRun() {
            DestroyPlaceableImmediately();
            Complete();
        }

        /// <summary>
        /// Reports completion by invoking completeCallback directly rather than through Complete.
        /// </summary>
        public override void AutoRunStatePatrol() {
            DestroyPlaceableImmediately();

            if (completeCallback != null) {
                completeCallback(this);
            }
        }

        public void HandleEvent(string eventType, object eventData) {
            // Wait for destroy animation to complete
            if(eventType == ANIMATOR_STATE_EXITED_EVENT) {
                AnimationStateEventArgs args = (AnimationStateEventArgs) eventData;
                Placeable placeable = args.Animator.gameObject.GetComponentInParent<Placeable>();
                // The event is global, so exits from other states and other placeables also arrive
                // here; only the destroy state of the placeable with this command's id is acted
                // on, and the handler unsubscribes before destroying so it does not react again.
                if (args.AnimatorStateInfo.IsName(ANIMATOR_DESTROY_STATE) && placeable != null && placeable.Id == placeableId) {
                    GlobalEventDispatcher.Unsubscribe(ANIMATOR_STATE_EXITED_EVENT, this);

                    // Destroy placeable
                    PlaceableManager.DestroyPlaceable(placeableId);
                }
            }
        }

        /// <summary>
        /// Detaches itself first so the placeable is destroyed once per command even if the
        /// cutscene player raises the event again.
        /// </summary>
        private void OnCutsceneComplete() {
            cutscenePlayer.CutsceneCompleteEvent -= OnCutsceneComplete;
            PlaceableManager.DestroyPlaceable(placeableId);
        }
    }
}
