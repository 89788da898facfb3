/*
 * Renders one terrain tile: a base sprite, doodad sprites and an optional animated sub-object, all
 * chosen from a TerrainSet. Each public setter calls Refresh only when its value actually changes,
 * so setting several properties in a row redraws once per change. Refresh picks the set and entry,
 * then hands off to RefreshDoodads and RefreshSubObjects, which reuse or discard previously
 * created children.
 */
using System;
using System.Collections.Generic;
using Core;
using gs;
using Talrora.DataModel.Terrain;
using Talrora.Managers;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Talrora.GameStates.World.Terrain
{
    public class TerrainTile : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer baseSpriteRenderer;

        [SerializeField]
        private SpriteRenderer floodSpriteRenderer;
    
        [SerializeField]
        private Transform doodadRoot;

        private static gs.log.Logger logger = LoggerFactory.GetLogger<TerrainTile>();

        /// <summary>
        /// -1 means no terrain type is assigned, and Refresh then hides the base sprite unless a
        /// special state supplies the set.
        /// </summary>
        private int terrainIndex = -1;
        public int TerrainIndex
        {
            get { return terrainIndex; }
            set
            {
                if (terrainIndex != value)
                {
                    terrainIndex = value;
                    Refresh();
                }
            }
        }

        private NeighborFlags matchingNeighbors;
        public NeighborFlags MatchingNeighbors
        {
            get { return matchingNeighbors; }
            set
            {
                if (matchingNeighbors != value)
                {
                    matchingNeighbors = value;
                    Refresh();
                }
            }
        }

        private Vector2[] doodadOffsets;
        public Vector2[] DoodadOffsets
        {
            get { return doodadOffsets; }
            set
            {
                if (doodadOffsets != value)
                {
                    doodadOffsets = value;
                    Refresh();
                }
            }
        }

        private int doodadOrderSeed;
        public int DoodadOrderSeed
        {
            get { return doodadOrderSeed; }
            set
            {
                if (doodadOrderSeed != value)
                {
                    doodadOrderSeed = value;
                    Refresh();
                }
            }
        }

        private TerrainState state;
        public TerrainState State
        {
            get { return state; }
            set
            {
                if (state != value)
                {
                    state = value;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// A pool of doodad renderers under doodadRoot that grows and shrinks to the current doodad
        /// count instead of being rebuilt.
        /// </summary>
        private List<SpriteRenderer> doodadSprites = new List<SpriteRenderer>();
        /// <summary>
        /// Cleared before each insertion, so it holds at most one sub-object, keyed by the set it
        /// came from.
        /// </summary>
        private Dictionary<TerrainSet, TerrainTileSubObject> subObjects = new Dictionary<TerrainSet, TerrainTileSubObject>();

        private bool showSubObjects;
        public bool ShowSubObjects
        {
            get { return showSubObjects; }
            set
            {
                if (showSubObjects != value)
                {
                    showSubObjects = value;
                    Refresh();
                }
            }
        }

        public void Refresh()
        {
            TerrainSet set;
            // A special state overrides the terrain type, but only when some neighbor flags are
            // set. Returning early below leaves the existing doodads and sub-object untouched.
            if (matchingNeighbors != 0 && state != TerrainState.None)
            {
                set = TerrainManager.GetSpecialTerrainSet(state);
            }
            else if (matchingNeighbors != 0 && terrainIndex >= 0)
            {
                set = TerrainManager.TerrainSets[terrainIndex];
            }
            else
            {
                baseSpriteRenderer.gameObject.SetActive(false);
                return;
            }

            var entry = set.GetEntryByNeighbors(matchingNeighbors);
            if (entry == null)
            {
                logger.Error("No terrain entry in set {0} for neighbors {1} ({2})", set.name, matchingNeighbors, (int)matchingNeighbors);
                // Without an entry nothing else is updated, so the previous base sprite, doodads
                // and sub-object stay as they were.
                return;
            }
            var tileSprites = entry.BaseSprites;
            // The base sprite comes from the unseeded global generator, so it can change on every
            // refresh.
            var tileSprite = tileSprites[Random.Range(0, tileSprites.Length)];
            baseSpriteRenderer.sprite = tileSprite;
            baseSpriteRenderer.gameObject.SetActive(true);

            RefreshDoodads(entry, tileSprite);
            RefreshSubObjects(set);
        }

        private void RefreshDoodads(TerrainSet.Entry terrainEntry, Sprite tileSprite)
        {
            // The number shown is capped by both the entry's sprite count and the precomputed
            // offsets; for example, 4 sprites and 2 offsets show 2.
            var doodadCount = terrainEntry.DoodadSprites == null || doodadOffsets == null || doodadRoot == null ? 0
                : Math.Min(terrainEntry.DoodadSprites.Length, doodadOffsets.Length);
            if (doodadCount > 0)
            {
                // Seeding with doodadOrderSeed gives the same shuffled order on every refresh. The
                // shuffle works on a local copy that shadows the renderer list field, so the set's
                // own array keeps its order.
                var rng = new System.Random(doodadOrderSeed);
                var doodadSprites = new Sprite[terrainEntry.DoodadSprites.Length];
                Array.Copy(terrainEntry.DoodadSprites, doodadSprites, doodadSprites.Length);
                for (var i = 0; i < doodadSprites.Length; i++)
                {
                    var swapIndex = rng.Next(doodadSprites.Length);
                    var swap = doodadSprites[i];
                    doodadSprites[i] = doodadSprites[swapIndex];
                    doodadSprites[swapIndex] = swap;
                }

                // Renderers are created only for slots beyond the current pool, and sortingOrder
                // -2 is set once here.
                for (var i = this.doodadSprites.Count; i < doodadCount; i++)
                {
                    var sprite = new GameObject("doodad");
                    sprite.layer = doodadRoot.gameObject.layer;
                    sprite.transform.SetParent(doodadRoot, false);
                    var renderer = sprite.AddComponent<SpriteRenderer>();
                    renderer.sortingOrder = -2;
                    this.doodadSprites.Add(renderer);
                }

                for (var i = 0; i < doodadCount; i++)
                {
                    this.doodadSprites[i].sprite = doodadSprites[i];

                    var tileBounds = tileSprite.bounds;
                    var doodadBounds = doodadSprites[i].bounds;
                    // Shrinking the tile bounds by the doodad's half-size keeps the whole doodad
                    // inside the tile. Tile x from -1 to 1 with extents 0.25 becomes -0.75 to
                    // 0.75, and offset x 0.5 places the doodad at 0.
                    tileBounds.Expand(-1 * doodadBounds.extents);

                    this.doodadSprites[i].transform.localPosition =
                        new Vector3(Mathf.Lerp(tileBounds.min.x, tileBounds.max.x, doodadOffsets[i].x),
                            Mathf.Lerp(tileBounds.min.y, tileBounds.max.y, doodadOffsets[i].y),
                            0);
                }
            }
            // Renderers left over from an earlier, larger count are destroyed and removed,
            // including all of them when the count is zero.
            if (this.doodadSprites.Count > doodadCount)
            {
                for (var i = doodadCount; i < this.doodadSprites.Count; i++)
                {
                    Destroy(this.doodadSprites[i].gameObject);
                }
                this.doodadSprites.RemoveRange(doodadCount, this.doodadSprites.Count - doodadCount);
            }
        }

        private void RefreshSubObjects(TerrainSet terrainSet)
        {
            // A shown sub-object from the same set is kept. Any other case destroys the current
            // one with its exit animation and, if sub-objects are shown, spawns a fresh one.
            if (showSubObjects && subObjects.ContainsKey(terrainSet))
                return;
            foreach (var subObject in subObjects.Values)
                subObject.Destroy();
            subObjects.Clear();
            if (showSubObjects)
            {
                var subObject = terrainSet.InstantiateSubObject();
                // When the set has no sub-objects nothing is stored, so the next refresh tries
                // again.
                if (subObject != null)
                {
                    subObject.transform.SetParent(transform, false);
                    GameObjectUtils.ResetTransform(subObject.gameObject);
                    subObjects[terrainSet] = subObject;
                }
            }
        }

        private void Awake()
        {
            floodSpriteRenderer.gameObject.SetActive(false);
        }
    }
}
