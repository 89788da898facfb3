/*
 * Stores fishing progress under the fishing key of the game's state: a travelled distance, a
 * per-chunk distance and an ordered list of chunks. On read, Chunks wraps each stored entry in a
 * ChunkModel; on assignment it writes each model's State back. AddChunk and RemoveChunk therefore
 * read the list, change it and assign it back.
 */
using System.Collections.Generic;
using Talrora.Managers;
using gs.data;

namespace Talrora.DataModel.Fishing
{
    public class FishingModel : BaseModel
    {
        const string FISHING_STATE_KEY = "fishing";
        const string FISHING_DIST_KEY = "dist";
        const string FISHING_CHUNK_DIST_KEY = "chunkdist";
        const string FISH_CHUNKS_KEY = "chunks";
        const string FISH_CATCHABLES_KEY = "catchables";
        const string FISH_DESTROYED_DEBRIS = "destroydebris";

        public FishingModel()
        {
            fullStatePath = FISHING_STATE_KEY;

            // On first run this creates the dictionary, attaches it to TalroraDataManager.State
            // and sets both distances to 0, so later Data.Get reads find values.
            if (!HasStateData)
            {
                stateData = (Dictionary<string, object>) Data.Obj();
                Data.Set(TalroraDataManager.State, FISHING_STATE_KEY, stateData);
                Distance = 0;
                ChunkDist = 0;
            }
        }

        public float Distance
        {
            get
            {
                return Data.Get<float>(State, FISHING_DIST_KEY);
            }
            set
            {
                Data.Set(State, FISHING_DIST_KEY, value);
            }
        }

        public float ChunkDist
        {
            get
            {
                return Data.Get<float>(State, FISHING_CHUNK_DIST_KEY);
            }
            set
            {
                Data.Set(State, FISHING_CHUNK_DIST_KEY, value);
            }
        }

        public IList<ChunkModel> Chunks
        {
            get
            {
                return IListDataExtensions.Deserialize<ChunkModel>(stateData, FISH_CHUNKS_KEY, x => new ChunkModel(x));
            }
            set
            {
                value.Serialize(stateData, FISH_CHUNKS_KEY, x => x.State);
            }
        }

        public void AddChunk(string chunkId)
        {
            var chunks = Chunks;
            var chunk = new ChunkModel(chunkId);
            chunks.Add(chunk);
            Chunks = chunks;
        }

        /// <summary>
        /// The index is a position in the stored order of Chunks. An out-of-range index makes
        /// RemoveAt throw before anything is written back.
        /// </summary>
        public void RemoveChunk(int index)
        {
            var chunks = Chunks;
            chunks.RemoveAt(index);
            Chunks = chunks;
        }
    }
}
