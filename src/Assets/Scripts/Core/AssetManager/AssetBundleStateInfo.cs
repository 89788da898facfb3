/*
 * Pairs a bundle id with its current state string, which starts as unloaded unless another state
 * is passed in.
 */
namespace Core.AssetManager
{
	public class AssetBundleStateInfo
	{
		public AssetBundleStateInfo(string bundleId, string state = AssetBundleState.Unloaded)
		{
			BundleId = bundleId;
			State = state;
		}

		public string BundleId { get; set; }
		public string State { get; set; }
	}
}
