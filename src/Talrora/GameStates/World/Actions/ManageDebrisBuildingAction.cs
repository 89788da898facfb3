using Core;
using Talrora.GameStates.World.Buildings;

namespace Talrora.GameStates.World.Actions
{
	/// <summary>Opens the debris menu; once the clearer is used (or paid for) the debris is destroyed by DestroyDebrisAction.</summary>
	public class ManageDebrisBuildingAction : ManageBuildingAction
	{
		public override void OnEnter()
		{
			base.OnEnter();

			Owner.Container.ShowDebrisBuildingMenu(building as DebrisBuilding, building.Placeable.CachedTransform, OnDestroyDebris);
		}

		public override void OnExit()
		{
			base.OnExit();

			Owner.Container.HideDebrisBuildingMenu(false);
		}

		private void OnDestroyDebris()
		{
			HandleChangeAction(new DestroyDebrisAction(), new PropertyContainer("building", building));
		}
	}
}
