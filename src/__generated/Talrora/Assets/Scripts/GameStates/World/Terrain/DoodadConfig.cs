/*
 * Holds three tuning values for scattering doodads: the per-tile cap, the noise spacing and the
 * density cutoff. FromJson and ToJson convert them to and from a dictionary, and both use the same
 * lowercase key constants.
 */
using System;
using System.Collections.Generic;
using gs.data;

namespace Talrora.GameStates.World.Terrain
{
    [Serializable]
    public class DoodadConfig
    {
        private const string MAX_DOODADS_PER_TILE_KEY = "maxdoodadspertile";
        private const string NOISE_OFFSET_MULTIPLIER_KEY = "noiseoffsetmultiplier";
        private const string DENSITY_CUTOFF_KEY = "densitycutoff";

        #region Fields

        [UnityEngine.SerializeField, UnityEngine.Tooltip("How many doodads per tile are allowed")]
        private int maxDoodadsPerTile = 1;

        /// <summary>
        /// Tile row and column are multiplied by this before sampling Perlin noise; at 0.5,
        /// neighboring tiles sample points half a unit apart.
        /// </summary>
        [UnityEngine.SerializeField, UnityEngine.Tooltip("How far apart the tiles are in the generated noise space; smaller values increase \"clumpiness\"")]
        private float noiseOffsetMultiplier = 0.5f;

        /// <summary>
        /// Noise at or above this value gives a tile at least one doodad; TerrainGrid turns the
        /// excess over the cutoff into a count.
        /// </summary>
        [UnityEngine.SerializeField, UnityEngine.Tooltip("Noise values less than this cutoff mean \"no doodads here\"")]
        private float densityCutoff = 0.6f;

        #endregion

        #region Properties

        public int MaxDoodadsPerTile
        {
            get { return maxDoodadsPerTile; }
        }

        public float NoiseOffsetMultiplier
        {
            get { return noiseOffsetMultiplier; }
        }

        public float DensityCutoff
        {
            get { return densityCutoff; }
        }

        #endregion

        public static DoodadConfig FromJson(IDictionary<string, object> json)
        {
            // A null dictionary yields the defaults (1, 0.5, 0.6). Otherwise every field is read
            // from the dictionary, with the cap read as a long and narrowed to int.
            return json == null ? new DoodadConfig() : new DoodadConfig()
            {
                maxDoodadsPerTile = (int)Data.Get<long>(json, MAX_DOODADS_PER_TILE_KEY),
                noiseOffsetMultiplier = Data.Get<float>(json, NOISE_OFFSET_MULTIPLIER_KEY),
                densityCutoff = Data.Get<float>(json, DENSITY_CUTOFF_KEY)
            };
        }

        /// <summary>
        /// Values are stored unconverted, as int and float, under the same keys FromJson reads.
        /// </summary>
        public object ToJson()
        {
            return new Dictionary<string, object>
            {
                { MAX_DOODADS_PER_TILE_KEY, maxDoodadsPerTile },
                { NOISE_OFFSET_MULTIPLIER_KEY, noiseOffsetMultiplier },
                { DENSITY_CUTOFF_KEY, densityCutoff }
            };
        }
    }
}
