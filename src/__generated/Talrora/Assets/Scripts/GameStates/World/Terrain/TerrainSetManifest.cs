/*
 * A scriptable asset listing the terrain sets, the special sets tied to a TerrainState, and the
 * doodad config, and serializing all of them into one dictionary. Sets are written as asset ids
 * produced by a selector the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrora.DataModel.Terrain;
using UnityEngine;

namespace Talrora.GameStates.World.Terrain
{
    [CreateAssetMenu(fileName = "TerrainSetManifest", menuName = "Terrain/Terrain Set Manifest")]
    public class TerrainSetManifest : ScriptableObject
    {
        public const string TERRAIN_SETS_KEY = "terrainsets";
        public const string SPECIAL_TERRAIN_SETS_KEY = "specialterrainsets";
        public const string DOODADS_CONFIG_KEY = "doodads";

        [Serializable]
        public class SpecialTerrainSet
        {
            public const string STATE_KEY = "state";
            public const string SET_KEY = "set";

            [SerializeField]
            private TerrainState state;

            [SerializeField]
            private TerrainSet set;

            /// <summary>
            /// The state is written as its integer value, and the set as whatever id the selector
            /// returns, including null.
            /// </summary>
            public object ToJson(Func<TerrainSet, string> terrainSetAssetIdSelector)
            {
                return new Dictionary<string, object>()
                {
                    { STATE_KEY, (int)state },
                    { SET_KEY, terrainSetAssetIdSelector(set) }
                };
            }
        }

        [SerializeField]
        private TerrainSet[] sets;
        public TerrainSet[] Sets { get { return sets; } }

        [SerializeField]
        private SpecialTerrainSet[] specialSets;
        public SpecialTerrainSet[] SpecialSets
        {
            get { return specialSets; }
        }

        [SerializeField]
        private DoodadConfig doodads;
        public DoodadConfig Doodads { get { return doodads; } }

        public object ToJson(Func<TerrainSet, string> terrainSetAssetIdSelector)
        {
            // Regular sets whose selector returns null are left out of the array, while each
            // special set is written regardless. Doodads nest DoodadConfig's own dictionary under
            // their key.
            return new Dictionary<string, object>()
            {
                {
                    TERRAIN_SETS_KEY,
                    sets
                        .Select(set => terrainSetAssetIdSelector(set))
                        .Where(assetId => assetId != null)
                        .ToArray()
                },
                {
                    SPECIAL_TERRAIN_SETS_KEY,
                    specialSets.Select(set => set.ToJson(terrainSetAssetIdSelector)).ToArray()
                },
                {
                    DOODADS_CONFIG_KEY, doodads.ToJson()
                }
            };
        }
    }
}
