using Talrora.Managers;

namespace Talrora.Command
{
    /// <summary>
    /// Stops every camera following its target.
    /// </summary>
    public class CameraStopFollowCommand : BaseCommand
    {
        public override void Start()
        {
            CameraManager.UnFollowAllTargets();
            Complete();
        }
    }
}
