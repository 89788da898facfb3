/*
 * String constants naming the states an asset bundle passes through while it is loaded.
 */
namespace Core.AssetManager
{
	public class AssetBundleState
	{
		public const string Unloaded = "unloaded";
		public const string QueuedToLoad = "queuedtoload";
		public const string Loading = "loading";
		public const string Loaded = "loaded";
	}
}
