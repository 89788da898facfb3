/*
 * Checks whether the region named in stateData may be unlocked and either shows the unlock menu or
 * floats a message at the region's sign. The player level requirement is checked first, then the
 * region's unlock dependency, then whether unlocks are allowed at all; if they are not, the action
 * completes without showing anything. The message paths complete at once, and the menu path
 * completes when its close callback runs.
 */
namespace Talrora.GameStates.World.Actions
{
	using System.Collections.Generic;
	using Talrora.DataModel;
	using Talrora.Managers;
	using Talrora.Utils;
	
	public class UnlockRegionAction : BaseAction
	{
		public const string REGION_ID_KEY = "regionid";
		
		private const string BARK_TECH_REGION_DEPENDENCY_LOCKED_LOC_ID = "bark-tech-region-locked-{0}";
		
		RegionDef regionDef;
		
		public UnlockRegionAction() : base()
		{
		}

		public override void OnEnter()
		{		
			base.OnEnter();
			
			string regionId = stateData.Get<string>(REGION_ID_KEY);
			this.regionDef = RegionManager.GetRegionDef(regionId);

			if (PlayerModel.Instance.Level < this.regionDef.AccountLevelRequirement)
			{
				var locParams = new Dictionary<string, string>()
					{ { "{LEVEL_REQ}", this.regionDef.AccountLevelRequirement.ToString() } };
				string message = LocalizationUtils.Get("region-must-be-level", locParams);
				this.ShowRegionInvalidAction(regionId, message);
			}
			else if ( ! RegionManager.IsRegionUnlockDependencyMet(regionId))
			{
				// The localization id is built from the region id, so region "north" gives
				// "bark-tech-region-locked-north".
				string locId = string.Format(BARK_TECH_REGION_DEPENDENCY_LOCKED_LOC_ID, regionId);
				this.ShowRegionInvalidAction(regionId, LocalizationUtils.Get(locId));
			}
			else if (RegionManager.UnlocksAllowed)
			{
				WorldUI.Instance.ShowRegionUnlockMenu(regionId, CloseMenu);
			}
			else
			{
				Complete();
			}
		}
		
		public override void OnExit()
		{
			base.OnExit();
			
			// Dropped on exit so the definition is not held once the action has ended.
			this.regionDef = null;
		}

		private void ShowRegionInvalidAction(string regionId, string message)
		{
			// The message is anchored at the region's sign position in the world.
			InvalidActionParams invalidActionParams = new InvalidActionParams
			{	
				Type			= InvalidActionType.RegionLocked,
				WorldAnchor		= RegionManager.GetSignPosition(regionId),
				FloatingText	= message
			};
			
			WorldUI.Instance.InvalidActionManager.ShowInvalidAction(invalidActionParams);
			
			Complete();
		}
		
		private void CloseMenu()
		{
			WorldUI.Instance.HideRegionUnlockMenu();
			Complete();
		}
	}
}
