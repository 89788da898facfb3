using System.Collections.Generic;
using System.Linq;
using Core.AssetManager;
using Talrora.DataModel;
using Talrora.GameStates.World.Buildings;
using UnityEngine;

namespace Talrora.Managers
{
	/// <summary>
	/// The trains of the loaded world: each train def gets a track of the world (in name order); an unlocked
	/// train (one with a model) is spawned from the "WorldTrain" asset on its track, a locked one bars its track.
	/// </summary>
	public class WorldTrainsManager
	{
		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<WorldTrainsManager>();
		private static WorldTrainsManager instance;

		public static WorldTrainsManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new WorldTrainsManager();
				}
				return instance;
			}
		}

		private Dictionary<string, WorldTrain> worldTrains = new Dictionary<string, WorldTrain>();
		private Dictionary<string, WorldTrainTrack> worldTrainTracks = new Dictionary<string, WorldTrainTrack>();

		public Dictionary<string, WorldTrain> WorldTrains
		{
			get { return worldTrains; }
		}

		public void Init()
		{
			Dispose();

			List<string> trainIds = UntimedOrdersManager.GetTrainDefs().Select(def => def.Id).OrderBy(id => id).ToList();
			List<WorldTrainTrack> tracks = Object.FindObjectsOfType<WorldTrainTrack>().OrderBy(track => track.name).ToList();
			for (int i = 0; i < trainIds.Count && i < tracks.Count; i++)
			{
				tracks[i].Init(trainIds[i]);
				worldTrainTracks.Add(trainIds[i], tracks[i]);
				if (UntimedOrdersManager.GetTrainModel(trainIds[i]) != null)
				{
					SpawnTrain(trainIds[i], false);
				}
				else
				{
					tracks[i].Locked = true;
				}
			}
		}

		/// <summary>The train on the world; a train whose model has just been created is spawned now.</summary>
		public WorldTrain GetTrain(string id)
		{
			WorldTrain train;
			if (worldTrains.TryGetValue(id, out train) && train != null)
			{
				return train;
			}
			return UntimedOrdersManager.GetTrainModel(id) != null ? SpawnTrain(id, true) : null;
		}

		public void Dispose()
		{
			foreach (WorldTrain train in worldTrains.Values.Where(train => train != null))
			{
				train.Dispose();
				Object.Destroy(train.gameObject);
			}
			worldTrains.Clear();
			foreach (WorldTrainTrack track in worldTrainTracks.Values.Where(track => track != null))
			{
				track.Dispose();
			}
			worldTrainTracks.Clear();
		}

		private WorldTrain SpawnTrain(string id, bool newTrain)
		{
			WorldTrainTrack track;
			if (!worldTrainTracks.TryGetValue(id, out track) || track == null)
			{
				logger.Error("No track for train '{0}'.", id);
				return null;
			}
			GameObject trainObj = AssetManager.Instance.Instantiate<GameObject>(WorldTrain.ASSET_ID);
			WorldTrain train = trainObj != null ? trainObj.GetComponent<WorldTrain>() : null;
			if (train == null)
			{
				logger.Error("Unable to spawn train '{0}' from asset '{1}'.", id, WorldTrain.ASSET_ID);
				return null;
			}
			track.Locked = false;
			trainObj.transform.SetParent(track.TrainAttachPoint != null ? track.TrainAttachPoint : track.transform, false);
			worldTrains[id] = train;
			train.Init(UntimedOrdersManager.GetTrainModel(id), newTrain);
			return train;
		}
	}
}
