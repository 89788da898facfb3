using System;
using System.Collections.Generic;
using Core;
using gs;
using gs.data;
using gs.log;
using gs.quest;
using Talrora.Characters;
using Talrora.DataModel;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.Utils;

namespace Talrora.Command
{
    /// <summary>
    /// Gets kappy to move to the train, rides him with it, and then plays the 'stuck' animation.  Upon completion, the train will play the looping
    /// 'kappy stuck' animation.
    /// </summary>
    public class PutKappyOnTrainCommand : BaseCommand
    {
        private const string GOOD_KEY       = "required-good-id";
        private const string GOOD_COUNT_KEY = "required-good-count";

        public const String KAPPY_TRAIN_MARKER_ID = "kappy_train_marker";
        public const String KAPPY_STUCK_ANIMATION = "q7_stuck_idle";
        public const String TRAIN_LOOP_ANIMATION  = "kappy_stuck_loop";

	    /// <summary>
	    /// Handles the start operation.
	    /// </summary>
        public override void Start()
        {
            // The train model is created only when absent. Later runs reuse it and ignore the good
            // overrides in the data.
            if (UntimedOrdersManager.GetTrainModel("train_1") == null)
            {
                CreateTrainModel();
            }
            
            // The WorldTrain can still be missing even after the model exists; that case is
            // treated as an error.
            WorldTrain train = WorldTrainsManager.Instance.GetTrain("train_1");
            if (train == null)
            {
                logger.Error("Train 1 model is created but the train is null");
                Complete();
                return;
            }

            Character kappy = CharacterManager.GetCharacter("kappy");
            if (kappy == null)
            {
                logger.Error("Kappy doesn't exist. Ensure he is created before calling this command");
                Complete();
                return;
            }

            Marker kappyMarker = train.GetMarker( KAPPY_TRAIN_MARKER_ID );

            if (kappyMarker == null)
            {
                logger.Error("No marker on the train to attach kappy to.");
                Complete();
                return;
            }

            // The model's marker id is set alongside the move so both refer to the train marker.
            kappy.CharacterModel.MarkerId = KAPPY_TRAIN_MARKER_ID;
            
            kappy.MoveToMarker(kappyMarker);

            kappy.PlayAnimation(KAPPY_STUCK_ANIMATION);
            
            // PlaceTrainOffScreenCommand waits for this animation name before switching the train
            // to its offscreen idle.
            train.PlayAnimation(TRAIN_LOOP_ANIMATION);

            // Set the crate off of the train
            train.TrainCars[0].Crate.gameObject.SetActive(false);

            // Completes right away; the kappy and train animations keep playing after the command
            // ends.
            Complete();
        }

	    /// <summary>
	    /// Called when an auto-run is necessary.  This is dev-tools code.
	    /// </summary>
        public override void AutoRun()
        {
            Start();
        }

	    /// <summary>
	    /// Called when this command is finished.
	    /// </summary>
        public override void Complete()
        {
            base.Complete();
        }

        /// <summary>
        /// Builds a single order from the default requirement and reward data, with optional
        /// overrides from the command data.
        /// </summary>
        private void CreateTrainModel()
        {
            // Order data are loaded here
            Dictionary<string, object> trainOrderRequirementsAndRewardData =
                UntimedOrdersManager.GetSingleOrderRequirementsAndRewardData();
            
            // Override the required good and its count if they are given in the data
            if ( data.ContainsKey( GOOD_KEY ) )
            {
                // This only runs when the key is present, which is why Get is used here instead of
                // Opt.
                trainOrderRequirementsAndRewardData[ "requiredGoodId" ] = gs.data.Data.Get<string>(data, GOOD_KEY);
            }
            
            if ( data.ContainsKey( GOOD_COUNT_KEY ) )
            {
                // The value is read as an int, e.g. required-good-count 5 replaces the default
                // count with 5.
                trainOrderRequirementsAndRewardData[ "requiredGoodCount" ] = gs.data.Data.Get<int>(data, GOOD_COUNT_KEY);
            }
            
            // Create the train model with the order requirements and reward data
            UntimedOrdersManager.CreateTrainModel("train_1", true, new List<Dictionary<string, object>>()
            {
                trainOrderRequirementsAndRewardData
            });
        }
    }
}
