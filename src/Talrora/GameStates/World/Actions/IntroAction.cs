using Core;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using UnityEngine;

namespace Talrora.GameStates.World.Actions {
    public class IntroAction : BaseAction {
        /// <summary>
        /// Camera tween duration in seconds, also used as the delay before switching to IdleAction.
        /// </summary>
        private float time = 1f;

        public IntroAction() {
        }

        public override void OnEnter() {
            base.OnEnter();

            // Give the camera a breather to tween into place before anything else happens.
            WorldUI.Instance.ShowHud(true, false);
            WorldCamera.ActiveInstance.SetCameraDistance(WorldCamera.ActiveInstance.IntroEndDist, time, false, false);
            DelayedCallController.DelayCall(time, OnZoomComplete);
        }

        private void OnZoomComplete() {
            if (stateMachine.Owner == null) return; // the world was left meanwhile
            // Replaces this action instead of pushing, so the intro never resumes.
            stateMachine.ChangeState(new IdleAction(), null);
        }
    }
}
