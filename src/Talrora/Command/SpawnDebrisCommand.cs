#region Using Definitions


using Core;
using Talrora.DataModel;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.Tracking;

#endregion

namespace Talrora.Command
{
	/// <summary>
	/// A command for spawning a Debris Building with loot in the world. This command is meant to be used either in quests
	/// or the world story commands to create debris for the user to either remove via the SPOT process, or via watching ads.
	/// </summary>
	public class SpawnDebrisCommand : SpawnPlaceableCommand
	{
		private const string LOOT_TABLE_ID_KEY = "loot-table-id";

		private string lootTableId;
		protected static gs.log.Logger logger = gs.LoggerFactory.GetLogger<SpawnDebrisCommand>();

		#region BaseCommand Override

		public override void Start()
		{
			// Without a loot table id nothing is spawned.
			lootTableId = gs.data.Data.Opt<string>(this.data, LOOT_TABLE_ID_KEY, null);

			if(string.IsNullOrEmpty(lootTableId))
			{
				logger.Error("Missing loot table id");
				Complete();
				return;
			}

			// The loot table is attached only when the spawn succeeded and produced a placeable.
			if(this.DoSpawn())
			{
				if(this.placeable != null)
				{
					this.placeable.PlaceableModel.SetInstanceData<string>("debrisclearloot", lootTableId);

					// There was some case where the placeable has already been created with its icon set, which happens in the DebrisBuilding.Init, 
					// so we need to go update the debris icon since we are setting its instance data after the init
					if(this.placeable.Building is DebrisBuilding)
					{
						(this.placeable.Building as DebrisBuilding).UpdateDoobrisIcon();
					}
				}
			}
			Complete();
		}

		public override void AutoRun()
		{
			// Auto-running spawns exactly as Start does, including the collected-loot check.
			Start();
		}

		/// <summary>
		/// We override DoSpawn in order to make sure that a particular DebrisBuilding can only be built once if it
		/// has any tracked pops on it.
		/// </summary>
		protected override bool DoSpawn()
		{
			// Check if the user has already collected loot from a certain DebrisBuilding, and stop spawn loot if so
			string overrideBuildingId = gs.data.Data.Opt<string>(this.data, OVERRIDE_BUILDING_ID, null);
			// The collected-loot check applies only when an override building id is given;
			// otherwise the base spawn always runs.
			if(!string.IsNullOrEmpty(overrideBuildingId) &&
			   ActionTracker.GetTrackCount(ActionTracker.ConstructPath("debrislootcollected", overrideBuildingId)) > 0)
			{
				logger.Info("User already collected loot for DebrisBuilding with id '{0}'.", overrideBuildingId);
				// Returning false skips the loot setup, but Start still completes.
				return false;
			}

			return base.DoSpawn();
		}

		#endregion
	}
}
