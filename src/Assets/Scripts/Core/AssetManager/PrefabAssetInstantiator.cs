/*
 * Unity component that asks AssetManager to load the asset named by assetId. When its own load
 * reports back, it instantiates the asset under this transform and raises PrefabInstantiated.
 * Loading starts in Awake when onAwake is set, otherwise in Start when onStart is set, or through
 * a direct call to InstantiatePrefab. The held load id is released through UnloadAssets in
 * Dispose, which OnDestroy calls.
 */
using System;
using UnityEngine;

namespace Core.AssetManager
{
	public class PrefabAssetInstantiator : MonoBehaviour, IDisposable
	{
		public event EventHandler PrefabInstantiated = delegate { };

		[SerializeField]
		[Tooltip("The ID of the asset that is loaded")]
		private string assetId;

		[Tooltip("Whether or not to instantiate the asset on start")]
		[SerializeField]
		private bool onStart = true;

		[Tooltip("Whether or not to instantiate the asset on awake (overrides 'on start' flag)")]
		[SerializeField]
		private bool onAwake;

		/// <summary>
		/// -1 means no load is held; any other value is the id returned by LoadAssetAsync.
		/// </summary>
		private int loadId = -1;
		private GameObject loadedInstance;

		public GameObject LoadedInstance
		{
			get
			{
				return loadedInstance;
			}
		}

		public string AssetId
		{
			get
			{
				return assetId;
			}
			set
			{
				// The id is locked once a load has started or an instance exists, because
				// OnPrefabLoadComplete instantiates using the current assetId.
				if (loadId != -1 || loadedInstance != null)
				{
					throw new InvalidOperationException("Cannot change AssetId after a load has already started");
				}
				else
				{
					assetId = value;
				}
			}

		}

		public bool OnAwake
		{
			get { return this.onAwake; }
			set { this.onAwake = value; }
		}

		public bool OnStart
		{
			get { return this.onStart; }
			set { this.onStart = value; }
		}
		
		void OnDestroy()
		{
			Dispose();
		}

		public void InstantiatePrefab()
		{
			if (loadedInstance == null)
			{
				// While a load is pending, repeat calls issue no second request.
				if (loadId == -1)
				{
					AssetLoadProxy assetLoadProxy = AssetManager.Instance.LoadAssetAsync(assetId, OnPrefabLoadComplete, null, false);
					loadId = assetLoadProxy.LoadId;
				}
			}
			else
			{
				// The prefab is already instantiated, so only the event is raised again and no new
				// instance is made.
				PrefabInstantiated(this, EventArgs.Empty);
			}
		}

		public void Dispose()
		{
			if (loadId != -1)
			{
				AssetManager.Instance.UnloadAssets(loadId);
				// Reset so that a second Dispose does not unload again.
				loadId = -1;
			}
		}
		/// <summary>
		/// Allows child classes to take action after an instance has been loaded
		/// </summary>
		protected virtual void FinalizeInstance(GameObject instance)
		{
			PrefabInstantiated(this, EventArgs.Empty);
		}

		void OnPrefabLoadComplete(AssetLoadProxy loadProxy)
		{
			// Callbacks for any load id other than the one this component holds are ignored.
			if (loadProxy.LoadId == loadId)
			{
				loadedInstance = AssetManager.Instance.Instantiate<GameObject>(assetId);
				loadedInstance.transform.SetParent(transform, false);
				FinalizeInstance(loadedInstance);
			}
		}

		void Awake()
		{
			if (onAwake)
			{
				InstantiatePrefab();
			}
		}

		void Start()
		{
			// onAwake takes precedence here, so the prefab is not requested a second time.
			if (onStart && !onAwake)
			{
				InstantiatePrefab();
			}
		}
	}
}
