/*
 * Shows a character again with a poof effect, optionally moving it to a new marker first, and
 * completes at once whether or not the character exists.
 */
using Talrora.GameStates.World;

namespace Talrora.Command
{
    /// <summary>
    /// Makes a character appear in a poof (character-id), at marker-id when given.
    /// </summary>
    public class TeleportCharacterInCommand : BaseCharacterCommand
    {
        public const string MARKER_ID_KEY = "marker-id";

        public override void Start()
        {
            Character character = GetCharacter();
            if (character != null)
            {
                string markerId = gs.data.Data.Opt(data, MARKER_ID_KEY, (string)null);
                if (!string.IsNullOrEmpty(markerId))
                {
                    // Only a non-empty marker id overwrites the model's MarkerId; otherwise the
                    // current marker stays.
                    character.CharacterModel.MarkerId = markerId;
                }

                character.gameObject.SetActive(true);
                // The scale is set to one, whatever it was when the character was hidden.
                character.transform.localScale = UnityEngine.Vector3.one;
                PlayPoof(character);
            }

            Complete();
        }
    }
}
