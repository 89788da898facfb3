/*
 * Describes one change to a currency balance (type, subtype, old value and new value) and raises
 * Applied when Apply is called. CurrencyType lists the two currency names and the icon name for
 * each.
 */
using System;

namespace Talrora.DataModel
{
    public class CurrencyDeltaContext : IContext, IDeltaContext
    {
        public event EventHandler Applied = (sender, e) => { };

        public CurrencyDeltaContext (string currencyType, string currencySubtype, int oldValue, int newValue)
        {
            CurrencyType = currencyType;
            CurrencySubtype = currencySubtype;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public string CurrencyType
        {
            get;
            private set;
        }

        public string CurrencySubtype
        {
            get;
            private set;
        }

        public int OldValue
        {
            get;
            private set;
        }

        public int NewValue
        {
            get;
            private set;
        }

        public long DeltaValue
        {
            get
            {
                // Both values are widened to long before subtracting, so the difference cannot
                // overflow int. Going from int.MinValue to int.MaxValue gives 4294967295.
                return (long) NewValue - (long) OldValue;
            }
        }

        public void Apply ()
        {
            Applied(this, EventArgs.Empty);
        }
    }

    public static class CurrencyType
    {
        public const string Premium = "premium";
        public const string Soft = "soft";

        /// <summary>
        /// Holds both constants in declaration order, Premium first.
        /// </summary>
        public readonly static string[] CurrencyTypes = new string[]
        {
            Premium,
            Soft
        };

        public static class CurrencyIconName
        {
            public const string Premium = "Gem";
            public const string Soft = "Coin";
        }
    }
}
