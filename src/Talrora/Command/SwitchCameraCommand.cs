namespace Talrora.Command
{
    /// <summary>
    /// Switches the active camera (switch-to-camera), and back to return-to-camera after duration when both are given.
    /// </summary>
    public class SwitchCameraCommand : BaseCameraFocusCommand
    {
        public override void Start()
        {
            base.Start();
            CompleteAfterFocus();
        }
    }
}
