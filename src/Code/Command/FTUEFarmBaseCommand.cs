/*
 * Acts as the shared base for farm tutorial commands. Start runs CacheData, which by default reads
 * the building id from the command data and resolves it through BuildingManager to a FarmBuilding.
 * Any failure logs an error and goes through FailedComplete, which sets failedToInit before
 * calling Complete, so subclasses check that flag after base setup. Complete also restores the
 * action's colliders when an action is attached.
 */
using System;
using Core;
using gs;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;

namespace Talrora.Command
{
	public class FtueFarmBaseCommand : BaseCommand, IDisposable, IEventHandler
	{
		protected string farmId;
		protected FarmBuilding farmBuilding;
		public bool failedToInit;
		
		private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<FtueFarmBaseCommand>();
		
		public override void Start()
		{
			CacheData();
		}

		protected virtual void CacheData()
		{
			CacheFarmBuilding();
		}
		
		public override void Complete()
		{
			base.Complete();

			if (action != null)
			{
				action.ReturnCollidersToPreviousState();	
			}
		}
		
		protected void CacheFarmBuilding()
		{
			farmId = gs.data.Data.Opt<string>(Data, BUILDING_ID_KEY);
			
			if (String.IsNullOrEmpty(farmId))
			{
				logger.Error ("The building-id was null!");
				FailedComplete();
				return;
			}
			
			BaseBuilding building = BuildingManager.GetBuilding (farmId);
			
			if (building != null && building is FarmBuilding)
			{
				farmBuilding = building as FarmBuilding;
			}
			else
			{
				logger.Error ("The farm with id '{0}' was null or was not a farm!", farmId);
				FailedComplete();
				return;
			}
		}
		
		public virtual void FailedComplete()
		{
			// Set before Complete runs, so Complete overrides and code that runs after CacheData
			// can tell the step failed.
			failedToInit = true;
			Complete();
		}
		
		public virtual void HandleEvent (string eventType, object eventData) {}
		public virtual void Dispose() {}
	}
}
