using gs;
using gs.data;
using Talrora.Managers;
using System.Collections.Generic;

namespace Talrora.Command
{
    /// <summary>
    /// A command to show or begin the train tutorial, depending on if the tutorial's train has been unlocked or not.
    /// data = {"required-good-id":"good_2", "required-good-count":10}
    /// </summary>
    public class UnlockTrainCommand : BaseCommand
    {
        #region Consts

        private const string GOOD_KEY = "required-good-id";
        private const string GOOD_COUNT_KEY = "required-good-count";
        
        #endregion

        // Instance members.
        //---------------------------------------
        #region Private members

        private string goodId;
        private int goodCount;

        #endregion

        // Constructors.
        //---------------------------------------
        #region Constructors

        public UnlockTrainCommand()
        { }
        #endregion

        // Overrides.
        //---------------------------------------
        #region Overrides

        public override void Start()
        {
            // An existing train_1 means the tutorial order is still outstanding, so no second one
            // is made.
            if (UntimedOrdersManager.GetTrainModel("train_1") != null)   //if there is already a tutorial order, that means it hasnt been finished refunded, yet (or ever started), in which case this command does nothing
            {
                Complete();
                return;
            }

            CreateTrainModel();
            Complete();
        }

        /// <summary>
        /// Same outcome as Start: the train is created only if absent, and the command always
        /// completes.
        /// </summary>
        public override void AutoRun()
        {
            if (UntimedOrdersManager.GetTrainModel("train_1") == null)
            {
                CreateTrainModel();
            }
            Complete();
        }

        private void CreateTrainModel()
        {
            // Defaults are fetched first; command data overrides only the good id and count,
            // written under the same key names.
            var orderRequirementAndReward = UntimedOrdersManager.GetSingleOrderRequirementsAndRewardData();

            if (data.ContainsKey(GOOD_KEY))
                orderRequirementAndReward[GOOD_KEY] = gs.data.Data.Get<string>(data, GOOD_KEY);

            if (data.ContainsKey(GOOD_COUNT_KEY))
                orderRequirementAndReward[GOOD_COUNT_KEY] = gs.data.Data.Get<int>(data, GOOD_COUNT_KEY);

            // The order list always holds exactly one requirement and reward entry.
            UntimedOrdersManager.CreateTrainModel("train_1", true, new List<Dictionary<string, object>> { orderRequirementAndReward } ); 
        }

        #endregion
    }
}
