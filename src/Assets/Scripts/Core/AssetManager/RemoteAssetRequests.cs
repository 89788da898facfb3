/*
 * Request objects that a loader hands out and later marks finished. Each one implements
 * IEnumerator, so a Unity coroutine can yield on it. MoveNext stays true until Complete or Fail
 * sets isDone, and Current is always null. Manifest requests carry the fetched JSON text. Asset
 * requests carry the bundle id, the asset name and the loaded object. Bundle requests collect a
 * set of bundle ids.
 */
using System.Collections;
using System.Collections.Generic;
using gs.log;
using Object = UnityEngine.Object;

namespace Core.AssetManager
{
	public class BaseRemoteRequest : IEnumerator
	{
		public BaseRemoteRequest()
		{

		}

		public bool isDone { get; private set; }
		public bool isError { get; private set; }
		public string error { get; private set; }

		/// <summary>
		/// Clears any earlier error, so the request reads as a success even if Fail was called
		/// before.
		/// </summary>
		public virtual void Complete()
		{
			error = null;
			isError = false;
			isDone = true;
		}

		public virtual void Dispose()
		{
			isDone = false;
			isError = false;
			error = null;
		}

		/// <summary>
		/// Fail also sets isDone, so a coroutine waiting on the request resumes after a failure as
		/// well as after a success.
		/// </summary>
		public virtual void Fail(string error)
		{
			this.error = error;
			isError = true;
			isDone = true;
		}

		public bool MoveNext()
		{
			return !isDone;
		}

		public void Reset()
		{
			
		}
		
		public object Current
		{
			get { return null; }
		}
	}

	public class RemoteAssetManifestRequest : BaseRemoteRequest
	{
		public RemoteAssetManifestRequest(string filename)
		{
			Filename = filename;			
		}

		public string Filename { get; private set; }

		/// <summary>
		/// The serialized json data of the asset manifest in string format
		/// </summary>
		/// <value>The data.</value>
		public string Data { get; set; }
	}

	public sealed class RemoteAssetRequest : BaseRemoteRequest
	{

		public RemoteAssetRequest()
		{

		}

		private string mainAssetBundleId = string.Empty;
		private string assetName = string.Empty;

		/// <summary>
		/// The actual asset loaded from an asset bundle
		/// </summary>
		/// <value>The asset.</value>
		public Object asset { get; set; } 

		/// <summary>
		/// Resets the base flags and nulls the asset and both names, not restoring the empty
		/// strings they start with.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			asset = null;

			mainAssetBundleId = null;
			assetName = null;
		}

		public void SetAssetToLoadFromBundle(string assetName, string mainAssetBundleId)
		{
			this.assetName = assetName;
			this.mainAssetBundleId = mainAssetBundleId;
		}

		public string MainAssetBundleId { get { return this.mainAssetBundleId; } }
		public string AssetName { get { return this.assetName; } }
	}

	public class RemoteBundleRequest : BaseRemoteRequest
	{
		public RemoteBundleRequest()
		{

		}

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<RemoteBundleRequest>();

		public override void Dispose()
		{
			base.Dispose();
			assetBundleIds.Clear();
		}

		public void RegisterAssetBundleToLoad(string bundleId)
		{
			if(string.IsNullOrEmpty(bundleId))
			{
				logger.Error("bundleId is null or empty!");
				return;
			}

			if(assetBundleIds.ContainsKey(bundleId))
			{
				logger.Warn("Bundle Id '{0}' is already in AssetBundleIds map!", bundleId);
				// Ids are dictionary keys, so a duplicate is logged and stored once. The value is
				// only ever set to true.
				assetBundleIds[bundleId] = true;
			}
			else
			{
				assetBundleIds.Add(bundleId, true);
			}
		}

		public void RegisterAssetBundlesToLoad(List<string> bundleIds)
		{
			// A null or empty list logs an error and registers nothing.
			if(bundleIds == null || bundleIds.Count == 0)
			{
				logger.Error("bundleIds is null or empty!");
				return;
			}

			for (int i = 0; i < bundleIds.Count; i++) 
			{
				RegisterAssetBundleToLoad(bundleIds[i]);
			}
		}

		/// <summary>
		/// The keys form this request's set of bundle ids.
		/// </summary>
		private Dictionary<string, bool> assetBundleIds = new Dictionary<string, bool>();
		public Dictionary<string, bool> AssetBundleIds { get { return this.assetBundleIds; } }


	}
}
