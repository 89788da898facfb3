namespace Talrora.GameStates.World.Buildings
{
	using UnityEngine;
	using Core;
	using Core.AssetManager;

	/// <summary>
	/// Class that represents a barrier places across a train track
	/// </summary>
	public class TrainTrackBarrierProxy : MonoBehaviour
	{
		#region constants

		public const string BARRIER_ASSET_ID = "TrainTrackBarrier";

		#endregion

		#region public variables
		#endregion

		#region private variables

		private TrainTrackBarrier barrier;

		private AssetLoadProxy assetLoadProxy;

		private WorldTrainTrack trainTrack;

		#endregion

		/// <summary>
		/// Initializes this barrier proxy
		/// </summary>
		/// <param name="trainTrack">train track this barrier belongs to</param>
		public void Init(WorldTrainTrack trainTrack)
		{
			this.trainTrack = trainTrack;
		}

		/// <summary>
		///Disposes this barrier proxy
		/// </summary>
		public void Dispose()
		{
			// The instance is destroyed before its asset is unloaded.
			DestroyBarrier();

			// Only unload when a load was started, and null the field so the callback check
			// rejects a late arrival.
			if (assetLoadProxy != null)
			{
				AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);
				assetLoadProxy = null;
			}
		}

		/// <summary>
		/// Creates the barrier
		/// </summary>
		public void CreateBarrier()
		{
			// Calling this again replaces the tracked load. The earlier load's callback is then
			// ignored by OnBarrierLoaded.
			assetLoadProxy = AssetManager
				.Instance
				.LoadAssetAsync(BARRIER_ASSET_ID, OnBarrierLoaded);
		}

		/// <summary>
		/// Destroys the barrier
		/// </summary>
		public void DestroyBarrier()
		{
			if (barrier != null)
			{
				Destroy(barrier.gameObject);
				barrier = null;
			}
		}

		/// <summary>
		/// Callback for when the barrier object has loaded
		/// </summary>
		/// <param name="assetLoadProxy">asset load proxy of the asset that loaded</param>
		private void OnBarrierLoaded(AssetLoadProxy assetLoadProxy)
		{
			// Ignores loads that were superseded or disposed, so a late callback never spawns a
			// barrier after Dispose.
			if (assetLoadProxy != this.assetLoadProxy)
			{
				return;
			}

			barrier = AssetManager
				.Instance
				.Instantiate<GameObject>(BARRIER_ASSET_ID)
				.GetComponent<TrainTrackBarrier>();

			// Passing false lays the barrier out in this proxy's local space.
			barrier.transform.SetParent(transform, false);

			barrier.ParentProxy = this;
		}

		#region getters/setters

		/// <summary>
		/// Gets the train track this barrier belongs to.
		/// </summary>
		/// <value>The train track.</value>
		public WorldTrainTrack TrainTrack
		{
			get
			{
				return trainTrack;
			}
		}

		#endregion
	}
}
