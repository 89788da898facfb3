/*
 * Exposes an IAssetServices instance, which gives access to asset id lookups.
 */
namespace Talrora.WorldEditor.SerializationServices
{
	public interface ISerializationServices
	{
		IAssetServices AssetServices { get; }
	}
}
