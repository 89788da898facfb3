using System;
using Talrora.Characters;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;

namespace Talrora.Command
{
    /// <summary>
    /// Commands kappy to make the train move to the holding station.  Additionally, triggers the progressive animations that finish the rescue.
    /// </summary>
    public class GetKappyOffTrainCommand : BaseCommand
    {
        public const String KAPPY_RESCUE_ANIMATION       = "q7_rescue";
        public const String KAPPY_RESCUE_ANIMATION_EVENT = "kappy_rescue";
        public const String KAPPY_ID                     = "kappy";

        private WorldTrain train;
        private Character kappy;
        private float origTrainTweenTime;

	    /// <summary>
	    /// Handles the start operation.
	    /// </summary>
        public override void Start()
        {
            // This command does not create "train_1". PutKappyOnTrainCommand creates its model
            // when missing, so that command must run first.
            train = WorldTrainsManager.Instance.GetTrain("train_1");
            if (train == null)
            {
                logger.Error("Train 1 is null");
                Complete();
                return;
            }

            kappy = CharacterManager.GetCharacter(KAPPY_ID);
            if (kappy == null)
            {
                logger.Error("Kappy doesn't exist. Ensure he is created before calling this command");
                Complete();
                return;
            }

            // Cut in half the amount of time it takes for the train to get to the holding station
            origTrainTweenTime = train.TrainTweenTime;
            // Only the request sent below uses the halved time, e.g. 4 becomes 2. The original
            // value is restored right after the request is sent.
            train.TrainTweenTime /= 2;

            // The command stays open after Start returns. It completes only from
            // OnKappyRescueComplete or from an outside Complete call.
            train.AnimationEventTriggeredEvent += OnTrainAnimationEventTriggered;

            // Tell the train to move off screen to the damaged station which will play the next train animation
            train.SendRequestTrainToStation();

            // Reset the tween time for the realtime train command gameplay
            train.TrainTweenTime = origTrainTweenTime;
        }

	    /// <summary>
	    /// Removes subscriptions to the train and kappy.  Intended to be used if the quest is terminated from the outside.
	    /// (Dev tools)
	    /// </summary>
        public override void Complete()
        {
            // Removing a handler that was never added has no effect on a C# event, so this works
            // whether Start got as far as subscribing or not.
            base.Complete();

            if (train != null)
            {
                train.AnimationEventTriggeredEvent -= OnTrainAnimationEventTriggered;
            }

            if (kappy != null)
            {
                kappy.AnimationCompleteEvent -= OnKappyRescueComplete;
            }
        }

	    /// <summary>
	    /// Called when the train triggers an animation event.
	    /// </summary>
	    /// <param name="eventName">Animation event name.</param>
        private void OnTrainAnimationEventTriggered(string eventName)
        {
            // Other train animation events are ignored, and this handler stays attached for the
            // next one.
            if (eventName != KAPPY_RESCUE_ANIMATION_EVENT)
            {
                return;
            }

            kappy.PlayAnimation(KAPPY_RESCUE_ANIMATION);

            // OnKappyRescueComplete is attached only once the rescue event arrives. Complete
            // detaches it again.
            kappy.AnimationCompleteEvent += OnKappyRescueComplete;
        }

	    /// <summary>
	    /// Called when Kappy completes his rescue animation.
	    /// </summary>
	    /// <param name="animationName">Animation name.</param>
        private void OnKappyRescueComplete(String animationName)
        {
            // Train is damaged with crate fallen off, so activate it to start the next part of the quest
            train.TrainCars[0].Crate.gameObject.SetActive(true);

            // Completing here detaches both the train and kappy handlers through the override
            // above.
            Complete();
        }
    }
}
