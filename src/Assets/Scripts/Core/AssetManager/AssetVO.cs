/*
 * Describes one asset entry in the manifest: its ids, its path, and the bundle and name it is
 * loaded from.
 */
namespace Core.AssetManager
{
	public class AssetVO
	{
		public const string RESOURCE_ID = "[RESOURCE]";

		public AssetVO()
		{

		}

		public string Id { get; set; }
		public string GUID { get; set; }
		public string Path { get; set; }
		public string BundleId { get; set; }
		public string BundleVariant { get; set; }
		public string AssetName { get; set; }

		public void Dispose()
		{
			
		}

		/// <summary>
		/// True when BundleId equals the RESOURCE_ID marker rather than naming a real bundle.
		/// </summary>
		public bool IsResource
		{
			get
			{
				return BundleId == RESOURCE_ID;
			}
		}
	}
}
