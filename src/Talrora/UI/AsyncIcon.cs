/*
 * Puts an asset-managed texture on a UITexture. Setting IconAssetId first releases the previous
 * load, then applies a cached texture at once or starts an async load. loadId ties the pending
 * load to its callback and to Unload, with -1 meaning none.
 */
using Core.AssetManager;
using UnityEngine;

namespace Talrora.UI
{
	/// <summary>Loads an icon texture through the asset manager and puts it on a UITexture once loaded; Dispose unloads it.</summary>
	public class AsyncIcon
	{
		private string iconAssetId;
		private int loadId = -1;

		public UITexture Icon { get; set; }

		public string IconAssetId
		{
			get { return iconAssetId; }
			set
			{
				Unload();
				iconAssetId = value;
				if (string.IsNullOrEmpty(value))
				{
					return;
				}
				Texture texture;
				if (AssetManager.Instance.TryGet<Texture>(value, out texture))
				{
					SetTexture(texture);
				}
				else if (AssetManager.Instance.ManifestHasKey(value))
				{
					loadId = AssetManager.Instance.LoadAssetAsync(value, OnIconLoaded).LoadId;
				}
			}
		}

		private void OnIconLoaded(AssetLoadProxy loadProxy)
		{
			// Callbacks from a load that was replaced or unloaded no longer match loadId and are
			// dropped.
			if (loadProxy.LoadId == loadId)
			{
				SetTexture(AssetManager.Instance.Get<Texture>(iconAssetId));
			}
		}

		private void SetTexture(Texture texture)
		{
			if (Icon != null)
			{
				Icon.mainTexture = texture;
			}
		}

		private void Unload()
		{
			if (loadId != -1)
			{
				AssetManager.Instance.UnloadAssets(loadId);
				loadId = -1;
			}
		}

		public void Dispose()
		{
			Unload();
			Icon = null;
		}
	}
}
