using Talrora.GameStates.World.Buildings;
using Talrora.Managers;

namespace Talrora.Command
{
    /// <summary>
    /// Plays the 'offscreen' animation on the train once kappy says he's stuck or once kappy has been rescued.
    /// </summary>
    public class PlaceTrainOffScreenCommand : BaseCommand
    {
        public const string TRAIN_OFFSCREEN_IDLE_ANIMATION = "idle_offscreen";

        private WorldTrain train;

	    /// <summary>
	    /// Handles the start operation.
	    /// </summary>
        public override void Start()
        {
            train = WorldTrainsManager.Instance.GetTrain("train_1");
            // A missing train is skipped without an error, and the command still completes.
            if (train != null)
            {
                // Don't wait for the animation to complete if in the replay
                if (!IsReplay)
                    train.AnimationCompleteEvent += OnTrainAnimationComplete;
                else
                    train.PlayAnimation(TRAIN_OFFSCREEN_IDLE_ANIMATION);
            }
            
            // Completes immediately even outside replay. The handler stays on the train and plays
            // the idle animation later on its own.
            Complete();
        }

	    /// <summary>
	    /// Called when the train's offscreen animation is complete.
	    /// </summary>
	    /// <param name="animationName">Animation name.</param>
        private void OnTrainAnimationComplete( System.String animationName )
        {
            // Avoid the animation complete call if the train plays an animation other than 'kappy stuck'
            if ( animationName != PutKappyOnTrainCommand.TRAIN_LOOP_ANIMATION )
                return;
            
            // Detaches only on the matching loop animation, so unrelated animations leave the
            // handler attached.
            train.AnimationCompleteEvent -= OnTrainAnimationComplete;

            train.PlayAnimation(TRAIN_OFFSCREEN_IDLE_ANIMATION);
        }
    }
}
