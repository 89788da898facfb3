/*
 * Reads character-id and marker-id from the command data and stores the marker on the character's
 * model. A missing model or an empty marker id is logged and nothing is stored. The command
 * completes either way, and AutoRun calls the same Start, so the assignment is made on that path
 * as well.
 */
using Talrora.Characters;
using Talrora.DataModel;

namespace Talrora.Command
{
    /// <summary>
    /// Moves a character to a marker (character-id, marker-id); the marker is kept in the character's state.
    /// </summary>
    public class AssignCharacterToMarkerCommand : BaseCommand
    {
        public const string MARKER_ID_KEY = "marker-id";

        public override void Start()
        {
            string characterId = gs.data.Data.Opt(data, CHARACTER_ID_KEY, (string)null);
            string markerId = gs.data.Data.Opt(data, MARKER_ID_KEY, (string)null);
            CharacterModel model = CharacterManager.GetCharacterModel(characterId);

            if (model == null || string.IsNullOrEmpty(markerId))
            {
                logger.Error("Cannot assign character {0} to marker {1}", characterId, markerId);
            }
            else
            {
                model.MarkerId = markerId;
            }

            Complete();
        }

        public override void AutoRun()
        {
            Start();
        }
    }
}
