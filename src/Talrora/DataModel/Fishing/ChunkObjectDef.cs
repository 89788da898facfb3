/*
 * Wraps a chunk object's config map and exposes its asset id and transform as properties that read
 * and write that map directly, with no cached copy. Transforms are stored as nested maps of float
 * components. Subclasses supply Clone.
 */
using gs.data;
using UnityEngine;

namespace Talrora.DataModel.Fishing
{
	/// <summary>
	/// An object placed in a fishing chunk, read from (and edited in) its config map:
	/// assetid, position {x,y,z}, rotation {x,y,z,w}, scale {x,y,z}.
	/// </summary>
	public abstract class ChunkObjectDef
	{
		public const string ASSET_ID_PATH = "assetid";
		public const string POSITION_PATH = "position";
		public const string ROTATION_PATH = "rotation";
		public const string SCALE_PATH = "scale";

		protected ChunkObjectDef(object config = null)
		{
			// A null config becomes a new empty map, so the setters always have a map to write
			// into.
			Config = config ?? Data.Obj();
		}

		public object Config { get; private set; }

		public abstract ChunkObjectDef Clone();

		public string AssetId
		{
			get { return Data.Opt<string>(Config, ASSET_ID_PATH, null); }
			set { Data.Set(Config, ASSET_ID_PATH, value); }
		}

		public Vector3 Position
		{
			get { return GetVector(POSITION_PATH, Vector3.zero); }
			set { SetVector(POSITION_PATH, value); }
		}

		public Quaternion Rotation
		{
			get
			{
				// Without a rotation map the identity is returned. With a map, a missing w
				// defaults to 1, so a map holding only x, y and z still gets w 1.
				if (!Data.Has(Config, ROTATION_PATH))
				{
					return Quaternion.identity;
				}
				return new Quaternion(GetFloat(ROTATION_PATH, "x", 0f), GetFloat(ROTATION_PATH, "y", 0f), GetFloat(ROTATION_PATH, "z", 0f), GetFloat(ROTATION_PATH, "w", 1f));
			}
			set { Data.Set(Config, ROTATION_PATH, Data.Obj("x", value.x, "y", value.y, "z", value.z, "w", value.w)); }
		}

		public Vector3 Scale
		{
			get { return GetVector(SCALE_PATH, Vector3.one); }
			set { SetVector(SCALE_PATH, value); }
		}

		private float GetFloat(string path, string component, float defaultValue)
		{
			return Data.Opt<float>(Config, path + "." + component, defaultValue);
		}

		/// <summary>
		/// Each missing component falls back to the same component of defaultValue. For example, a
		/// scale map with only x 2 reads as (2, 1, 1).
		/// </summary>
		private Vector3 GetVector(string path, Vector3 defaultValue)
		{
			return new Vector3(GetFloat(path, "x", defaultValue.x), GetFloat(path, "y", defaultValue.y), GetFloat(path, "z", defaultValue.z));
		}

		private void SetVector(string path, Vector3 value)
		{
			Data.Set(Config, path, Data.Obj("x", value.x, "y", value.y, "z", value.z));
		}
	}
}
