/*
 * A scriptable asset describing one terrain look. It holds entries that pick sprites by which
 * neighbors match, plus optional sub-object prefabs, one of which is picked at random per
 * instantiation.
 */
using System;
using System.Linq;
using Core;
using Talrora.DataModel.Terrain;
using UnityEngine;
using Random = System.Random;

namespace Talrora.GameStates.World.Terrain
{
    [CreateAssetMenu(fileName = "TerrainSet", menuName = "Terrain/Terrain Set")]
    public class TerrainSet : ScriptableObject
    {
        [Serializable]
        public class Entry
        {
            [SerializeField]
            private int matchingNeighbors;
            public NeighborFlags MatchingNeighbors { get { return (NeighborFlags)matchingNeighbors; } }

            [SerializeField]
            private int differentNeighbors;
            public NeighborFlags DifferentNeighbors { get { return (NeighborFlags)differentNeighbors; } }

            [SerializeField]
            private Sprite[] baseSprites;
            public Sprite[] BaseSprites { get { return baseSprites; } }

            [SerializeField]
            private Sprite[] doodadSprites;
            public Sprite[] DoodadSprites { get { return doodadSprites; } }
        }

        [SerializeField]
        private Entry[] entries;

        [SerializeField]
        private TerrainTileSubObject[] subObjects;

        /// <summary>
        /// Returns null when there are no sub-objects. Without a supplied generator a new
        /// System.Random is created, and Next picks an index from 0 to Length - 1.
        /// </summary>
        public TerrainTileSubObject InstantiateSubObject(Random rng = null)
        {
            if (subObjects == null || subObjects.Length == 0)
                return null;
            rng = rng ?? new Random();
            return GameObjectUtils.InstantiateByComponent(subObjects[rng.Next(subObjects.Length)]);
        }

        public Entry GetEntryByNeighbors(NeighborFlags neighborFlags)
        {
            // The first entry wins whose matching bits are all set in the flags and whose
            // different bits are all clear, so entry order matters. Null means no entry fits. For
            // example, flags 0101 fit an entry with matching 0001 and different 0010.
            return entries.FirstOrDefault(entry =>
                (neighborFlags & entry.MatchingNeighbors) == entry.MatchingNeighbors &&
                (~neighborFlags & entry.DifferentNeighbors) == entry.DifferentNeighbors);
        }
    }
}
