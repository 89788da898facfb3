/*
 * Opens the lockbox reveal menu for a lockbox placeable. Once the box is opened, it announces the
 * collection, ends the action and removes the placeable.
 */
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;

namespace Talrora.GameStates.World.Actions
{
	/// <summary>A tap on a lockbox placeable: the lockbox reveal menu grants its loot, then the placeable goes.</summary>
	public class ManageLockboxBuildingAction : ManageBuildingAction
	{
		public override void OnEnter()
		{
			base.OnEnter();

			LockboxBuilding lockboxBuilding = building as LockboxBuilding;
			// A building that is not a lockbox, or a lockbox without an id, has nothing to reveal,
			// so the action ends.
			if (lockboxBuilding == null || string.IsNullOrEmpty(lockboxBuilding.LockboxId))
			{
				Complete();
				return;
			}

			Owner.Container.ShowLockboxRevealMenu(lockboxBuilding.LockboxId, OnLockboxOpened, "lockboxbuilding", "Open", lockboxBuilding.Id);
		}

		public override void OnExit()
		{
			base.OnExit();

			Owner.Container.HideLockboxRevealMenu();
		}

		private void OnLockboxOpened()
		{
			// The collected event fires and the action completes before the placeable is removed
			// by this id.
			string placeableId = building.Placeable.Id;
			Core.GlobalEventDispatcher.DispatchEvent("LOCKBOX_BUILDING_COLLECTED", building);
			Complete();
			PlaceableManager.DestroyPlaceable(placeableId);
		}
	}
}
