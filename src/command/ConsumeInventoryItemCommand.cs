/*
 * Consumes a quantity of one item named in the command data, after the base Start has read and
 * checked the item id, definition and quantity. Currency items are consumed through the player
 * model, and all other item types through the inventory manager.
 */
using gs;
using gs.log;
using Talrora.DataModel;
using Talrora.Managers;

namespace Talrora.Command
{
    /// <summary>
    /// Command to consume an quantity of a specific inventory item.
    /// </summary>
    public class ConsumeInventoryItemCommand : BaseInventoryItemCommand
    {
        protected static readonly Logger logger = LoggerFactory.GetLogger<ConsumeInventoryItemCommand>();

        /// <inheritdoc cref="BaseInventoryItemCommand.Start"/>
        public override void Start()
        {
            base.Start();
            // The base Start completes the command when the item id is missing or no item def is
            // found, so stop here in that case, because itemDef would be null.
            if (completed) return;

            if (itemDef.Type == ItemDef.ItemType.Currency)
            {
                // Currency items must be consumed a different way
                if (PlayerModel.Instance.CurrencyConsume(itemDef.Id, itemQuantity) == null)
                {
                    logger.Error("Could not consume currency type with id '{0}'!", itemDef.Id);
                }
            }
            else if (!InventoryManager.TryConsumeInventoryItem(itemDef.Type, itemDef.Id, (uint)itemQuantity))
            {
                logger.Error("Could not consume inventory item with id '{0}'!", itemDef.Id);
            }

            // The command completes whether or not the consume worked, and a failure is only
            // logged.
            Complete();
        }

        /// <inheritdoc cref="BaseInventoryItemCommand.AutoRun"/>
        public override void AutoRun()
        {
            Start();
        }
    }
}
