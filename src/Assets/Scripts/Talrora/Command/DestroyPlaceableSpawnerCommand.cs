/*
 * Destroys the placeable spawner whose id is in command data through
 * PlaceableSpawnerManager.DestroySpawner. Start and AutoRun destroy and then complete;
 * AutoRunStatePatrol destroys and invokes completeCallback directly. A missing id is logged and
 * nothing is destroyed.
 */
using gs.data;
using Talrora.Managers;

namespace Talrora.Command {
    public class DestroyPlaceableSpawnerCommand : BaseCommand {
        private const string SPAWNER_ID = "spawner-id";

        public DestroyPlaceableSpawnerCommand() {
        }

        public override void Start() {
            DestroyPlaceableSpawnerImmediately();
            Complete();
        }

        private void DestroyPlaceableSpawnerImmediately() {
            string id = gs.data.Data.Opt<string>(data, SPAWNER_ID, null);
            if (string.IsNullOrEmpty(id)) {
                logger.Error("Missing spawner id");
                Complete();
                return;
            }
            // Destroy spawner
            PlaceableSpawnerManager.DestroySpawner(id);
        }

        public override void AutoRun() {
            Start();
        }

        public override void AutoRunStatePatrol() {
            DestroyPlaceableSpawnerImmediately();

            if (completeCallback != null) {
                completeCallback(this);
            }
        }
    }
}
