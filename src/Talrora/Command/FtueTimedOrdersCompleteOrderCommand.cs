using Core;

namespace Talrora.Command
{
    /// <summary>
    /// FTUE step: waits for the player to complete a timed order (its reward granted), with the optional dialog.
    /// </summary>
    public class FtueTimedOrdersCompleteOrderCommand : FtueArrowAndDialogBaseCommand, IEventHandler
    {
        private const string TIMED_ORDER_REWARD_GRANTED_EVENT = "TIMED_ORDER_REWARD_GRANTED";

        public override void Start()
        {
            base.Start();
            GlobalEventDispatcher.Subscribe(TIMED_ORDER_REWARD_GRANTED_EVENT, this, true);
            CreateNarrativeDialog();
        }

        public void HandleEvent(string eventType, object eventData)
        {
            if (eventType == TIMED_ORDER_REWARD_GRANTED_EVENT && !completed)
            {
                Complete();
            }
        }

        public override void Complete()
        {
            GlobalEventDispatcher.Unsubscribe(TIMED_ORDER_REWARD_GRANTED_EVENT, this);
            base.Complete();
        }
    }
}
