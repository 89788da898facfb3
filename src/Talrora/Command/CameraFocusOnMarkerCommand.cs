using UnityEngine;

namespace Talrora.Command
{
    /// <summary>
    /// Aims the camera at a world marker (marker-id).
    /// </summary>
    public class CameraFocusOnMarkerCommand : BaseCameraFocusCommand
    {
        public override void Start()
        {
            base.Start();

            GameObject marker = GetMarkerObject();
            if (marker == null)
            {
                Complete();
                return;
            }

            FocusOnTarget(marker);
            CompleteAfterFocus();
        }
    }
}
