using Talrora.GameStates.World;

namespace Talrora.Command
{
    /// <summary>
    /// Makes a character vanish in a poof (character-id).
    /// </summary>
    public class TeleportCharacterOutCommand : BaseCharacterCommand
    {
        public override void Start()
        {
            Character character = GetCharacter();
            if (character != null)
            {
                PlayPoof(character);
                character.gameObject.SetActive(false);
            }

            Complete();
        }
    }
}
