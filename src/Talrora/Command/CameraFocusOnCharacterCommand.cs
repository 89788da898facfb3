/*
 * Aims the camera at the character from character-id and completes after the focus duration; when
 * GetCharacter finds none (it logs the error), the command completes at once.
 */
using Talrora.GameStates.World;

namespace Talrora.Command
{
    /// <summary>
    /// Aims the camera at a character (character-id).
    /// </summary>
    public class CameraFocusOnCharacterCommand : BaseCameraFocusCommand
    {
        public override void Start()
        {
            base.Start();

            Character character = GetCharacter();
            if (character == null)
            {
                Complete();
                return;
            }

            FocusOnTarget(character.gameObject);
            CompleteAfterFocus();
        }
    }
}
