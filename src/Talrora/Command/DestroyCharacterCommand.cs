using Talrora.Characters;

namespace Talrora.Command
{
    /// <summary>
    /// Removes a character (character-id) from the world and from the player's state.
    /// </summary>
    public class DestroyCharacterCommand : BaseCharacterCommand
    {
        public override void Start()
        {
            characterId = gs.data.Data.Opt(data, CHARACTER_ID_KEY, (string)null);
            CharacterManager.DestroyCharacter(characterId);
            Complete();
        }

        public override void AutoRun()
        {
            Start();
        }
    }
}
