using Talrora.Managers;

namespace Talrora.Command
{
    /// <summary>
    /// Asks the customer relationship manager to check one of its triggers (trigger).
    /// </summary>
    public class CheckCRMTriggerCommand : BaseCommand
    {
        public const string TRIGGER_KEY = "trigger";

        public override void Start()
        {
            string trigger = gs.data.Data.Opt(data, TRIGGER_KEY, (string)null);
            if (string.IsNullOrEmpty(trigger))
            {
                logger.Error("Missing CRM trigger");
            }
            else
            {
                CustomerRelationshipManager.CheckTrigger(trigger);
            }

            Complete();
        }
    }
}
