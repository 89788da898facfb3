/*
 * Supplies a cutscene actor track group with its actor at runtime. On Start it instantiates the
 * asset named by assetId, loading it asynchronously first if needed. The instance becomes the
 * group's actor and is parented under the group. OnDestroy destroys that instance and unloads any
 * load this component started.
 */
using UnityEngine;
using CinemaDirector;
using Core.AssetManager;

namespace Talrora.Cutscenes
{
	[RequireComponent(typeof(ActorTrackGroup))]
	public class ActorTrackGroupProxy : MonoBehaviour
	{
		[SerializeField, HideInInspector] private string assetId;
		[SerializeField, HideInInspector] private string assetName;
		[SerializeField] private Transform sourcePrefab;

		private AssetLoadProxy assetLoadProxy;
		private ActorTrackGroup actorTrackGroup;
		private GameObject asset;

		public string AssetId
		{
			get { return assetId; }
			set { assetId = value; }
		}
		
		public string AssetName
		{
			get { return assetName; }
			set { assetName = value; }
		}

		public ActorTrackGroup ActorTrackGroup
		{
			get
			{
				if(actorTrackGroup == null)
				{
					actorTrackGroup = GetComponent<ActorTrackGroup>();
				}

				return actorTrackGroup;
			}
		}

		public Transform SourcePrefab
		{
			get
			{
				return sourcePrefab;
			}
		}

		public void Start()
		{
			// With no asset id, the group keeps whatever actor it already has.
			if (string.IsNullOrEmpty(assetId))
			{
				return;
			}

			if(AssetManager.Instance.HasAsset(assetId))
			{
				CreateAndAttachAsset(assetId);
			}
			else
			{
				assetLoadProxy = AssetManager.Instance.LoadAssetAsync(assetId, OnAssetLoaded);
			}
		}

		private void OnAssetLoaded(AssetLoadProxy assetLoadProxy)
		{
			// Callbacks for any load other than the one stored here are ignored.
			if (this.assetLoadProxy != assetLoadProxy)
			{
				return;
			}

			CreateAndAttachAsset(assetId);
		}

		private void CreateAndAttachAsset(string assetId)
		{
			asset = AssetManager.Instance.Instantiate<GameObject>(assetId);

			if (asset != null)
			{
				ActorTrackGroup.Actor = asset.transform;
				// The instance keeps its local transform when parented under the group.
				asset.transform.SetParent(ActorTrackGroup.transform, false);
			}
		}

		public void OnDestroy()
		{
			if (asset != null)
			{
				Destroy(asset);
				asset = null;
			}
			
			// Only a load started here is unloaded; an asset that was already present stays
			// loaded.
			if (assetLoadProxy != null)
            {
				AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);
				assetLoadProxy = null;
			}
			
		}

	}
}
