/*
 * Holds the fishing config map and exposes its chunks as ChunkDef objects, built anew on each read
 * of Chunks. Assigning Chunks writes their configs back, and AllAssets joins every chunk's asset
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using gs.data;

namespace Talrora.DataModel.Fishing
{
	/// <summary>
	/// The fishing pond (config "fishing"): its chunks {chunkId: chunk config}.
	/// </summary>
	public class FishingDef
	{
		public const string CHUNKS_PATH = "chunks";

		public FishingDef(object config = null)
		{
			Config = config ?? Data.Obj();
		}

		public object Config { get; private set; }

		public IDictionary<string, ChunkDef> Chunks
		{
			get { return Config.Deserialize(CHUNKS_PATH, x => new ChunkDef(x)); }
			set { value.Serialize(Config, CHUNKS_PATH, x => x.Config); }
		}

		public IEnumerable<string> AllAssets
		{
			get { return Chunks.Values.SelectMany(chunk => chunk.AllAssets); }
		}
	}
}
