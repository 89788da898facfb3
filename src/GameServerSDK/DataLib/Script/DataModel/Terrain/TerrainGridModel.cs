/*
 * Keeps per-tile terrain types and states for a grid measured in cells, grouping cells into 2x2
 * tiles and 4x4 blocks through two GridTranslation instances over the same cell grid. Types come
 * from a configured list indexed by block, with per-block overrides in state, and are cached per
 * tile at construction. Every type or state change is applied to whole blocks, whatever unit the
 * caller names. Each change is then reported through TilesChanged with the changed tiles and their
 * neighbours.
 */
using gs.data;
using gs.log;
using gs.util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talrora.DataModel.Terrain {
    public class TerrainGridModel : BaseModel {

        private static readonly Logger logger = gs.LoggerFactory.GetLogger<TerrainGridModel>();

        public const int TILE_WIDTH_IN_CELLS = 2;
        public const int TILE_HEIGHT_IN_CELLS = 2;
        /// <summary>
        /// A block is therefore 2x2 tiles, so each block owns four tiles.
        /// </summary>
        public const int BLOCK_WIDTH_IN_CELLS = 4;
        public const int BLOCK_HEIGHT_IN_CELLS = 4;

        public const string SEED_CONFIG_KEY = "seed";
        public const string TYPES_CONFIG_KEY = "types";

        private readonly GridTranslation cellsToTiles;
        private readonly GridTranslation cellsToBlocks;

        private readonly int seedConfig;
        private readonly IList<int> terrainTypesConfig;

        /// <summary>
        /// Indexed per tile in row-major order, with Width tiles per row.
        /// </summary>
        private int[] tileTypes;
        private TerrainState[] tileStates;

        public TerrainGridModel(
                int heightInCells,
                int widthInCells,
                IDictionary<string, object> config,
                IDictionary<string, object> state) {
            this.configData = config;
            this.stateData = state;

            this.seedConfig = (int) Data.Get<long>(this.Config, SEED_CONFIG_KEY);
            // Each entry is unboxed as long before narrowing, so entries must be boxed longs; any
            // other boxed numeric type throws InvalidCastException.
            this.terrainTypesConfig = Data
                .Get<IList<object>>(this.Config, TYPES_CONFIG_KEY)
                .Select(x => (int) (long) x)
                .ToArray();
            
            this.cellsToTiles = new GridTranslation(
                widthInCells,
                heightInCells,
                TILE_WIDTH_IN_CELLS,
                TILE_HEIGHT_IN_CELLS);
            // The cell width and height must be multiples of 4 or this constructor throws.
            // CacheTileTypes below needs both translations and the types list already assigned.
            this.cellsToBlocks = new GridTranslation(
                widthInCells,
                heightInCells,
                BLOCK_WIDTH_IN_CELLS,
                BLOCK_HEIGHT_IN_CELLS);

            this.tileTypes = this.CacheTileTypes(cellsToTiles.CoarseWidth, cellsToTiles.CoarseHeight);
            this.tileStates = new TerrainState[cellsToTiles.CoarseWidth * cellsToTiles.CoarseHeight];
        }

        /// <summary>
        /// Event payload that also serves as the IContext returned by the setters, carrying the
        /// affected tile indices and an applied signal.
        /// </summary>
        public class TilesChangedEventArgs : EventArgs, IContext {
            
            private EventHandler applied;

            private bool alreadyApplied;

            public TilesChangedEventArgs(IEnumerable<int> tileIndices) {
                this.TileIndices = tileIndices;
            }

            public IEnumerable<int> TileIndices {
                get;
                private set;
            }

            public event EventHandler Applied {
                add {
                    applied += value;
                    // A handler added after Apply runs at once, so late subscribers still receive
                    // the signal.
                    if (alreadyApplied) {
                        value.Invoke(this, EventArgs.Empty);
                    }
                }
                remove {
                    applied -= value;
                }
            }

            public void Apply() {
                alreadyApplied = true;
                applied?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler<TilesChangedEventArgs> TilesChanged = delegate {};

        public static IEnumerable<NeighborFlags> AllNeighbors {
            get {
                // Visits each single-bit value from East up to Southeast by doubling. This relies
                // on the enum values being powers of two, with East lowest and Southeast highest.
                for (var neighbor = NeighborFlags.East; neighbor <= NeighborFlags.Southeast; neighbor = (NeighborFlags) ((int) neighbor << 1)) {
                    yield return neighbor;
                }
            }
        }

        public int Width {
            get { return cellsToTiles.CoarseWidth; }
        }

        public int Height {
            get { return cellsToTiles.CoarseHeight; }
        }

        public int Seed {
            get { return this.seedConfig; }
        }

        /// <summary>
        /// Returns the live array, not a copy; writes through it bypass TilesChanged.
        /// </summary>
        public int[] TileTypes {
            get { return this.tileTypes; }
        }

        public TerrainState[] TileStates {
            get { return this.tileStates; }
        }

        public bool IsTileIndexABlockRoot(int tileIndex) {
            // True only for the top-left tile of its block: the tile is mapped to its block and
            // back to that block's root tile. With cells 8 wide, tile 2 maps to block 1, whose
            // root is tile 2 again, while tile 5 maps to block 0, whose root is tile 0.
            return tileIndex == GridTranslation.CrossTranslateRootCoarseIndex(
                GridTranslation.CrossTranslateRootCoarseIndex(tileIndex, cellsToTiles, cellsToBlocks), cellsToBlocks, cellsToTiles);
        }

        public IContext SetTypeByCell(int cellIndex, int type) {
            return this.SetTypeByBlock(this.cellsToBlocks.FineIndexToCoarseIndex(cellIndex), type);
        }

        /// <summary>
        /// Only the tile's root cell is used to find the block, so the new type covers the whole
        /// block, not just this tile.
        /// </summary>
        public IContext SetTypeByTile(int tileIndex, int type) {
            return this.SetTypeByBlock(
                GridTranslation.CrossTranslateRootCoarseIndex(tileIndex, this.cellsToTiles, this.cellsToBlocks),
                type);
        }

        public IContext SetTypeByBlock(int blockIndex, int type) {
            // ToArray fixes the block's four tiles once; otherwise the loop and InvalidateTiles
            // would each re-run the lazy translation.
            var tileIndicesArray = GridTranslation.CrossTranslateCoarseIndex(blockIndex, this.cellsToBlocks, this.cellsToTiles).ToArray();
            foreach (var tileIndex in tileIndicesArray) {
                this.tileTypes[tileIndex] = type;
            }

            // The override is stored under the block's state key, the same key CacheTileTypes
            // reads at construction, with the configured default's Equals passed along.
            this.SetStateProperty<int>(BlockIndexToStatePath(blockIndex), type,
                     this.terrainTypesConfig[blockIndex].Equals);

            return this.InvalidateTiles(tileIndicesArray);
        }

        public IContext SetTileStateByCells(IEnumerable<int> cellIndices, TerrainState state) {
            return this.SetTileStateByBlocks(this.cellsToBlocks.FineIndicesToCoarseIndices(cellIndices), state);
        }

        /// <summary>
        /// A tile stands for its whole block, so every tile of each touched block gets the state;
        /// tiles in the same block collapse to one block.
        /// </summary>
        public IContext SetTileStateByTiles(IEnumerable<int> tileIndices, TerrainState state) {
            return this.SetTileStateByBlocks(
                GridTranslation.CrossTranslateCoarseIndices(tileIndices, this.cellsToTiles, this.cellsToBlocks),
                state);
        }

        public IContext SetTileStateByBlocks(IEnumerable<int> blockIndices, TerrainState state) {
            var tileIndicesArray = GridTranslation.CrossTranslateCoarseIndices(
                blockIndices, this.cellsToBlocks, this.cellsToTiles).ToArray();
            foreach (var index in tileIndicesArray) {
                logger.Info("Setting tile index {0} state to {1}", index, state);
                this.tileStates[index] = state;
            }

            return this.InvalidateTiles(tileIndicesArray);
        }

        public IEnumerable<NeighborFlags> GetNeighbors(int index) {
            // Directions whose offset is zero at an edge fail the inequality test, and the
            // validity check bounds the rest. With 4 tiles per row and 3 rows, tile 3 yields West,
            // Southwest and South.
            for (var neighbor = NeighborFlags.East; neighbor <= NeighborFlags.Southeast; neighbor = (NeighborFlags) ((int) neighbor << 1)) {
                var relativeIndex = index + RelativeTileIndex(index, neighbor);
                if (index != relativeIndex && TileIndexIsValid(relativeIndex)) {
                    yield return neighbor;
                }
            }
        }

        public IEnumerable<int> GetNeighborIndices(int index) {
            return GetNeighbors(index)
                .Select(neighbor => index + RelativeTileIndex(index, neighbor));
        }

        /**
            Returns matching neighbors. A neighbor matches when it has the same state as the tile; if that state is empty, the neighbor must also have the same type, so that tiles of different types don't connect to each other.
         */
        public NeighborFlags GetMatchingNeighbors(int index) {
            var neighbors = NeighborFlags.None;
            var type = this.tileTypes[index];
            var state = this.tileStates[index];

            foreach (var neighbor in AllNeighbors) {
                var neighborIndex = index + RelativeTileIndex(index, neighbor);
                // At an edge the offset is zero, so the neighbour is the tile itself and that
                // direction counts as matching; sides facing off the grid always set their bit.
                if (neighborIndex == index || (this.tileStates[neighborIndex] == state && (state != TerrainState.Empty || this.tileTypes[neighborIndex] == type))) {
                    neighbors |= neighbor;
                }
            }

            return neighbors;
        }

        /// <summary>
        /// Walks the tiles row by row, so tileIndex equals row * width + column. Each tile takes
        /// its block's state override if one exists, otherwise the block's configured type.
        /// </summary>
        int[] CacheTileTypes(int width, int height) {
            var tileTypes = new int[width * height];
            var tileIndex = 0;
            for (var row = 0; row < height; row++) {
                for (var column = 0; column < width; column++) {
                    var blockIndex = GridTranslation.CrossTranslateRootCoarseIndex(tileIndex, this.cellsToTiles, this.cellsToBlocks);
                    var overriddenTerrainType = this.HasStateData ?
                        Data.Opt<int>(this.State, this.BlockIndexToStatePath(blockIndex), this.terrainTypesConfig[blockIndex]) :
                        this.terrainTypesConfig[blockIndex];

                    tileTypes[tileIndex] = overriddenTerrainType;
                    tileIndex++;
                }
            }
            return tileTypes;
        }

        /// <summary>
        /// Returns the index offset to the neighbouring tile, or 0 when that neighbour would lie
        /// off the grid or wrap into another row. With width 4, Northeast of tile 5 is -(4 - 1) =
        /// -3, giving tile 2; any direction not handled below also gives 0.
        /// </summary>
        int RelativeTileIndex(int index, NeighborFlags direction) {
            var width = this.cellsToTiles.CoarseWidth;
            var height = this.cellsToTiles.CoarseHeight;

            switch (direction) {
                case NeighborFlags.East:
                    return (index % width != width - 1 ? 1 : 0);
                case NeighborFlags.Northeast:
                    return (index % width != width - 1 && index >= width ? - (width - 1) : 0);
                case NeighborFlags.North:
                    return (index >= width ? -width : 0);
                case NeighborFlags.Northwest:
                    return (index % width != 0 && index >= width ? - (width + 1) : 0);
                case NeighborFlags.West:
                    return (index % width != 0 ? -1 : 0);
                case NeighborFlags.Southwest:
                    return (index % width != 0 && index < (width * (height - 1)) ? width - 1 : 0);
                case NeighborFlags.South:
                    return (index < (width * (height - 1)) ? width : 0);
                case NeighborFlags.Southeast:
                    return (index % width != width - 1 && index < (width * (height - 1)) ? width + 1 : 0);
            }
            return 0;
        }

        bool TileIndexIsValid(int index) {
            return index >= 0 && index < this.cellsToTiles.CoarseHeight * this.cellsToTiles.CoarseWidth;
        }

        string BlockIndexToStatePath(int blockIndex) {
            return "b" + blockIndex;
        }

        TilesChangedEventArgs InvalidateTiles(int[] tileIndices) {
            // Holds the changed tiles plus each one's neighbours, each once. The query is
            // deferred, so it is evaluated whenever TileIndices is enumerated.
            var args = new TilesChangedEventArgs(
                tileIndices.Concat(
                    tileIndices.SelectMany(tileIndex => GetNeighborIndices(tileIndex))).Distinct());
            TilesChanged(this, args);
            return args;
        }
    }
}
