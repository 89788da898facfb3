/*
 * Builds and maintains the grid of TerrainTile objects for a TerrainGridModel. Init creates one
 * tile per model cell in row-major order and precomputes each tile's doodad offsets and shuffle
 * seed from the model's seed. It then pushes the model's types, neighbor flags and doodad data
 * into each tile and listens for tile changes. The tiles, doodadOffsets and doodadOrderSeeds
 * arrays use the same index as the model's TileTypes.
 */
using System;
using Core;
using Talrora.DataModel.Terrain;
using Talrora.Managers;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Talrora.GameStates.World.Terrain
{
    public class TerrainGrid : MonoBehaviour
    {
        public const float TILE_WIDTH_UNITS = 2.0f;
        public const float TILE_HEIGHT_UNITS = 2.0f;
        public const string TILE_NAME_FORMAT = "tile_{0},{1}_{2}";

        [SerializeField]
        private TerrainTile terrainTileTemplate;
        public TerrainTile TerrainTileTemplate
        {
            get { return terrainTileTemplate; }
            set { terrainTileTemplate = value; }
        }

        private TerrainTile[] tiles;
        private TerrainGridModel model;
        public TerrainGridModel Model { get { return model; } }

        private Vector2[][] doodadOffsets;
        private int[] doodadOrderSeeds;

        /// <summary>
        /// InstantiateTiles must run before InitializeTiles, because it fills the arrays that
        /// InitializeTiles reads. Subscribing last means change events only reach a fully built
        /// grid.
        /// </summary>
        public void Init(TerrainGridModel model)
        {
            this.model = model;
            InstantiateTiles();
            InitializeTiles();
            model.TilesChanged += OnTilesChanged;
        }

        private void InstantiateTiles()
        {
            tiles = new TerrainTile[model.Width * model.Height];
            var centerOffset = GetCenterOffset(model.Width, model.Height);

            var doodadConfig = TerrainManager.DoodadConfig;
            doodadOffsets = new Vector2[tiles.Length][];
            doodadOrderSeeds = new int[tiles.Length];
            // Unity's global random state is saved, then seeded with the model seed so offsets and
            // seeds repeat for the same model. The state is restored at the end, so other users of
            // Random keep their own sequence.
            var rngState = UnityEngine.Random.state;
            Random.InitState(model.Seed);
            var tileIndex = 0;
            for (var row = 0; row < model.Height; row++)
            {
                for (var column = 0; column < model.Width; column++)
                {
                    var tileObject = CreateTileGameObject(terrainTileTemplate.gameObject, transform,
                        row, column, tileIndex, centerOffset);
                    var tile = tileObject.GetComponent<TerrainTile>();
                    tiles[tileIndex] = tile;

                    var noise = Mathf.PerlinNoise(column * doodadConfig.NoiseOffsetMultiplier, row * doodadConfig.NoiseOffsetMultiplier);
                    // With cutoff 0.6 and cap 1, noise 0.8 gives 0.2 / 0.4 * 1 = 0.5, which
                    // truncates to 0, plus 1, so one doodad. Noise below 0.6 gives none.
                    var doodadCount = noise < doodadConfig.DensityCutoff ? 0
                        : (int)((noise - doodadConfig.DensityCutoff) / (1 - doodadConfig.DensityCutoff) * doodadConfig.MaxDoodadsPerTile) + 1;
                    doodadOffsets[tileIndex] = new Vector2[doodadCount];
                    for (var i = 0; i < doodadCount; i++)
                    {
                        doodadOffsets[tileIndex][i] = new Vector2(Random.value, Random.value);
                    }
                    // The tile uses this value to seed its own doodad sprite shuffle, so the order
                    // stays the same across refreshes.
                    doodadOrderSeeds[tileIndex] = Random.Range(Int32.MinValue, Int32.MaxValue);

                    tileIndex++;
                }
            }

            UnityEngine.Random.state = rngState;
        }

        private void InitializeTiles()
        {
            var tileTypes = model.TileTypes;
            for (var i = 0; i < tiles.Length; i++)
            {
                tiles[i].TerrainIndex = tileTypes[i];
                tiles[i].MatchingNeighbors = model.GetMatchingNeighbors(i);
                tiles[i].DoodadOffsets = doodadOffsets[i];
                tiles[i].DoodadOrderSeed = doodadOrderSeeds[i];
            }
        }

        private void OnTilesChanged(object sender, TerrainGridModel.TilesChangedEventArgs e)
        {
            // Tiles are updated only when the change's Applied event is raised, reading the
            // model's types and states at that point rather than when the change is announced.
            e.Applied += (_, __) =>
            {
                var tileTypes = model.TileTypes;
                var tileStates = model.TileStates;
                foreach (var tileIndex in e.TileIndices)
                {
                    tiles[tileIndex].TerrainIndex = tileTypes[tileIndex];
                    tiles[tileIndex].MatchingNeighbors = model.GetMatchingNeighbors(tileIndex);
                    tiles[tileIndex].State = tileStates[tileIndex];
                }
            };
        }

        public static GameObject CreateTileGameObject(GameObject prefab, Transform parentTransform, int row, int column, int tileIndex, Vector3 centerOffset)
        {
            var tile = ObjectManager.Instantiate(prefab);
            // For example, column 3, row 1, index 7 gives "tile_3,1_7".
            tile.name = String.Format(TILE_NAME_FORMAT, column, row, tileIndex);
            tile.transform.SetParent(parentTransform);

            // Position so that we are linearly centered in a 1x1x1 unit cube centered at (0, 0)
            tile.transform.localPosition = new Vector3(column * TILE_WIDTH_UNITS, 0, -1 * row * TILE_HEIGHT_UNITS) - centerOffset;
            tile.SetActive(true);

            return tile;
        }

        /// <summary>
        /// For a 3 by 3 grid this returns (2, 0, -2). Tile (0,0) then lands at (-2, 0, 2) and tile
        /// (2,2) at (2, 0, -2), symmetric about the parent's origin.
        /// </summary>
        public static Vector3 GetCenterOffset(float widthInTiles, float heightInTiles)
        {
            // Z coordinate is inverted (increases as we move back)
            return new Vector3(widthInTiles * TILE_WIDTH_UNITS / 2 - 1, 0, -1 * heightInTiles * TILE_HEIGHT_UNITS / 2 + 1);
        }
    }
}
