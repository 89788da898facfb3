/*
 * Reads the character id from the command data and asks CharacterManager to create that character,
 * completing when its load callback fires, or at once when no character comes back.
 */
using Talrora.Characters;
using Talrora.GameStates.World;

namespace Talrora.Command
{
    /// <summary>
    /// Creates a character in the world (character-id) and completes once it is loaded.
    /// </summary>
    public class CreateCharacterCommand : BaseCharacterCommand
    {
        public override void Start()
        {
            characterId = gs.data.Data.Opt(data, CHARACTER_ID_KEY, (string)null);
            // An empty or missing id skips the manager call, so character stays null and the error
            // path below completes the command.
            Character character = string.IsNullOrEmpty(characterId) ? null : CharacterManager.CreateCharacter(characterId, OnCharacterLoaded);
            if (character == null)
            {
                logger.Error("Unable to create character {0}", characterId);
                Complete();
            }
        }

        public override void AutoRun()
        {
            Start();
        }

        private void OnCharacterLoaded(string loadedCharacterId)
        {
            if (!completed)
            {
                Complete();
            }
        }
    }
}
