/*
 * Loader that does no network work. The manifest is read at once from the Resources asset
 * Manifest/AssetManifest and returned already complete. Asset and bundle requests are finished by
 * coroutines started on MonoBehaviourProxy. Asset requests complete at the end of the frame, or
 * after delaySeconds when it is positive, and no asset is set on them.
 */
using System.Collections;
using UnityEngine;

namespace Core.AssetManager
{
	public class SimulatedRemoteAssetLoader : BaseRemoteAssetLoader
	{
		public SimulatedRemoteAssetLoader()
		{

		}

		/// <summary>
		/// Zero by default, so asset requests complete at the end of the current frame.
		/// </summary>
		float delaySeconds = 0f;

		public override void Dispose()
		{
			
		}

		public override RemoteAssetRequest LoadAssetFromAssetBundleAsync(AssetVO assetVO)
		{
			RemoteAssetRequest assetRequest = new RemoteAssetRequest();
			MonoBehaviourProxy.Instance.StartCoroutine(CompleteRemoteAssetRequest(assetRequest));
			return assetRequest;
		}

		public override RemoteAssetManifestRequest LoadAssetManifest(string filename)
		{
			RemoteAssetManifestRequest assetRequest = new RemoteAssetManifestRequest(filename);
			//read the JSON file manually for the simulated loader and fill the data object in the request
			TextAsset assetManifestText = Resources.Load<TextAsset>("Manifest/AssetManifest");
			assetRequest.Data = assetManifestText.text;
			assetRequest.Complete();
			return assetRequest;
		}

		public override RemoteBundleRequest PreloadAssetBundlesAsync(System.Collections.Generic.List<string> bundleIds)
		{
			RemoteBundleRequest bundleRequest = new RemoteBundleRequest();
			MonoBehaviourProxy.Instance.StartCoroutine(CompleteRemoteBundleRequest(bundleRequest));
			return bundleRequest;
		}

		protected override IEnumerator CompleteRemoteAssetRequest(RemoteAssetRequest remoteAssetRequest)
		{
			if(delaySeconds <= 0)
			{
				yield return new WaitForEndOfFrame();
			}
			else
			{
				yield return new WaitForSeconds(delaySeconds);
			}

			remoteAssetRequest.Complete();
		}

		protected override IEnumerator CompleteRemoteBundleRequest(RemoteBundleRequest bundleRequest)
		{
			// Unity runs a coroutine up to its first yield inside StartCoroutine, so the request
			// is already done when PreloadAssetBundlesAsync returns it.
			bundleRequest.Complete();
			yield break;
		}
	}
}
