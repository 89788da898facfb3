/*
 * Wraps the manifest's DLC file list. Dispose releases each file's dependency list before it
 * clears and drops the list.
 */
using System.Collections.Generic;

namespace Core.AssetManager
{
	public class DLCFileListVO
	{
		public DLCFileListVO()
		{

		}

		public List<DLCFileVO> Files { get; set; }

		public void Dispose()
		{
			if (Files != null)
			{
				for (int i = 0; i < Files.Count; i++)
				{
					Files[i].Dispose();
				}

				Files.Clear();
				Files = null;
			}
		}
	}
}
