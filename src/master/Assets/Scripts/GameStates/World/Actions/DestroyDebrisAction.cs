/*
 * Clears a debris building when the action is entered. It marks the building destroyed, disables
 * its collider and shadows, moves its characters out, takes the building off its grid and starts a
 * clear animation. It then calls Complete at once. That clear animation ends either through a
 * callback from doobrisController or through the Animator's destroy state exiting, which arrives
 * as a global ANIMATOR_STATE_EXITED event. Both routes end in OnDebrisClearComplete, which
 * destroys the placeable, refreshes the grid graph over its area and dispatches
 * DEBRIS_CLEARED_EVENT.
 */
using Talrora.Events;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using System.Linq;
using UnityEngine;

namespace Talrora.GameStates.World.Actions
{
    public class DestroyDebrisAction : BaseAction, Core.IEventHandler
    {
        /// <summary>
        /// Animator state name that OnAnimationStateExit compares against the exiting state.
        /// </summary>
        private const string ANIMATOR_DESTROY_STATE = "destroy";

        protected DebrisBuilding building;

        public override void OnEnter()
        {
            base.OnEnter();

            building = stateData.Get<DebrisBuilding>("building");

            building.IsDestroyed = true;

            if (building.BoxCollider != null)
            {
                building.BoxCollider.enabled = false;
            }
            foreach (LostPolygon.SwiftShadows.SwiftShadow shadow in building.GetComponentsInChildren<LostPolygon.SwiftShadows.SwiftShadow>())
            {
                shadow.UnregisterShadow();
                shadow.gameObject.SetActive(false);
            }

            // ToArray snapshots the characters before any are reparented. worldPositionStays true
            // keeps them where they stand once the debris object is gone.
            foreach (Character character in building.GetComponentsInChildren<Character>(true).ToArray())
            {
                character.transform.SetParent(building.transform.parent, true);
            }

            Placeable placeable = building.Placeable;
            if (placeable.ParentGrid != null)
            {
                placeable.ParentGrid.RemovePlaceable(placeable);
            }
            // Without doobrisController, the Animator path is used: the subscription is made
            // before the animation is triggered, so its exit event cannot be missed.
            if (building.doobrisController == null)
            {
                Core.GlobalEventDispatcher.Subscribe("ANIMATOR_STATE_EXITED", this);
                building.Placeable.SetAnimatorPlaceableAction("Destroy");
            }
            else
            {
                building.doobrisController.PlayClear(OnDebrisClearComplete);
            }

            // Completes immediately, so the final cleanup runs later from whichever animation
            // callback fires.
            Complete();
        }

        public override void HandleEvent(string eventType, object eventData)
        {
            if (eventType == "ANIMATOR_STATE_EXITED")
            {
                AnimationStateEventArgs args = (AnimationStateEventArgs)eventData;
                OnAnimationStateExit(args.Animator, args.AnimatorStateInfo, args.LayerIndex);
            }

            // Forwarding keeps the base handling of PRODUCTION_GOOD_COLLECTED.
            base.HandleEvent(eventType, eventData);
        }

        private void OnAnimationStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // The event is global, so only the destroy state of this building's own Animator ends
            // the clear. The unsubscribe stops later exits from running the cleanup again.
            if (stateInfo.IsName(ANIMATOR_DESTROY_STATE) && animator.GetComponentInParent<BaseBuilding>() == building)
            {
                Core.GlobalEventDispatcher.Unsubscribe("ANIMATOR_STATE_EXITED", this);

                OnDebrisClearComplete();
            }
        }

        private void OnDebrisClearComplete()
        {
            // Cell and mesh bounds are read before the placeable is destroyed, so the grid graph
            // can be rebuilt over the area it covered.
            Placeable placeable = building.Placeable;
            Grid parentGrid = placeable.ParentGrid;
            Rect cellBounds = placeable.CellBounds;
            Bounds bounds = placeable.MeshBounds;

            PlaceableManager.DestroyPlaceable(placeable.Id);
            parentGrid.UpdateGridGraph(cellBounds, bounds);
            Core.GlobalEventDispatcher.DispatchEvent("DEBRIS_CLEARED_EVENT", building);
        }
    }
}
