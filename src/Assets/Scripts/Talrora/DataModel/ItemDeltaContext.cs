/*
 * Carries a fixed item amount change as DeltaValue and raises Applied when Apply is called; the
 * event starts with an empty handler.
 */
using System;
namespace Talrora.DataModel
{
    public class ItemDeltaContext : IContext, IDeltaContext
    {
        public event EventHandler Applied = (sender, e) => { };

        long amount;

        public ItemDeltaContext(long amount)
        {
            this.amount = amount;
        }

        public long DeltaValue
        {
            get
            {
                return amount;
            }
        }

        public void Apply()
        {
            Applied(this, EventArgs.Empty);
        }
    }
}
