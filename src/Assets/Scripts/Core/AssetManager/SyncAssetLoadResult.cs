/*
 * Result of a synchronous load: a proxy plus an optional error. Success requires a proxy and no
 * error.
 */
using UnityEngine;

namespace Core.AssetManager
{
	public struct SyncAssetLoadResult
	{
		/// <summary>
		/// Calling this() zeroes the struct's auto-property backing fields so they can be assigned
		/// in the constructor.
		/// </summary>
		public SyncAssetLoadResult(AssetLoadProxy assetLoadProxy, AssetLoadError assetLoadError = null) : this()
		{
			this.AssetLoadProxy = assetLoadProxy;
			this.AssetLoadError = assetLoadError;
		}

		public AssetLoadProxy AssetLoadProxy { get; private set; }
		public AssetLoadError AssetLoadError { get; private set; }

		public bool Success
		{
			get
			{
				return this.AssetLoadProxy != null && this.AssetLoadError == null;
			}
		}
	}
}
