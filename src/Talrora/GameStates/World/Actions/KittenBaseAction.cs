/*
 * Common base for kitten states: a State whose Owner is a Kitten.
 */
using Core;

namespace Talrora.GameStates.World.Actions {

    public class KittenBaseAction : State<Kitten> {
        public KittenBaseAction() {
        }
    }
}
