namespace Talrora.GameStates.World.Buildings
{
	using System.Collections.Generic;
	using Core;
	using DataModel;
	using DataModel.Buildings;
	using UnityEngine;

	/// <summary>
	/// Extends BaseBuilding to include Train Station-specific behavior
	/// </summary>
	public class TrainStationBuilding : BaseBuilding
	{
		#region constants
		#endregion

		#region public variables
		#endregion

		#region private variables

		private BoxCollider trainTrestleCollider;

		private ParticleSystem[] particleSystems;

		private Dictionary<string, WorldTrainTrack> worldTrainTracks =
			new Dictionary<string, WorldTrainTrack>();

		private Dictionary<string, WorldTrain> worldTrains =
			new Dictionary<string, WorldTrain>();

		#endregion

		/// <summary>
		/// See <see cref="BaseBuilding.Init"/>
		/// </summary>
		/// <param name="model"></param>
		/// <param name="buildingType"></param>
		/// <param name="isNewBuilding"></param>
		public override void Init(BaseBuildingModel model, string buildingType, bool isNewBuilding)
		{
			base.Init(model, buildingType, isNewBuilding);

			// The trestle is found by object id, not under this building. EnableCollider expects
			// it to exist.
			trainTrestleCollider = ObjectIdManager
				.FindComponentByObjectId<BoxCollider>("train_trestle");

			// Passing true includes inactive children, so systems on disabled objects can still be
			// found by name.
			particleSystems = GetComponentsInChildren<ParticleSystem>(true);
		}

		/// <summary>
		/// Disposes of this train station building
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();

			foreach(WorldTrain train in worldTrains.Values)
			{
				train.Dispose();
			}

			foreach(WorldTrainTrack worldTrainTrack in worldTrainTracks.Values)
			{
				worldTrainTrack.Dispose();
			}

			// Clearing after disposal means a repeated Dispose won't dispose the same trains or
			// tracks twice.
			worldTrains.Clear();
			worldTrainTracks.Clear();
		}

		/// <summary>
		/// Enables/disables the train trestle collider
		/// </summary>
		/// <param name="enable">should enable the collider</param>
		public void EnableCollider(bool enable)
		{
			trainTrestleCollider.enabled = enable;
		}

		/// <summary>
		/// Plays the particle system with the given name, if it exists
		/// </summary>
		/// <param name="particleSystemName">name of the particle system</param>
		private void PlayParticleSystem(string particleSystemName)
		{
			ParticleSystem ps = GetParticleSystem(particleSystemName);

			if (ps != null)
			{
				ps.Play();
			}
		}

		/// <summary>
		/// Gets the ParticleSystem component that has the given name
		/// </summary>
		/// <returns>The particle system.</returns>
		/// <param name="particleSystemName">Particle system name.</param>
		private ParticleSystem GetParticleSystem(string particleSystemName)
		{
			// Linear scan by GameObject name. With duplicate names, the first in hierarchy order
			// wins.
			foreach (ParticleSystem ps in particleSystems)
			{
				if (ps.name == particleSystemName)
				{
					return ps;
				}
			}

			return null;
		}

		/// <summary>
		/// Offset written as comma-separated x,y,z values.
		/// </summary>
		protected override string GetRepairedStateArrowPositionOffset()
		{
			return "1,3.5,0";
		}
	}
}
