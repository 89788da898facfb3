/*
 * Describes one downloadable bundle file: its name, the name used in its URL, its checksum, the
 * names of its dependencies, and its load settings.
 */
using System.Collections.Generic;

namespace Core.AssetManager
{
	public class DLCFileVO
	{
		public DLCFileVO()
		{

		}

		public string Name { get; set; }
		public string UrlName { get; set; }
		public string Checksum { get; set; }
		public List<string> Dependencies { get; set; }
		public string LoadCriteria { get; set; }
		public bool Blocking { get; set; }

		/// <summary>
		/// Releases only the dependency list; every other field keeps its value.
		/// </summary>
		public void Dispose()
		{
			if (Dependencies != null)
			{
				Dependencies.Clear();
				Dependencies = null;
			}
		}
	}
}
