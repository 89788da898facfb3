/*
 * The world's default resting action. On entry it turns on all world input handling, shows buttons
 * and the quest log, and starts draining Owner.QueuedActions. A coroutine pushes each queued
 * action onto the action state machine and reschedules itself while runQueuedActions is set.
 * Suspend and OnExit clear that flag, and Resume sets it again. Suspend also saves the camera
 * distance, which Resume restores except after certain actions. A tap on anything carrying a
 * SingleClickPopup shows that popup.
 */
using Core;
using gs.api;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.Utils;
using System.Collections;
using UnityEngine;

namespace Talrora.GameStates.World.Actions {

    public class IdleAction : BaseAction {
        /// <summary>
        /// When set, the next entry without queued actions fires the "map_ready" trigger once and
        /// clears the flag.
        /// </summary>
        public static bool HasEnteredTheWorld;
        /// <summary>
        /// Cleared after the first entry without queued actions fires "game_launch", so that
        /// trigger fires once per run.
        /// </summary>
        public static bool IsFirstTimeEnteringTheWorld = true;

        private bool runQueuedActions;
        private float previousZoomLevel;

        public IdleAction() {
        }

        public override void OnEnter() {
            handlesWorldDrag = true;
            handlesWorldZoom = true;
            handlesPlaceableSelection = true;
            handlesBuildingSelection = true;
            handlesGenericJiggles = true;
            handlesCellSelection = true;
            handlesKittenSelection = true;
            handlesCharacterSelection = true;

            base.OnEnter();

            Owner.Container.ShowButtons(false);
            Owner.Container.ShowQuestLog();

            runQueuedActions = true;
            // The customer relationship triggers are only checked when nothing is queued; with
            // queued actions they wait for a later entry.
            if (HasQueuedActions()) {
                MonoBehaviourProxy.Instance.StartCoroutine(RunQueuedActions());
            }
            else {
                if (IsFirstTimeEnteringTheWorld) {
                    CustomerRelationshipManager.CheckTrigger("game_launch");
                    IsFirstTimeEnteringTheWorld = false;
                }

                if (HasEnteredTheWorld) {
                    CustomerRelationshipManager.CheckTrigger("map_ready");
                    HasEnteredTheWorld = false;
                }
            }
        }

        public override void Resume() {
            base.Resume();
            Owner.Container.ShowButtons(false);
            Owner.Container.ShowQuestLog();
            // The saved zoom is not restored after a drag, the intro or a command chain, so the
            // camera stays where those actions left it.
            if (Owner.ActionStateMachine.LastStateType != typeof(DragCameraAction) &&
                Owner.ActionStateMachine.LastStateType != typeof(IntroAction) &&
                Owner.ActionStateMachine.LastStateType != typeof(CommandChainExecutionAction)) {

                WorldCamera.ActiveInstance.SetCameraDistance(
                    previousZoomLevel, WorldCamera.ActiveInstance.MaxFocusTweenDuration, true, false);
            }

            runQueuedActions = true;
            // Unlike OnEnter, Resume starts the coroutine even when the queue is empty; the
            // coroutine then keeps polling.
            MonoBehaviourProxy.Instance.StartCoroutine(RunQueuedActions());
        }

        public override void Suspend() {
            base.Suspend();
            previousZoomLevel = WorldCamera.ActiveInstance.Distance;

            // Clearing the flag is what stops a running RunQueuedActions from pushing more actions
            // and rescheduling itself.
            runQueuedActions = false;
            MonoBehaviourProxy.Instance.StopCoroutine(RunQueuedActions());
        }

        public override void OnExit() {
            runQueuedActions = false;
            MonoBehaviourProxy.Instance.StopCoroutine(RunQueuedActions());
        }

        public void TryRunQueuedActions() {
            if (HasQueuedActions()) {
                MonoBehaviourProxy.Instance.StartCoroutine(RunQueuedActions());
            }
        }

        private bool HasQueuedActions() {
            // Both conditions are needed: queued work, and this action active rather than
            // suspended or exited.
            return (Owner.QueuedActions.Count > 0 && runQueuedActions);
        }

        /// <summary>
        /// Does nothing unless the current game state is a WorldState. Queued actions are pushed in
        /// first-in, first-out order.
        /// </summary>
        private IEnumerator RunQueuedActions() {
            WorldState worldState = TalroraGameStateController.Instance.CurrentState as WorldState;
            if (worldState != null) {
                yield return new WaitForEndOfFrame();

                // The flag is checked again after each push, so a Suspend caused by a push stops
                // the loop until Resume.
                while (Owner.QueuedActions.Count > 0 && runQueuedActions) {
                    WorldState.QueuedAction queuedAction = Owner.QueuedActions.First.Value;
                    Owner.QueuedActions.RemoveFirst();

                    Owner.ActionStateMachine.PushState(queuedAction.Action, queuedAction.PropertyContainer);
                }

                if (runQueuedActions) {
                    // Rescheduling after each end-of-frame wait makes the coroutine poll the queue
                    // about once per frame while the action is active.
                    MonoBehaviourProxy.Instance.StartCoroutine(RunQueuedActions());
                }
            }
        }

        public override bool TryHandleTouch(InputManager.InputEventInfo inputEventInfo) {
            Ray rayFromCamera = WorldCamera.ActiveInstance.Camera.ScreenPointToRay(inputEventInfo.Position);

            RaycastHit rayCastHit;
            if (Physics.Raycast(rayFromCamera, out rayCastHit, int.MaxValue)) {
                Transform hitTransform;
                // Walks from the hit object up through its parents, so a popup component on any
                // ancestor also counts.
                for (hitTransform = rayCastHit.transform; hitTransform != null; hitTransform = hitTransform.parent) {
                    SingleClickPopup singleClickPopup = hitTransform.GetComponent<SingleClickPopup>();
                    if (singleClickPopup != null) {
                        PopupManager.Queue.Push("generic", null, null, new PropertyContainer(
                            "numButtons", 1,
                            "titleText", singleClickPopup.TitleText,
                            "bodyText", singleClickPopup.BodyText,
                            "button1Text", LocalizationUtils.Get("ok")));
                        return true;
                    }
                }
            }

            // Returns false when the ray hits nothing or no object in the chain has a popup.
            return false;
        }
    }
}
