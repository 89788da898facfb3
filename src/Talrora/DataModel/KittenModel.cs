/*
 * Holds one kitten's state dictionary, passed in at construction, and reads its level and creation
 * timestamp from BaseModel's State. Level changes are written through SetStateProperty; the
 * timestamp is read-only here.
 */
using System.Collections.Generic;
using gs.data;

namespace Talrora.DataModel
{
	/// <summary>
	/// A rescued kitten, kept in state at "world.kittens.&lt;characterId&gt;" as { creationtimestamp, level }.
	/// </summary>
	public class KittenModel : BaseModel
	{
		public const string LEVEL_KEY = "level";
		public const string CREATION_TIMESTAMP_KEY = "creationtimestamp";

		private string kittenId;

		public KittenModel(string id, IDictionary<string, object> data)
		{
			kittenId = id;
			stateData = data;
		}

		public string KittenId
		{
			get { return kittenId; }
		}

		public int CurrentLevel
		{
			// A missing level reads as 1 and a missing timestamp reads as 0.
			get { return Data.Opt<int>(State, LEVEL_KEY, 1); }
			set { SetStateProperty(LEVEL_KEY, value); }
		}

		public long CreationTimestamp
		{
			get { return Data.Opt<long>(State, CREATION_TIMESTAMP_KEY, 0L); }
		}
	}
}
