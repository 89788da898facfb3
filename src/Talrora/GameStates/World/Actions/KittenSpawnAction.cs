/*
 * On entry, places the kitten at a random walkable position, then immediately changes to the
 * wander state.
 */
using Core;
using Talrora.Managers;
using UnityEngine;

namespace Talrora.GameStates.World.Actions {
    public class KittenSpawnAction : KittenBaseAction {
        public KittenSpawnAction() {
        }

        public override void OnEnter() {
            base.OnEnter();

            PositionRandomly();
            Owner.StateMachine.ChangeState(new KittenWanderAction(), null);
        }

        private void PositionRandomly() {
            Grid randomWalkableGrid = WorldManager.CurrentWorld.GetRandomWalkableGrid();
            // With no walkable grid, the kitten keeps its current position but still starts
            // wandering.
            if (randomWalkableGrid != null) {
                Owner.transform.position = randomWalkableGrid.GetRandomWalkablePosition();
            }
        }
    }
}
