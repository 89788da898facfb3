/*
 * Creates a placeable spawner from command data: it reads a spawner definition id and a spawner
 * id, checks through PlaceableSpawnerManager that the definition exists, then asks the manager to
 * create the spawner. Every path, including each missing or invalid input, ends in Complete so the
 * chain moves on; AutoRun performs the same steps.
 */
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.Utils;

namespace Talrora.Command {
    public class CreatePlaceableSpawnerCommand : BaseCommand {
        private const string SPAWNER_DEF_ID = "spawner-def-id";
        private const string SPAWNER_ID = "spawner-id";

        public CreatePlaceableSpawnerCommand() {
        }

        public override void Start() {
            string spawnerDefId = gs.data.Data.Opt<string>(data, SPAWNER_DEF_ID, null);
            if (string.IsNullOrEmpty(spawnerDefId)) {
                logger.Error("Missing spawner def id");
                Complete();
                return;
            }

            string id = gs.data.Data.Opt<string>(data, SPAWNER_ID, null);
            if (string.IsNullOrEmpty(id)) {
                logger.Error("Missing spawner id");
                Complete();
                return;
            }

            // Looked up only to validate; CreateSpawner is passed the def id string, not this
            // object.
            PlaceableSpawnerDef placeableSpawnerDef = PlaceableSpawnerManager.GetSpawnerDef(spawnerDefId);
            if (placeableSpawnerDef == null) {
                logger.Error("Invalid spawner def {0}", spawnerDefId);
                Complete();
                return;
            }

            PlaceableSpawnerManager.CreateSpawner(spawnerDefId, id);
            Complete();
        }

        public override void AutoRun() {
            Start();
        }
    }
}
