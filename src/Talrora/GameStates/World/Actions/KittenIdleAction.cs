/*
 * Kitten resting state. It plays the idle animation and schedules a switch to wandering after a
 * random 2 to 5 seconds. Suspend and OnExit cancel that pending call, and Resume plays the
 * animation again and reschedules it with a fresh random time.
 */
using Core;
using System;
using UnityEngine;

namespace Talrora.GameStates.World.Actions {
    public class KittenIdleAction : KittenBaseAction {
        private const string ANIM_IDLE = "idle";

        private const float MIN_IDLE_TIME = 2f;
        private const float MAX_IDLE_TIME = 5f;

        public KittenIdleAction() {
        }

        public override void OnEnter() {
            base.OnEnter();
            Owner.PlayAnimation(ANIM_IDLE);
            DelayedCallController.DelayCall(GetRandomIdleTime(), OnIdleTimeUp);
        }

        public override void OnExit() {
            // Cancelling matters: without it, the delayed call could change state after this state
            // is gone.
            DelayedCallController.CancelCall(OnIdleTimeUp);
        }

        public override void Suspend() {
            base.Suspend();
            DelayedCallController.CancelCall(OnIdleTimeUp);
        }

        public override void Resume() {
            Owner.PlayAnimation(ANIM_IDLE);
            DelayedCallController.DelayCall(GetRandomIdleTime(), OnIdleTimeUp);
        }

        private void OnIdleTimeUp() {
            // ChangeState replaces this state rather than pushing over it.
            Owner.StateMachine.ChangeState(new KittenWanderAction(), null);
        }

        private float GetRandomIdleTime() {
            // Unity's float Random.Range can return any value from 2 to 5 seconds.
            return UnityEngine.Random.Range(MIN_IDLE_TIME, MAX_IDLE_TIME);
        }
    }
}
