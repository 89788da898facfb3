/*
 * Attaches a lockbox object to a building. LockboxManager creates it from an id stored in the
 * placeable's instance data, and it is parented under the building's ExtraPrefabs node.
 */
using UnityEngine;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.Managers;
using Talrora.Analytics;
using Talrora.Tracking;

namespace Talrora.GameStates.World.Buildings
{
	public class LockboxBuilding : BaseBuilding
	{
		public const string LOCKBOX_ID_KEY = "lockbox-id";
		public const string EXTRA_PREFABS_PATH = "Meshes/Mesh/ExtraPrefabs";

		protected static gs.log.Logger logger = gs.LoggerFactory.GetLogger<LockboxBuilding>();

		private Lockbox lockbox;

		public override void Init(BaseBuildingModel model, string buildingType, bool isNewBuilding)
		{
			base.Init(model, buildingType, isNewBuilding);

			TryCreateLockbox();
		}

		public bool TryCreateLockbox()
		{
			// Repeated calls keep the existing lockbox and report success.
			if(lockbox != null)
			{
				return true;
			}

			lockbox = LockboxManager.CreateLockbox(LockboxId);

			if(lockbox != null)
			{
				Transform mesh = CachedTransform.FindChild(EXTRA_PREFABS_PATH);
				// Passing false keeps the lockbox's local position, rotation and scale, so it sits
				// relative to the ExtraPrefabs node.
				lockbox.CachedTransform.SetParent(mesh, false);
				return true;
			}
			else
			{
				// On failure the lockbox stays null, so a later call tries again.
				logger.Warn("There was an issue creating a lockbox with id '{0}'!", LockboxId);
			}
			return false;
		}

		// PROPERTIES
		public string LockboxId
		{
			get
			{
				string lockboxId = string.Empty;
				placeable.PlaceableModel.TryGetInstanceData(LOCKBOX_ID_KEY, out lockboxId);
				return lockboxId;
			}
		}

		public Lockbox Lockbox
		{
			get { return lockbox; }
		}
	}
}
