/*
 * Stands in for a particle-system prefab that is loaded on demand through the asset manager. Load
 * or LoadAndPlay starts an asynchronous load by asset id. The callback instantiates the asset,
 * reparents this proxy under a parent found from editor-serialized names, applies the stored pose,
 * adopts the particle system as a child, and then plays or stops it. The loading and loaded flags
 * block overlapping requests. StopAndUnload destroys the instance, releases the load and clears
 * both flags so the cycle can begin again.
 */
using UnityEngine;
using Core;
using Core.AssetManager;
using Talrora.Managers;

namespace Talrora.Misc
{
	public class ParticleSystemProxy : GameObjectProxy
	{
		[SerializeField] Transform particleSystemPrefab;
		[SerializeField] Transform particleSystemProxyParent;

		// Particle system info that this Proxy object manages
		[HideInInspector][SerializeField] string particleSystemName;
		[HideInInspector][SerializeField] string particleSystemAssetId;
		[SerializeField][HideInInspector] string particleSystemAssetPath;

		// Metadata for particle system proxy, serialized from the editor script to auto transform and reparent the particle system
		[HideInInspector][SerializeField] string particleSystemProxyParentName;
		[HideInInspector][SerializeField] string commonAncestorName;
		[HideInInspector][SerializeField] Vector3 position;
		[HideInInspector][SerializeField] Quaternion rotation;
		[SerializeField][HideInInspector] Vector3 scale;

		AssetLoadProxy assetLoadProxy;
		ParticleSystem ps;

		bool loading;
		bool loaded;

		bool playOnLoad;

		public Transform ParticleSystemPrefab { get { return particleSystemPrefab; } }
		public Transform ParticleSystemProxyParent { get { return particleSystemProxyParent; } set { particleSystemProxyParent = value; } }
		public string ParticleSystemName { get { return particleSystemName; } set { particleSystemName = value; } }
		public string ParticleSystemAssetId { get { return particleSystemAssetId; } set { particleSystemAssetId = value; } }
		public string ParticleSystemAssetPath { get { return particleSystemAssetPath; } set { particleSystemAssetPath = value; } }
		public ParticleSystem ParticleSystem { get { return ps; } }
		public string ParticleSystemProxyParentName { get { return particleSystemProxyParentName; } set { particleSystemProxyParentName = value; } }
		public string CommonAncestorName { get { return commonAncestorName; } set { commonAncestorName = value; } }
		public Vector3 ParticleSystemProxyPosition { get { return position; } set { position = value; } }
		public Quaternion ParticleSystemProxyRotation { get { return rotation; } set { rotation = value; } }
		public Vector3 ParticleSystemProxyScale { get { return scale; } set { scale = value; } }

		#region UnityEditor Extension Methods

		/// <summary>
		/// Destroys children from the last index down, because each DestroyImmediate shifts the
		/// indices of those after it; returns false when there were no children, so callers can
		/// tell whether anything changed.
		/// </summary>
		public override bool Scrub()
		{
			if(transform.childCount == 0)
			{
				return false;
			}

			for(int child = transform.childCount-1; child >= 0; --child)
			{
				DestroyImmediate(transform.GetChild(child).gameObject);
			}

			return true;
		}

		#endregion

		#region Public Interface

		public void Dispose()
		{
			StopAndUnload();
		}

		public void Load()
		{
			// A second Load while one is pending or finished is ignored; unlike LoadAndPlay, it
			// never plays an already loaded system.
			if (loading || loaded)
				return;

			loading = true;
			playOnLoad = false;

			assetLoadProxy = AssetManager.Instance.LoadAssetAsync(particleSystemAssetId, OnParticleSystemLoaded);
		}
		public void LoadAndPlay()
		{
			// A request during a pending load is dropped, so playOnLoad keeps the value the first
			// request set: Load followed by LoadAndPlay before completion ends stopped.
			if (loading)
				return;

			if (loaded)
			{
				if (ps != null) ps.Play();
				return;
			}

			loading = true;
			playOnLoad = true;

			assetLoadProxy = AssetManager.Instance.LoadAssetAsync(particleSystemAssetId, OnParticleSystemLoaded);
		}

		#endregion

		#region Load Callback

		private void OnParticleSystemLoaded(AssetLoadProxy assetLoadProxy) {

			// Ignores a completion from a superseded request: once StopAndUnload clears
			// assetLoadProxy or a newer load replaces it, the stale callback does nothing.
			if (this.assetLoadProxy != assetLoadProxy)
				return;

			// On either early return below, loading stays true, so further Load and LoadAndPlay
			// calls do nothing until StopAndUnload resets the flags.
			GameObject particleSystemInstance = AssetManager.Instance.Instantiate<GameObject>(particleSystemAssetId);
			if (particleSystemInstance == null)
				return;

			ps = particleSystemInstance.GetComponent<ParticleSystem>();
			if (ps == null) {
				Destroy (particleSystemInstance);
				particleSystemInstance = null;
				return;
			}

			// Setup particle system
			GameObjectUtils.SetLayerRecursive(ps.gameObject, this.gameObject.layer);

			// An assigned parent is used first; otherwise the parent is looked up by name under
			// the named ancestor above this proxy, or under the hierarchy root when no ancestor
			// name is stored.
			Transform proxyParentTransform = particleSystemProxyParent;
			if (proxyParentTransform == null)
			{
				Transform ancestor = !string.IsNullOrEmpty(commonAncestorName) ? 
					TransformUtils.FindParentWithName(transform, commonAncestorName, true) : 
					transform.root;

				proxyParentTransform = TransformUtils.FindTransformWithName(ancestor, particleSystemProxyParentName, true);
			}

			if (proxyParentTransform != null)
				transform.SetParent(proxyParentTransform, false);

			// Position and scale are local to the new parent, but rotation is set in world space.
			transform.localPosition = ParticleSystemProxyPosition;
			transform.rotation = ParticleSystemProxyRotation;
			transform.localScale = ParticleSystemProxyScale;

			// worldPositionStays false places the system at the proxy's origin, with its
			// prefab-local offsets kept.
			ps.transform.SetParent(this.transform, false);

			if (playOnLoad)
			{
				ps.Play();
			}
			else
			{
				// Clearing playOnAwake and calling Stop keeps a prefab that is set to play on
				// awake silent until it is played explicitly.
				ps.playOnAwake = false;
				ps.Stop();
			}

			loading = false;
			loaded = true;
		}

		#endregion

		#region Unloading the Particle System
		public void StopAndUnload()
		{
			if (ps != null) 
			{
				Destroy(ps.gameObject);
				ps = null;
			}
			if (assetLoadProxy != null)
			{
				// Releases the asset by the request's load id, after the instance has already been
				// destroyed above.
				AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);
				assetLoadProxy = null;
			}

			loading = false;
			loaded = false;
		}
		
		#endregion
	}
}
