/*
 * Builds the storage menu's arguments from the tapped warehouse and shows the menu. Closing the
 * menu completes the action, and its upgrade button hands over to IncreaseStorageAction with the
 * building under "storageBuilding".
 */
using System.Collections.Generic;
using Core;
using Talrora.DataModel;
using Talrora.GameStates.World.Buildings;

namespace Talrora.GameStates.World.Actions
{
	/// <summary>Opens the storage menu of a warehouse (sell, trash, upgrade); closing the menu completes the action.</summary>
	public class ManageStorageBuildingAction : ManageBuildingAction
	{
		public override void OnEnter()
		{
			base.OnEnter();

			StorageBuilding storage = building as StorageBuilding;
			List<ItemDef.ItemType> itemTypes = new List<ItemDef.ItemType>();
			// A warehouse whose def stores "build-mat" lists building and upgrade materials; any
			// other store type lists goods.
			if (storage.Model.BuildingDef.StorageItemType == "build-mat")
			{
				itemTypes.Add(ItemDef.ItemType.BuildingMaterial);
				itemTypes.Add(ItemDef.ItemType.BuildingUpgradeMaterial);
			}
			else
			{
				itemTypes.Add(ItemDef.ItemType.Goods);
			}

			StorageBuildingMenu.ShowArguments showArgs = new StorageBuildingMenu.ShowArguments();
			showArgs.Building = storage;
			showArgs.UpgradeBuildingCallback = OnUpgradeBuilding;
			showArgs.CloseCallback = Complete;
			showArgs.ItemTypes = itemTypes;
			Owner.Container.ShowStorageBuildingMenu(showArgs);
		}

		public override void OnExit()
		{
			base.OnExit();

			StorageBuildingMenu menu = Owner.Container.StorageBuildingMenu;
			if (menu != null)
			{
				// Complete is taken off the menu's on-hidden callbacks before the menu is
				// disabled, so hiding it on exit does not call back into this action.
				menu.callbacksToCallOnHidden -= Complete;
				menu.DisableMenu();
			}
		}

		private void OnUpgradeBuilding(BaseBuilding storageBuilding)
		{
			HandleChangeAction(new IncreaseStorageAction(), new PropertyContainer("storageBuilding", storageBuilding));
		}
	}
}
