/*
 * On entry, snaps the camera to the intro start distance, aimed at a specific building looked up
 * by id, or at the world origin when that building is missing; the action never completes itself.
 */
using Core;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using UnityEngine;

namespace Talrora.GameStates.World.Actions {
    public class IntroPrepAction : BaseAction {

        public IntroPrepAction() {
        }

        public override void OnEnter() {
            base.OnEnter();
            // A duration of zero makes the camera jump rather than tween.
            TryLookAtFrannysFarm(0f);
        }

        private void TryLookAtFrannysFarm(float duration) {
            Vector3 lookAt = Vector3.zero;

            BaseBuilding frannysFarm = BuildingManager.GetBuilding("frannysfarm");
            if (frannysFarm != null) {
                lookAt = frannysFarm.gameObject.transform.position;
            }

            WorldCamera.ActiveInstance.FocusOnTarget(lookAt, WorldCamera.ActiveInstance.IntroStartDist, duration);
        }
    }
}
