using Talrora.GameStates.World;

namespace Talrora.Command
{
    /// <summary>
    /// Sets a character's animator action (character-id, trigger: the name after the "Action_" prefix).
    /// </summary>
    public class SetCharacterAnimTrigger : BaseCharacterCommand
    {
        public const string TRIGGER_KEY = "trigger";

        public override void Start()
        {
            Character character = GetCharacter();
            if (character != null)
            {
                character.SetAnimatorCharacterAction(gs.data.Data.Opt(data, TRIGGER_KEY, (string)null));
            }

            Complete();
        }
    }
}
