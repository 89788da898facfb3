/*
 * Adds the command's item quantity to the inventory and applies the returned delta; the command
 * completes even when the add fails.
 */
using Talrora.DataModel;
using Talrora.Managers;

namespace Talrora.Command
{
    /// <summary>
    /// Gives the player a quantity of an inventory item (item-id, item-quantity).
    /// </summary>
    public class AddInventoryItemCommand : BaseInventoryItemCommand
    {
        public override void Start()
        {
            base.Start();
            // If base.Start already completed the command, stop here so Complete isn't called
            // twice.
            if (completed)
            {
                return;
            }

            IDeltaContext delta = InventoryManager.AddInventoryItem(itemDef.Id, itemQuantity);
            if (delta == null)
            {
                logger.Error("Could not add inventory item with id '{0}'!", itemDef.Id);
            }
            else
            {
                delta.Apply();
            }

            Complete();
        }
    }
}
