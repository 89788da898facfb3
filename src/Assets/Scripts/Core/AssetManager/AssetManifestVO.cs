/*
 * Holds a deserialized asset manifest: a DLC file list, a Bak list, a game asset map and a
 * name-keyed index over the DLC files. CreateDLCMap must run after DLC is filled, because
 * GetDLCFileDependencies reads only that index. Deserialize and Serialize turn any exception into
 * a null result. Dispose clears and nulls every part.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.AssetManager
{
	public class AssetManifestVO
	{
		public DLCFileListVO DLC { get; set; }
		public DLCFileListVO Bak { get; set; }
		public AssetMapVO Game { get; set; }
		/// <summary>
		/// DLCMap is a public field, so Newtonsoft serializes and fills it along with the
		/// properties.
		/// </summary>
		public Dictionary<string, DLCFileVO> DLCMap = new Dictionary<string, DLCFileVO>();

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<AssetManifestVO>();

		public AssetManifestVO()
		{

		}

		public void Dispose()
		{
			if (DLCMap != null)
			{
				DLCMap.Clear();
				DLCMap = null;
			}

			if (DLC != null)
			{
				DLC.Dispose();
				DLC = null;
			}

			if (Bak != null)
			{
				Bak.Dispose();
				Bak = null;
			}

			if (Game != null)
			{
				Game.Dispose();
				Game = null;
			}
		}

		public void CreateDLCMap()
		{
			// If DLC or its file list is missing, the existing map is left as it is.
			if (DLC != null && DLC.Files != null)
			{
				if (DLCMap != null)
				{
					DLCMap.Clear();
					DLCMap = null;
				}

				DLCMap = new Dictionary<string, DLCFileVO>();
				for (int i = 0; i < DLC.Files.Count; i++)
				{
					DLCFileVO dlcFile = DLC.Files[i];
					// For duplicate names the first entry wins. For example, files A, B, A give a
					// map holding the first A and B, and one error is logged.
					if (!DLCMap.ContainsKey(dlcFile.Name))
					{
						DLCMap.Add(dlcFile.Name, dlcFile);
					}
					else
					{
						logger.Error("DLCMap already contains key '{0}'!", dlcFile.Name);
					}
				}
			}
		}

		public List<string> GetDLCFileDependencies(string dlcFileId)
		{
			// Returns the stored dependency list itself, or null when the id is not in the map.
			return DLCMap.ContainsKey(dlcFileId) ? DLCMap[dlcFileId].Dependencies : null;
		}

		public static AssetManifestVO Deserialize(string json)
		{
			try
			{
				AssetManifestVO assetManifestVO = JsonConvert.DeserializeObject<AssetManifestVO>(json);
				return assetManifestVO;
			}
			catch
			{
				// Any parse failure yields null, so callers have to check the result before using
				// it.
				return null;
			}
		}

		public static string Serialize(AssetManifestVO assetManifestVO)
		{
			try
			{
				string json = JsonConvert.SerializeObject(assetManifestVO, Formatting.None);
				return json;
			}
			catch
			{
				return null;
			}
		}
	}
}
