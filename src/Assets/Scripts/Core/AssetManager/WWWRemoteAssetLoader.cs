using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using gs.log;
using UnityEngine.Networking;

namespace Core.AssetManager
{
	/// <summary>
	/// Downloads bundles from cdnRoot with at most MAX_CONCURRENT_LOADS downloads in flight.
	/// Pending requests are tracked per bundle id. A bundle is unloaded once no asset request and
	/// no bundle request refers to it any more.
	/// </summary>
	public class WWWRemoteAssetLoader : BaseRemoteAssetLoader
	{
		/// <summary>
		/// currentLoadCount rises when ProcessBundleQueue starts a download. It falls in
		/// OnBundleLoadSuccess or OnBundleLoadFailure.
		/// </summary>
		private const int MAX_CONCURRENT_LOADS = 5;

		private string cdnRoot = string.Empty;
		private int currentLoadCount;
		/// <summary>
		/// An id with no entry reads as unloaded.
		/// </summary>
		private Dictionary<string, AssetBundleStateInfo> assetBundleStateMap;

		/// <summary>
		/// Asset requests are listed under their main bundle id only. Bundle requests are listed
		/// under every id they registered, dependencies included.
		/// </summary>
		private Dictionary<string, List<RemoteAssetRequest>> bundleIdToRemoteAssetRequestMap;
		private Dictionary<string, List<RemoteBundleRequest>> bundleIdToRemoteBundleRequestMap;
		private Dictionary<string, AssetBundle> loadedAssetBundleMap;

		/// <summary>
		/// May hold ids whose state has moved on since they were queued. ProcessBundleQueue skips
		/// those.
		/// </summary>
		private Queue<string> assetBundleLoadQueue;

		public WWWRemoteAssetLoader(string cdnRoot)
		{
			assetBundleStateMap = new Dictionary<string, AssetBundleStateInfo>();
			bundleIdToRemoteAssetRequestMap = new Dictionary<string, List<RemoteAssetRequest>>();
			bundleIdToRemoteBundleRequestMap = new Dictionary<string, List<RemoteBundleRequest>>();
			loadedAssetBundleMap = new Dictionary<string, AssetBundle>();
			assetBundleLoadQueue = new Queue<string>();

			this.cdnRoot = cdnRoot;
		}

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<WWWRemoteAssetLoader>();

		/// <summary>
		/// Clears all tracking and resets the concurrency counter and CDN root.
		/// </summary>
		public override void Dispose()
		{
			assetBundleStateMap.Clear();
			bundleIdToRemoteAssetRequestMap.Clear();
			bundleIdToRemoteBundleRequestMap.Clear();

			loadedAssetBundleMap.Clear();
			assetBundleLoadQueue.Clear();
			currentLoadCount = 0;
			cdnRoot = string.Empty;
		}

		public override RemoteAssetRequest LoadAssetFromAssetBundleAsync(AssetVO assetVO)
		{
			//create the asset and bundle requests and track them
			RemoteAssetRequest assetRequest = new RemoteAssetRequest();
			// Tracked under the main bundle id, so completion can find that bundle and release it
			// afterwards.
			assetRequest.SetAssetToLoadFromBundle(assetVO.AssetName, assetVO.BundleId);
			TrackRemoteAssetRequest(assetRequest);

			RemoteBundleRequest bundleRequest = new RemoteBundleRequest();

			//get all neccesary dependency bundle ids to enqueue (do not request loading of parent bundle at this stage)
			List<string> bundleDependencies = AssetManager.Instance.AssetManifestVO.GetDLCFileDependencies(assetVO.BundleId);
			bundleRequest.RegisterAssetBundleToLoad(assetVO.BundleId);
			if(bundleDependencies != null && bundleDependencies.Count > 0)
			{
				bundleRequest.RegisterAssetBundlesToLoad(bundleDependencies);
			}

			// Tracking happens before the completion check, so these ids count as referenced from
			// this point on.
			TrackRemoteBundleRequest(bundleRequest);

			//check to see if the bundle has already loaded (by a previous asset load request)
			bool bundleAlreadyLoaded = IsRemoteBundleRequestComplete(bundleRequest);
			//If the bundle and it's dependencies are already loaded, then complete the requests
			if (bundleAlreadyLoaded)
			{
				// Even with everything loaded, completion runs in coroutines. The request is
				// returned before it is done.
				MonoBehaviourProxy.Instance.StartCoroutine(CompleteRequests(new List<RemoteAssetRequest> { assetRequest }, new List<RemoteBundleRequest> { bundleRequest }));
			}
			else
			{
				//otherwise, we need to queue the bundles (both dependency bundles and root bundle) to load
				TryQueueBundle(assetVO.BundleId, bundleDependencies);
				// Each call starts its own queue pass. A pass stops when the queue is empty or the
				// cap is reached.
				MonoBehaviourProxy.Instance.StartCoroutine(ProcessBundleQueue());
			}
			return assetRequest;
		}

		public override RemoteAssetManifestRequest LoadAssetManifest(string filename)
		{
			RemoteAssetManifestRequest assetRequest = new RemoteAssetManifestRequest(filename);
			MonoBehaviourProxy.Instance.StartCoroutine(LoadAssetManifestInternal(assetRequest));
			return assetRequest;
		}
		/// <summary>
		/// Loads all the AssetBundles (do not instantiate objects) defined in bundleIds. Also loads any required dependencies.
		/// </summary>
		/// <returns>The asset bundles async.</returns>
		/// <param name="bundleIds">Bundle identifiers.</param>
		public override RemoteBundleRequest PreloadAssetBundlesAsync(List<string> bundleIds)
		{
			RemoteBundleRequest bundleRequest = new RemoteBundleRequest();
			// bundleIds must not be null. Ids shared between entries are registered once.
			foreach(string bundleId in bundleIds)
			{
				//Get a collection of the immediate dependency bundle ids for the requested bundle
				List<string> bundleDependencies = AssetManager.Instance.AssetManifestVO.GetDLCFileDependencies(bundleId);

				//register the parent bundle id to load
				bundleRequest.RegisterAssetBundleToLoad(bundleId);

				//register the bundle id's of the dependencies to load
				if(bundleDependencies != null && bundleDependencies.Count > 0)
				{
					bundleRequest.RegisterAssetBundlesToLoad(bundleDependencies);
				}

			}

			//track the bundle request to make sure we only try to load them once
			TrackRemoteBundleRequest(bundleRequest);

			//check to see if the bundle(s) and it's dependencies have already loaded (from a previous bundle load request)
			bool bundlesAlreadyLoaded = IsRemoteBundleRequestComplete(bundleRequest);

			if (bundlesAlreadyLoaded)
			{
				//if all bundles are already loaded, then complete the requests with no extra load request needed
				MonoBehaviourProxy.Instance.StartCoroutine(CompleteRemoteBundleRequest (bundleRequest));
			}
			else
			{

				// Dependencies are looked up again per id because only the merged set was kept in
				// the request.
				foreach(string bundleId in bundleIds)
				{
					//if not, try to queue the bundles (both dependency bundles and main bundle)
					List<string> bundleDependencies = AssetManager.Instance.AssetManifestVO.GetDLCFileDependencies(bundleId);
					TryQueueBundle(bundleId, bundleDependencies);
				}
				MonoBehaviourProxy.Instance.StartCoroutine(ProcessBundleQueue());
			}
			return bundleRequest;
		}

		/// <summary>
		/// Expects the main bundle to still be in loadedAssetBundleMap when this runs.
		/// </summary>
		protected override IEnumerator CompleteRemoteAssetRequest(RemoteAssetRequest remoteAssetRequest)
		{
			//get the throwaway asset bundle that was loaded just to instantiate the actual asset in the request
			AssetBundle mainAssetBundle = FindAssetBundle(remoteAssetRequest.MainAssetBundleId);

			//load the actual asset contained in the asset bundle
			AssetBundleRequest assetBundleRequest = mainAssetBundle.LoadAssetAsync(remoteAssetRequest.AssetName);
			yield return assetBundleRequest;
			//save the actual packaged asset into the asset request
			remoteAssetRequest.asset = assetBundleRequest.asset;

			//untrack the asset request since it's completed
			List<RemoteAssetRequest> assetRequests;
			// Bookkeeping happens after the asset is extracted, so the bundle is never released
			// while LoadAssetAsync is still running.
			if (bundleIdToRemoteAssetRequestMap.TryGetValue(remoteAssetRequest.MainAssetBundleId, out assetRequests))
			{
				assetRequests.Remove(remoteAssetRequest);

				if (assetRequests.Count == 0)
				{
					List<RemoteBundleRequest> bundleRequests;

					//if there are no bundle requests (to load the more than one bundles in a group request), then
					//it is safe to unload the asset bundle since it has been instantiated now
					if(!bundleIdToRemoteBundleRequestMap.TryGetValue(remoteAssetRequest.MainAssetBundleId, out bundleRequests) || bundleRequests == null || bundleRequests.Count == 0)
					{
						TryUnloadBundle(remoteAssetRequest.MainAssetBundleId);
					}

					bundleIdToRemoteAssetRequestMap.Remove(remoteAssetRequest.MainAssetBundleId);
				}
			}

			// Complete comes last, so waiters resume with the tracking maps already updated.
			remoteAssetRequest.Complete();
		}

		protected override IEnumerator CompleteRemoteBundleRequest(RemoteBundleRequest bundleRequest)
		{
			// Drops this request from every id it registered. An id with no bundle request and no
			// asset request left is unloaded.
			foreach (string bundleId in bundleRequest.AssetBundleIds.Keys)
			{
				//untrack the bundle request if it exists since it's completed
				List<RemoteBundleRequest> bundleRequests;
				if (bundleIdToRemoteBundleRequestMap.TryGetValue(bundleId, out bundleRequests))
				{
					bundleRequests.Remove(bundleRequest);

					if (bundleRequests.Count == 0)
					{
						List<RemoteAssetRequest> assetRequests;

						//if there are no asset requests (from a previous asset bundle request), then
						//it is safe to unload the asset bundle since it has not instantiated an asset yet
						if(!bundleIdToRemoteAssetRequestMap.TryGetValue(bundleId, out assetRequests) || assetRequests == null || assetRequests.Count == 0)
						{
							TryUnloadBundle(bundleId);
						}

						bundleIdToRemoteBundleRequestMap.Remove(bundleId);
					}
				}
			}

			bundleRequest.Complete();
			yield break;
		}

		/// <summary>
		/// Only untracks the request. Unloading is left to the caller.
		/// </summary>
		private void FailRemoteAssetRequest(RemoteAssetRequest assetRequest, string error = null)
		{

			List<RemoteAssetRequest> assetRequests;
			if (bundleIdToRemoteAssetRequestMap.TryGetValue(assetRequest.MainAssetBundleId, out assetRequests))
			{
				assetRequests.Remove(assetRequest);

				if (assetRequests.Count == 0)
				{
					bundleIdToRemoteAssetRequestMap.Remove(assetRequest.MainAssetBundleId);
				}
			}

			assetRequest.Fail(error);
		}

		private void FailRemoteBundleRequest(RemoteBundleRequest bundleRequest, string error = null)
		{
			foreach (string bundleId in bundleRequest.AssetBundleIds.Keys)
			{
				//untrack the bundle request if it exists since it's failed
				List<RemoteBundleRequest> bundleRequests;
				if (bundleIdToRemoteBundleRequestMap.TryGetValue(bundleId, out bundleRequests))
				{
					bundleRequests.Remove(bundleRequest);

					if (bundleRequests.Count == 0)
					{
						bundleIdToRemoteBundleRequestMap.Remove(bundleId);
					}
				}
			}

			bundleRequest.Fail(error);
		}

		private IEnumerator LoadAssetManifestInternal(RemoteAssetManifestRequest manifestRequest)
		{
			string uri = System.IO.Path.Combine(cdnRoot, manifestRequest.Filename);

			using (WWW www = new WWW(uri))
			{
				yield return www;

				if (IsError(www))
				{
					// The URI is added to the error so the failing path shows up in logs.
					manifestRequest.Fail(string.Format("{0} [path: {1}]", www.error, uri));
				}
				else
				{
					manifestRequest.Data = www.text;
					manifestRequest.Complete();
				}
			}
		}

		private void TrackRemoteAssetRequest(RemoteAssetRequest remoteAssetRequest)
		{
			List<RemoteAssetRequest> assetRequestList;
			if (!bundleIdToRemoteAssetRequestMap.TryGetValue(remoteAssetRequest.MainAssetBundleId, out assetRequestList))
			{
				assetRequestList = new List<RemoteAssetRequest>();
				bundleIdToRemoteAssetRequestMap.Add(remoteAssetRequest.MainAssetBundleId, assetRequestList);
			}

			assetRequestList.Add(remoteAssetRequest);
		}

		private void TrackRemoteBundleRequest(RemoteBundleRequest remoteBundleRequest)
		{
			foreach(string bundleId in remoteBundleRequest.AssetBundleIds.Keys)
			{
				List<RemoteBundleRequest> bundleRequestList;
				if (!bundleIdToRemoteBundleRequestMap.TryGetValue(bundleId, out bundleRequestList))
				{
					bundleRequestList = new List<RemoteBundleRequest>();
					bundleIdToRemoteBundleRequestMap.Add(bundleId, bundleRequestList);
				}

				bundleRequestList.Add(remoteBundleRequest);
			}
		}

		/// <summary>
		/// With onlyCompletedRequests, only requests whose registered ids are all loaded are kept.
		/// A new list is returned so callers can complete or fail requests, which edits the tracked
		/// list, while iterating.
		/// </summary>
		private List<RemoteBundleRequest> GetBundleRequestsByBundleId(string bundleId, bool onlyCompletedRequests = false)
		{
			List<RemoteBundleRequest> retVal = new List<RemoteBundleRequest>();

			List<RemoteBundleRequest> bundleRequests;
			if (bundleIdToRemoteBundleRequestMap.TryGetValue(bundleId, out bundleRequests))
			{
				for (int i = 0; i < bundleRequests.Count; i++)
				{
					RemoteBundleRequest bundleRequest = bundleRequests[i];
					if(!onlyCompletedRequests || (onlyCompletedRequests && IsRemoteBundleRequestComplete(bundleRequest)))
					{
						retVal.Add(bundleRequest);
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// Returns a copy for the same reason: failing a request removes it from the tracked list.
		/// </summary>
		private List<RemoteAssetRequest> GetAssetRequestsByBundleId(string bundleId)
		{
			List<RemoteAssetRequest> retVal = new List<RemoteAssetRequest>();
			List<RemoteAssetRequest> assetRequests;
			if (bundleIdToRemoteAssetRequestMap.TryGetValue(bundleId, out assetRequests))
			{
				for (int i = 0; i < assetRequests.Count; i++)
				{
					RemoteAssetRequest assetRequest = assetRequests[i];
					retVal.Add(assetRequest);
				}
			}

			return retVal;
		}

		/// <summary>
		/// Queue the bundleId to load
		/// bundleDependencies will need to be loaded first
		/// </summary>
		/// <param name="bundleId">Bundle identifier.</param>
		/// <param name="bundleDependencies">Dependency bundle identifiers.</param>
		private void TryQueueBundle(string bundleId, List<string> bundleDependencies)
		{
			if(bundleDependencies != null && bundleDependencies.Count > 0)
			{
				foreach (string bundleDependencyId in bundleDependencies)
				{
					//if the dependency bundle hasn't already been loaded, then queue it to load
					if (BundleUnloaded(bundleDependencyId))
					{
						QueueBundleToLoad(bundleDependencyId);
					}
				}
			}

			//if the root bundle hasn't already been loaded, then queue it to load
			if (BundleUnloaded(bundleId))
			{
				QueueBundleToLoad(bundleId);
			}
		}

		private void QueueBundleToLoad(string bundleId)
		{
			assetBundleLoadQueue.Enqueue(bundleId);
			// Marking the id queued right away stops another request from enqueuing it again while
			// it waits or downloads.
			SetBundleState(bundleId, AssetBundleState.QueuedToLoad);
		}

		/// <summary>
		/// Never yields except to finish, so each pass runs to completion inside StartCoroutine.
		/// Several passes share currentLoadCount, so the total in flight stays within the cap.
		/// </summary>
		private IEnumerator ProcessBundleQueue()
		{
			//We only allow MAX_CONCURRENT_LOADS loads to be in progress at one time
			while (currentLoadCount < MAX_CONCURRENT_LOADS)
			{
				if(assetBundleLoadQueue.Count == 0)
				{
					//nothing left to process, so break out of the coroutine loop
					yield break;
				}

				string bundleId = assetBundleLoadQueue.Dequeue();
				// The state stays QueuedToLoad during the download and becomes Loaded only on
				// success.
				if (BundleQueuedToLoad(bundleId))
				{
					currentLoadCount++;

					MonoBehaviourProxy.Instance.StartCoroutine(LoadAssetBundle(bundleId));
				}
			}
		}

		private IEnumerator LoadAssetBundle(string bundleId)
		{
			// The id must be present in DLCMap.
			DLCFileVO bundleVO = AssetManager.Instance.AssetManifestVO.DLCMap[bundleId];

			string uri = System.IO.Path.Combine(cdnRoot, bundleVO.UrlName);

			// Version 0 with the manifest CRC. A CRC of 0 makes Unity skip the content check.
			using (WWW www = WWW.LoadFromCacheOrDownload(uri, 0, GetBundleCrc(bundleVO)))
			{
				yield return www;

				if (IsError(www))
				{
					OnBundleLoadFailure(bundleId, string.Format("{0} [path: {1}]", www.error, uri));
				}
				else
				{
					AssetBundle assetBundle = www.assetBundle;

					if (loadedAssetBundleMap.ContainsKey(bundleId))
					{
						//Ideally, asset bundles with new file assets on the server should have a new GUID in manifest which increments the 'Version' part of file path
						logger.Error("Replacing AssetBundle '{0}' which was already loaded!", bundleId);
					}

					loadedAssetBundleMap[bundleId] = assetBundle;

					// Set to Loaded before OnBundleLoadSuccess, so its completeness checks count
					// this bundle.
					SetBundleState(bundleId, AssetBundleState.Loaded);
					OnBundleLoadSuccess(bundleId);
				}
			}
		}

		/// <summary>
		/// Accepts only plain unsigned decimal digits. For example "12345" gives 12345, while "
		/// 12345", "-1", "0x1F" or anything above 4294967295 give 0.
		/// </summary>
		private static uint GetBundleCrc(DLCFileVO bundleVO)
		{
			uint crc;
			if (string.IsNullOrEmpty(bundleVO.Checksum) || !uint.TryParse(bundleVO.Checksum, NumberStyles.None, CultureInfo.InvariantCulture, out crc))
			{
				return 0;
			}
			return crc;
		}

		/// <summary>
		/// Fails every bundle request that registered this id. Also fails asset requests whose main
		/// bundle is this id or lists it as a direct dependency.
		/// </summary>
		private void OnBundleLoadFailure(string bundleId, string error = null)
		{
			List<RemoteBundleRequest> bundleRequests = GetBundleRequestsByBundleId(bundleId);
			List<RemoteAssetRequest> assetRequests = GetAssetRequestsByBundleId(bundleId);

			//fail all dependent bundle requests that relied on this bundle, and the asset requests of the bundles that depend on it
			foreach (RemoteBundleRequest bundleRequest in bundleRequests)
			{
				foreach (string requestBundleId in bundleRequest.AssetBundleIds.Keys)
				{
					List<string> bundleDependencies = AssetManager.Instance.AssetManifestVO.GetDLCFileDependencies(requestBundleId);
					if (bundleDependencies != null && bundleDependencies.Contains(bundleId))
					{
						foreach (RemoteAssetRequest assetRequest in GetAssetRequestsByBundleId(requestBundleId))
						{
							// One asset request can be reached through several bundle requests, so
							// it is failed only once.
							if (!assetRequests.Contains(assetRequest))
							{
								assetRequests.Add(assetRequest);
							}
						}
					}
				}
				FailRemoteBundleRequest(bundleRequest, error);
			}

			//fail all dependent asset requests that relied on this bundle
			foreach (RemoteAssetRequest assetRequest in assetRequests)
			{
				FailRemoteAssetRequest(assetRequest, error);
			}

			// Even when nothing was stored, the state goes back to unloaded so a later request can
			// queue the id again.
			if (!TryUnloadBundle(bundleId))
			{
				SetBundleState(bundleId, AssetBundleState.Unloaded);
			}

			// Frees the download slot before the queue is resumed.
			currentLoadCount--;

			//continue download process
			MonoBehaviourProxy.Instance.StartCoroutine(ProcessBundleQueue());
		}

		private void OnBundleLoadSuccess(string bundleId)
		{
			//we only want to queu up bundle requests that have fully loaded their requested bundles AND their
			//bundle dependency bundles
			List<RemoteBundleRequest> bundleRequests = GetBundleRequestsByBundleId(bundleId, true);
			List<RemoteAssetRequest> assetRequests = new List<RemoteAssetRequest>();

			foreach (RemoteBundleRequest bundleRequest in bundleRequests)
			{
				foreach (string requestBundleId in bundleRequest.AssetBundleIds.Keys)
				{
					foreach (RemoteAssetRequest assetRequest in GetAssetRequestsByBundleId(requestBundleId))
					{
						// Added only when its main bundle and that bundle's immediate dependencies
						// are all loaded.
						if (!assetRequests.Contains(assetRequest) && AssetBundlesLoaded(requestBundleId))
						{
							assetRequests.Add(assetRequest);
						}
					}
				}
			}

			MonoBehaviourProxy.Instance.StartCoroutine(CompleteRequests(assetRequests, bundleRequests));

			// The slot is freed without waiting for the asset extraction started above.
			currentLoadCount--;

			//continue download process
			MonoBehaviourProxy.Instance.StartCoroutine(ProcessBundleQueue());
		}

		/// <summary>
		/// Bundle requests complete only after every listed asset load has finished. Their release
		/// logic therefore runs after the assets are extracted.
		/// </summary>
		private IEnumerator CompleteRequests(List<RemoteAssetRequest> assetRequests, List<RemoteBundleRequest> bundleRequests)
		{
			List<Coroutine> assetCoroutines = new List<Coroutine>();
			foreach (RemoteAssetRequest assetRequest in assetRequests)
			{
				assetCoroutines.Add(MonoBehaviourProxy.Instance.StartCoroutine(CompleteRemoteAssetRequest(assetRequest)));
			}

			foreach (Coroutine assetCoroutine in assetCoroutines)
			{
				yield return assetCoroutine;
			}

			foreach (RemoteBundleRequest bundleRequest in bundleRequests)
			{
				MonoBehaviourProxy.Instance.StartCoroutine(CompleteRemoteBundleRequest(bundleRequest));
			}
		}

		/// <summary>
		/// Checks the bundle and its immediate dependencies only, one level deep.
		/// </summary>
		private bool AssetBundlesLoaded(string bundleId)
		{
			if (!BundleLoaded(bundleId))
			{
				return false;
			}

			List<string> bundleDependencies = AssetManager.Instance.AssetManifestVO.GetDLCFileDependencies(bundleId);
			if (bundleDependencies != null)
			{
				foreach (string bundleDependencyId in bundleDependencies)
				{
					if (!BundleLoaded(bundleDependencyId))
					{
						return false;
					}
				}
			}
			return true;
		}

		private bool TryUnloadBundle(string bundleId)
		{
			AssetBundle assetBundle;
			if (loadedAssetBundleMap.TryGetValue(bundleId, out assetBundle))
			{
				// Unload(false) frees the bundle's data but keeps objects already loaded from it
				// alive.
				assetBundle.Unload(false);

				loadedAssetBundleMap.Remove(bundleId);
				SetBundleState(bundleId, AssetBundleState.Unloaded);
				return true;
			}
			return false;
		}

		/// <summary>
		/// A request with no registered ids counts as complete.
		/// </summary>
		private bool IsRemoteBundleRequestComplete(RemoteBundleRequest bundleRequest)
		{
			//a Remote bundle request is complete if all of it's asset bundle id state's are 'loaded'
			//if none is unloaded or queudtoload, etc... then it is complete
			foreach(string bundleId in bundleRequest.AssetBundleIds.Keys)
			{
				if (!BundleLoaded(bundleId))
				{
					return false;
				}
			}
			return true;
		}

		private AssetBundle FindAssetBundle(string bundleId)
		{
			AssetBundle assetBundle = null;
			loadedAssetBundleMap.TryGetValue(bundleId, out assetBundle);
			return assetBundle;
		}

		private bool IsError(UnityWebRequest www)
		{
			return (www.isError ||
				(www.responseCode != 0 && www.responseCode != 200));
		}

		/// <summary>
		/// WWW reports failure through a non-empty error string.
		/// </summary>
		private bool IsError(WWW www)
		{
			return !string.IsNullOrEmpty(www.error);
		}

		private void SetBundleState(string bundleId, string state)
		{
			AssetBundleStateInfo bundleStateInfo;

			if (!AssetBundleStateMap.TryGetValue(bundleId, out bundleStateInfo))
			{
				bundleStateInfo = new AssetBundleStateInfo(bundleId, state);
				AssetBundleStateMap.Add(bundleId, bundleStateInfo);
			}
			else
			{
				bundleStateInfo.State = state;
			}
		}

		private string GetBundleState(string bundleId)
		{
			AssetBundleStateInfo bundleStateInfo;

			if (!AssetBundleStateMap.TryGetValue(bundleId, out bundleStateInfo))
			{
				return AssetBundleState.Unloaded;
			}

			return bundleStateInfo.State;
		}

		private bool BundleUnloaded(string bundleId)
		{
			return GetBundleState(bundleId) == AssetBundleState.Unloaded;
		}

		private bool BundleQueuedToLoad(string bundleId)
		{
			return GetBundleState(bundleId) == AssetBundleState.QueuedToLoad;
		}

		private bool BundleLoading(string bundleId)
		{
			return GetBundleState(bundleId) == AssetBundleState.Loading;
		}

		private bool BundleLoaded(string bundleId)
		{
			return GetBundleState(bundleId) == AssetBundleState.Loaded;
		}

		/// <summary>
		/// Recreates the map if it is ever null, so state lookups never see a null map.
		/// </summary>
		private Dictionary<string, AssetBundleStateInfo> AssetBundleStateMap
		{
			get
			{
				if (assetBundleStateMap == null)
				{
					assetBundleStateMap = new Dictionary<string, AssetBundleStateInfo>();
				}

				return assetBundleStateMap;
			}
		}
	}
}
