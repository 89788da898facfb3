using Talrora.GameStates.World;

namespace Talrora.Command
{
    /// <summary>
    /// Makes the camera follow a character (character-id) until CAMERA_STOP_FOLLOW.
    /// </summary>
    public class CameraFollowCharacterCommand : BaseCameraFocusCommand
    {
        public override void Start()
        {
            base.Start();

            Character character = GetCharacter();
            if (character != null)
            {
                FollowTarget(character.gameObject);
            }

            CompleteAfterFocus();
        }
    }
}
