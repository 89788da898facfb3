using Talrora.Characters;
using Talrora.DataModel;

namespace Talrora.Command
{
    /// <summary>
    /// Sets a character's state (character-id, state), kept in the player's state; the character's animator follows it.
    /// </summary>
    public class SetCharacterStateCommand : BaseCharacterCommand
    {
        public override void Start()
        {
            characterId = gs.data.Data.Opt(data, CHARACTER_ID_KEY, (string)null);
            CharacterModel model = CharacterManager.GetCharacterModel(characterId);
            string state = gs.data.Data.Opt(data, STATE_KEY, (string)null);
            if (model == null || string.IsNullOrEmpty(state))
            {
                logger.Error("Cannot set character {0} to state {1}", characterId, state);
            }
            else
            {
                model.CharacterState = state;
            }

            Complete();
        }

        public override void AutoRun()
        {
            Start();
        }
    }
}
