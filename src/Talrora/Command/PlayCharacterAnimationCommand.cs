/*
 * Plays a named animation on a character through PlayAnimation and completes from the end
 * callback. A missing character, an empty id or an animation the character lacks is logged and
 * completes at once.
 */
using Talrora.GameStates.World;

namespace Talrora.Command
{
    /// <summary>
    /// Plays an animation on a character (character-id, animation-id) and completes when it ends.
    /// </summary>
    public class PlayCharacterAnimationCommand : BaseCharacterCommand
    {
        public const string ANIMATION_ID_KEY = "animation-id";

        public override void Start()
        {
            Character character = GetCharacter();
            string animationId = gs.data.Data.Opt(data, ANIMATION_ID_KEY, (string)null);
            if (character == null || string.IsNullOrEmpty(animationId) || !character.HasAnimation(animationId))
            {
                logger.Error("Character {0} cannot play animation {1}", characterId, animationId);
                Complete();
                return;
            }

            character.PlayAnimation(animationId, true, OnAnimationEnd);
        }

        private void OnAnimationEnd(string animationName)
        {
            // The guard keeps a late end callback from completing the command twice.
            if (!completed)
            {
                Complete();
            }
        }
    }
}
