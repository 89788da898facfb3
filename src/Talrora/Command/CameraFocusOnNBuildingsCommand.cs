namespace Talrora.Command
{
    /// <summary>
    /// Aims the camera at the middle of several buildings (building-ids, comma separated).
    /// </summary>
    public class CameraFocusOnNBuildingsCommand : BaseCameraFocusCommand
    {
        public override void Start()
        {
            base.Start();

            if (!TryFocusOnTargets(GetBuildingTargets(SplitParamOnCommas(BUILDING_IDS_KEY)), distance, duration))
            {
                logger.Error("None of the buildings {0} were found", gs.data.Data.Opt(data, BUILDING_IDS_KEY, string.Empty));
                Complete();
                return;
            }

            CompleteAfterFocus();
        }
    }
}
