/*
 * Declares a lookup that returns an asset id string for a UnityEngine Object.
 */
using UnityEngine;

namespace Talrora.WorldEditor.SerializationServices
{
	public interface IAssetServices
	{
		string GetAssetId(Object obj);
	}
}
