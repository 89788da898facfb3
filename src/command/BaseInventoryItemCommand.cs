using gs;
using gs.data;
using gs.log;
using Talrora.DataModel;
using Talrora.Managers;

namespace Talrora.Command
{
    /// <summary>
    /// Common logic for commands which work on an inventory item.
    /// Ensures correct reading/validation of item-related data fields.
    /// </summary>
    public class BaseInventoryItemCommand : BaseCommand
    {
        protected const string ITEM_ID_KEY        = "item-id";
        protected const string ITEM_QUANTITY_KEY  = "item-quantity";

        protected static readonly Logger logger = LoggerFactory.GetLogger<BaseInventoryItemCommand>();

        protected string  itemId;
        protected ItemDef itemDef;
        protected int     itemQuantity;

        /// <inheritdoc cref="BaseCommand.Start"/>
        public override void Start()
        {
            // Start leaves itemDef set only when it returns without completing. Subclasses check
            // completed after base.Start() before they use itemDef.
            itemId = gs.data.Data.Opt(data, ITEM_ID_KEY, (string)null);
            if (string.IsNullOrEmpty(itemId))
            {
                logger.Error("Missing item id!");
                Complete();
                return;
            }

            itemDef = ItemManager.GetItemDef(itemId);
            if (itemDef == null)
            {
                logger.Error("Could not load item def with id '{0}'!", itemId);
                Complete();
                return;
            }

            // A missing quantity defaults to 0. After the clamp below, itemQuantity is always 0 or
            // more, which lets subclasses cast it to uint.
            itemQuantity = gs.data.Data.Opt(data, ITEM_QUANTITY_KEY, 0);
            // If quantity is specified as negative, clamp it to 0; no reason to try and give or consume a negative amount.
            if (itemQuantity < 0)
            {
                itemQuantity = 0;
            }
        }

        /// <inheritdoc cref="BaseCommand.AutoRun"/>
        public override void AutoRun()
        {
            Start();
        }
    }
}
