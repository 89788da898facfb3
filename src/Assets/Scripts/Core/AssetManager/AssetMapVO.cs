/*
 * Maps asset ids to asset entries. Dispose disposes each entry, then clears the dictionary and
 * drops it.
 */
using System.Collections.Generic;

namespace Core.AssetManager
{
	public class AssetMapVO
	{
		public AssetMapVO()
		{

		}

		public Dictionary<string, AssetVO> Assets { get; set; }

		public void Dispose()
		{
			if (Assets != null)
			{
				foreach (AssetVO assetVO in Assets.Values)
				{
					assetVO.Dispose();
				}

				Assets.Clear();
				Assets = null;
			}
		}
	}
}
