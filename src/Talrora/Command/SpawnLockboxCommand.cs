#region Using Definitions

using gs;
using UnityEngine;

using Core;
using Talrora.DataModel;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;

#endregion

namespace Talrora.Command
{
	/// <summary>
	/// A command for spawning a lockbox building at the location of a Debris Building.
	/// </summary>
	public class SpawnLockboxCommand : SpawnPlaceableCommand
	{
		private string lockboxId;
		private LockboxDef lockboxDef;
		protected static gs.log.Logger logger = gs.LoggerFactory.GetLogger<SpawnLockboxCommand>();

		#region BaseCommand Override

		public override void Start()
		{
			// The same "lockbox-id" key is also written as the placeable's instance data below, so
			// the two must match.
			lockboxId = gs.data.Data.Opt<string>(this.data, "lockbox-id", null);


			if(string.IsNullOrEmpty(lockboxId))
			{
				logger.Error("Missing lockbox id!");
				Complete();
				return;
			}

			// An id with no LockboxDef is refused before anything is spawned.
			lockboxDef = LockboxManager.GetLockboxDef(lockboxId);

			if(lockboxDef == null)
			{
				logger.Error("The lockbox with id '{0}' does not have a valid LockboxDef associated with it!", lockboxId);
				Complete();
				return;
			}

			if(this.DoSpawn())
			{
				if(this.placeable != null)
				{
					this.placeable.PlaceableModel.SetInstanceData<string>("lockbox-id", lockboxId);

					// There was some case where the placeable has already been created, which happens in the LockboxBuilding.Init, 
					// so we need to try creating the lockbox since we are setting its instance data after the init
					if(this.placeable.Building is LockboxBuilding)
					{
						(this.placeable.Building as LockboxBuilding).TryCreateLockbox();
					}
				}
			}
			Complete();
		}

		public override void AutoRun()
		{
			// Auto-running spawns exactly as Start does.
			Start();
		}

		#endregion
	}
}
