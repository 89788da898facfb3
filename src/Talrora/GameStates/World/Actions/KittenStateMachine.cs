/*
 * State machine for kitten states, passing the owning Kitten to the base.
 */
using Core;

namespace Talrora.GameStates.World.Actions {
    public class KittenStateMachine : StateMachine<Kitten> {
        public KittenStateMachine(Kitten owner) : base(owner) {

        }
    }
}
