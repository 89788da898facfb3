/*
 * Keeps a registry of cutscenes by id and plays, pauses, resumes and stops them through that id.
 * Cutscenes are registered directly or loaded from assets. Before an async load, the
 * asset-to-cutscene id map and per-cutscene load callbacks are filled. OnCutscenesLoaded then
 * instantiates each asset, registers its Cutscene component and calls back. Completion callbacks
 * are stored per id so that stops can detach them. Dispose stops everything without completion
 * callbacks and unloads every load this controller started.
 */
using UnityEngine;
using CinemaDirector;
using System.Collections.Generic;
using Core.AssetManager;

namespace Talrora.Cutscenes
{
	public class CutsceneController : MonoBehaviour
	{
		/// <summary>
		/// When false, playing a cutscene first stops all registered ones without invoking their
		/// completion callbacks.
		/// </summary>
		public bool AllowSimultaneousCutscenes = true;

		private Dictionary<string, Cutscene> cutscenes = new Dictionary<string, Cutscene>(10);
		private Dictionary<string, string> cutsceneAssetIdsToCutsceneIds = new Dictionary<string, string>();
		private Dictionary<string, CutsceneHandler> cutsceneCompleteCallbacks = new Dictionary<string, CutsceneHandler>();
		private Dictionary<string, System.Action<string>> cutsceneLoadedCallbacks = new Dictionary<string, System.Action<string>>();
		private List<AssetLoadProxy> cutsceneLoadProxies = new List<AssetLoadProxy>();

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<Utils.DefaultLogger>();

		public void Init()
		{

		}

		public void Dispose()
		{
			StopCutscenes(false);

			for (int i = 0; i < cutsceneLoadProxies.Count; ++i)
			{
				AssetManager.Instance.UnloadAssets(cutsceneLoadProxies[i].LoadId);
			}
			cutsceneLoadProxies.Clear();
		}

		public void RegisterCutscene(string cutsceneId, Cutscene cutscene)
		{
			if (cutscene == null)
			{
				return;
			}

			if (string.IsNullOrEmpty(cutsceneId))
			{
				logger.Error("Cutscene Id is empty.");
				return;
			}

			// Registering an existing id replaces the earlier cutscene.
			cutscenes[cutsceneId] = cutscene;
		}

		public void LoadAndRegisterCutscene(string cutsceneId, string cutsceneAssetId, System.Action<string> loadCompleteCallback = null)
		{
			if (string.IsNullOrEmpty(cutsceneId))
			{
				logger.Error(string.Format("Cutscene Id for Cutscene asset Id {0} is empty.", cutsceneAssetId));
				return;
			}

			if (string.IsNullOrEmpty(cutsceneAssetId))
			{
				logger.Error(string.Format("Cutscene Asset Id for Cutscene Id {0} is empty.", cutsceneId));
				return;
			}

			AssetLoadProxy assetLoadProxy = AssetManager.Instance.LoadAssetAsync(cutsceneAssetId, OnCutscenesLoaded);

			if (assetLoadProxy == null)
			{
				logger.Error(string.Format("Failed to load cutscene \'{0}\' with asset id {1}", cutsceneId, cutsceneAssetId));
				return;
			}

			cutsceneLoadProxies.Add(assetLoadProxy);
			cutsceneAssetIdsToCutsceneIds[cutsceneAssetId] = cutsceneId;
			
			if (loadCompleteCallback != null)
			{
				cutsceneLoadedCallbacks[cutsceneId] = loadCompleteCallback;
			}
		}

		public void LoadAndRegisterCutscenes(System.Action<string> loadCompleteCallback, params string[] cutsceneData)
		{
			// An odd count cannot be split into id and asset pairs. In that case nothing is
			// loaded, and the callback runs once with null.
			if ((cutsceneData == null) || (cutsceneData.Length == 0) || ((cutsceneData.Length % 2) != 0))
			{
				if (loadCompleteCallback != null)
				{
					loadCompleteCallback(null);
				}
				return;
			}

			List<string> assetIds = new List<string>();
			string cutsceneId = string.Empty;
			string cutsceneAssetId = string.Empty;
			// Entries alternate id, then asset id. A pair is taken once both are non-empty, then
			// both are reset. For example, "intro","introAsset","outro","outroAsset" maps
			// introAsset to intro and outroAsset to outro, and both load in one request.
			for (int i = 0; i < cutsceneData.Length; ++i)
			{
				if ((i % 2) == 0)
				{
					cutsceneId = cutsceneData[i];
				}
				else
				{
					cutsceneAssetId = cutsceneData[i];
				}

				if(!string.IsNullOrEmpty(cutsceneId) && !string.IsNullOrEmpty(cutsceneAssetId))
				{
					if (loadCompleteCallback != null)
					{
						cutsceneLoadedCallbacks[cutsceneId] = loadCompleteCallback;
					}
					cutsceneAssetIdsToCutsceneIds[cutsceneAssetId] = cutsceneId;
					assetIds.Add(cutsceneAssetId);
					cutsceneId = cutsceneAssetId = string.Empty;
				}
			}

			AssetLoadProxy loadProxy = AssetManager.Instance.LoadAssetsAsync(assetIds, OnCutscenesLoaded);
			cutsceneLoadProxies.Add(loadProxy);
		}

		public void UnregisterCutscene(string cutsceneId)
		{
			if (cutscenes.ContainsKey(cutsceneId))
			{
				cutscenes.Remove(cutsceneId);
			}
		}

		private void OnCutscenesLoaded(AssetLoadProxy assetLoadProxy)
		{
			if (assetLoadProxy == null)
			{
				logger.Error("Cutscene failed to load. Asset Load Proxy is null.");
				return;
			}

			System.Action<string> cutsceneLoadedCallback = null;
			string loadedCutsceneId = string.Empty;
			// A key that is unmapped, fails to instantiate or lacks a Cutscene component is logged
			// and skipped, so the other keys still register.
			for (int i = 0; i < assetLoadProxy.AssetKeys.Count; ++i)
			{
				string assetKey = assetLoadProxy.AssetKeys[i];

				if (!cutsceneAssetIdsToCutsceneIds.ContainsKey(assetKey))
				{
					logger.Error(string.Format("Cutscene with asset id '{0}' was not mapped to a cutscene id.", assetKey));
					continue;
				}
				string cutsceneId = cutsceneAssetIdsToCutsceneIds[assetKey];
				
                GameObject cutsceneAsset = AssetManager.Instance.Instantiate<GameObject>(assetKey);
				if (cutsceneAsset == null)
				{
					logger.Error(string.Format("Cutscene GameObject with asset id '{0}' doesn't exist.", assetKey));
					continue;
				}

				Cutscene cutscene = cutsceneAsset.GetComponent<Cutscene>();
				if (cutscene == null)
				{
					logger.Error(string.Format("Cutscene GameObject with asset id '{0}' is missing the Cutscene component", assetKey));
					continue;
				}

				RegisterCutscene(cutsceneAssetIdsToCutsceneIds[assetKey], cutscene);

				// Only the first registered cutscene that has a stored callback is reported. A
				// batch load therefore calls back once, with that one id.
				if(cutsceneLoadedCallback == null && cutsceneLoadedCallbacks.ContainsKey(cutsceneId))
				{
					loadedCutsceneId = cutsceneId;
					cutsceneLoadedCallback = cutsceneLoadedCallbacks[cutsceneId];
				}
			}

			if (cutsceneLoadedCallback != null)
			{
				cutsceneLoadedCallback(loadedCutsceneId);
			}
		}

		public void PlayCutscene(string cutsceneId, CutsceneHandler completeCallback = null)
		{
			PlayCutscene(cutsceneId, 0.0f, completeCallback);
		}

		public void PlayCutscene(string cutsceneId, float startTime, CutsceneHandler completeCallback = null)
		{
			Cutscene cutscene;
			if(cutscenes.TryGetValue(cutsceneId, out cutscene))
			{
				if (!AllowSimultaneousCutscenes)
				{
					StopCutscenes(false);
				}

				if (completeCallback != null)
				{
					// Removing before adding keeps the same delegate from being attached twice
					// when a cutscene is replayed with it.
					cutscene.CutsceneFinished -= completeCallback;
					cutscene.CutsceneFinished += completeCallback;

					if(!cutsceneCompleteCallbacks.ContainsKey(cutsceneId))
					{
						cutsceneCompleteCallbacks.Add(cutsceneId, completeCallback);
					}
					else
					{
						cutsceneCompleteCallbacks[cutsceneId] = completeCallback;
					}
				}

				if(startTime > 0.0f)
				{
					// Start it for the needed duration
					cutscene.ScrubToTime(cutscene.Duration * startTime);
					cutscene.Pause();
				}

				cutscene.Play();
			}
			else if (completeCallback != null)
			{
				// An unknown id still calls the completion callback, with null sender and args, so
				// a caller waiting on it is not left hanging.
				completeCallback(null, null);
			}
		}

		public void PauseCutscene(string cutsceneId)
		{
			if (cutscenes.ContainsKey(cutsceneId))
			{
				cutscenes[cutsceneId].Pause();
			}
		}

		public void ResumeCutscene(string cutsceneId)
		{
			if (cutscenes.ContainsKey(cutsceneId))
			{
				cutscenes[cutsceneId].Play();
			}
		}

		public void StopCutscene(string cutsceneId, bool invokeCompleteCallback = true)
		{
			if (cutscenes.ContainsKey(cutsceneId))
			{
				// The stored callback is detached for an inactive cutscene and for a silent stop.
				// After a silent Stop it is reattached, so later plays still report completion.
				// For an inactive cutscene stopped normally it stays detached.
				if ((cutscenes[cutsceneId].State == Cutscene.CutsceneState.Inactive) ||
					(!invokeCompleteCallback))
				{
					if (cutsceneCompleteCallbacks.ContainsKey(cutsceneId))
					{
						cutscenes[cutsceneId].CutsceneFinished -= cutsceneCompleteCallbacks[cutsceneId];
					}
				}

				bool isLooping = cutscenes[cutsceneId].IsLooping;
				
				// Looping is switched off only for the Stop call, and the earlier flag is restored
				// for later plays.
				cutscenes[cutsceneId].IsLooping = false;
				cutscenes[cutsceneId].Stop();
				cutscenes[cutsceneId].IsLooping = isLooping;

				if (!invokeCompleteCallback)
				{
					if (cutsceneCompleteCallbacks.ContainsKey(cutsceneId))
					{
						cutscenes[cutsceneId].CutsceneFinished += cutsceneCompleteCallbacks[cutsceneId];
					}						
				}
			}
		}

		public void StopCutscenes(bool invokeCompleteCallback = true)
		{
			foreach (KeyValuePair<string, Cutscene> cutscene in cutscenes)
			{
				StopCutscene(cutscene.Key, invokeCompleteCallback);
			}
		}

		public bool IsCutsceneRegisteredAndValid(string cutsceneId)
		{
			if (!cutscenes.ContainsKey(cutsceneId))
			{
				return false;
			}
			
			// GetComponent shows Cutscene is a Unity component, so this also catches one destroyed
			// after it was registered.
			if(cutscenes[cutsceneId] == null)
			{
				return false;
			}
			
			return true;
		}
		
		public Cutscene.CutsceneState GetCutsceneState(string cutsceneId)
		{
			Cutscene cutscene;
			if(cutscenes.TryGetValue(cutsceneId, out cutscene))
			{
				// Unknown ids and destroyed cutscenes both read as Inactive.
				return cutscene != null ? cutscene.State : Cutscene.CutsceneState.Inactive;
			}

			return Cutscene.CutsceneState.Inactive;
		}

		public Cutscene GetCutscene(string cutsceneId)
		{
			Cutscene cutscene;
			cutscenes.TryGetValue(cutsceneId, out cutscene);
			// Returns null for an unknown id.
			return cutscene;
		}

	}
}
