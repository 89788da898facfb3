using System.Collections;
using System.Collections.Generic;

namespace Core.AssetManager
{
	/// <summary>
	/// Contract for loaders that hand back request objects. Callers yield on them until isDone.
	/// Subclasses finish them through the two protected coroutines.
	/// </summary>
	public abstract class BaseRemoteAssetLoader
	{
		protected const string FILE_PROTOCOL = "file://";

		public BaseRemoteAssetLoader()
		{

		}

		public virtual void Start()
		{

		}
		public virtual void Stop()
		{

		}
		/// <summary>
		/// Dispose of any resources held by this class
		/// </summary>
		public abstract void Dispose();
		/// <summary>
		/// Loads the specific asset specified by <paramref name="assetVO"/>.
		/// </summary>
		/// <param name="assetVO">The value object for the asset to be loaded.</param>
		/// <returns><see cref="RemoteAssetRequest"/>.</returns>
		public abstract RemoteAssetRequest LoadAssetFromAssetBundleAsync(AssetVO assetVO);
		/// <summary>
		/// Loads the asset manifest.
		/// </summary>
		/// <param name="filename">Filename.</param>
		public abstract RemoteAssetManifestRequest LoadAssetManifest(string filename);
		/// <summary>
		/// Preloads the asset bundles with the <paramref name="bundleIds"/> specified.
		/// </summary>
		/// <returns>The asset bundles async.</returns>
		/// <param name="bundleIds">Bundle identifiers.</param>
		public abstract RemoteBundleRequest PreloadAssetBundlesAsync(List<string> bundleIds);
		
		
		protected abstract IEnumerator CompleteRemoteAssetRequest(RemoteAssetRequest assetRequest);
		protected abstract IEnumerator CompleteRemoteBundleRequest(RemoteBundleRequest bundleRequest);
	}
}
