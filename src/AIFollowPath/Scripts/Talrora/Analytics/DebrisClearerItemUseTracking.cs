/*
 * Records an inventory item used on a building, passing the building definition's group id and id
 * to InventoryItemUseTracking.
 */
using Talrora.DataModel.Buildings;

namespace Talrora.Analytics
{
	public class DebrisClearerItemUseTracking : InventoryItemUseTracking
	{
		public DebrisClearerItemUseTracking(string itemId, int itemQuantity, BuildingDef buildingDef) 
			: base(itemId, itemQuantity, string.Empty, buildingDef.GroupId, buildingDef.Id) 
		{
		}
	}
}
