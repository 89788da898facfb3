/*
 * Plays the idle animation on entry; nothing in this state moves it to another state.
 */
using Core;

namespace Talrora.GameStates.World.Actions {
    public class KittenClickedAction : KittenBaseAction {
        private const string ANIM_IDLE = "idle";

        public KittenClickedAction() {
        }

        public override void OnEnter() {
            base.OnEnter();
            Owner.PlayAnimation(ANIM_IDLE);
        }
    }
}
