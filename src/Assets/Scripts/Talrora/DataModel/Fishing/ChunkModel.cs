/*
 * Wraps one fishing chunk's stored data: its definition id, the catchables revealed, caught or
 * removed in it, and the debris destroyed in it. Nothing is cached. Each getter deserializes its
 * collection from State every time, and each setter serializes a whole collection back under its
 * own key. Callers therefore read a collection, change it and assign it back.
 */
using System.Collections.Generic;
using gs.data;

namespace Talrora.DataModel.Fishing
{
    public class ChunkModel
    {
        const string FISH_CHUNK_DEF_KEY = "defId";
        const string FISH_REVEALED_CATCHABLES = "revealedcatchables";
        const string FISH_CAUGHT_CATCHABLES = "caughtcatchables";
        const string FISH_REMOVED_CATCHABLES = "removedcatchables";
        const string FISH_DESTROYED_DEBRIS = "destroyeddebris";

        public ChunkModel(object data)
        {
            State = data;
        }

        public ChunkModel(string chunkId)
        {
            State = Data.Obj();
            // Only the caught and debris lists are written here. Revealed and removed catchables
            // stay absent until they are first assigned.
            DefId = chunkId;
            CaughtCatchables = new List<string>();
            DestroyedDebris = new List<string>();
        }

        public object State { get; private set; }

        public string DefId
        {
            get
            {
                return Data.Get<string>(State, FISH_CHUNK_DEF_KEY);
            }

            set
            {
                Data.Set(State, FISH_CHUNK_DEF_KEY, value);
            }
        }

        public IDictionary<string, string> RevealedCatchables
        {
            get
            {
                // Revealed catchables map one string to another, and each value is cast to string
                // on read.
                return IDictionaryDataExtensions.Deserialize<string>(State, FISH_REVEALED_CATCHABLES, x => (string)x);
            }

            set
            {
                value.Serialize(State, FISH_REVEALED_CATCHABLES, x => x);
            }
        }

        public IList<string> CaughtCatchables
        {
            get
            {
                return IListDataExtensions.Deserialize<string>(State, FISH_CAUGHT_CATCHABLES, x => (string)x);
            }
            set
            {
                value.Serialize(State, FISH_CAUGHT_CATCHABLES, x => x);
            }
        }

        public IList<string> RemovedCatchables
        {
            get
            {
                return IListDataExtensions.Deserialize<string>(State, FISH_REMOVED_CATCHABLES, x => (string)x);
            }
            set
            {
                value.Serialize(State, FISH_REMOVED_CATCHABLES, x => x);
            }
        }

        public IList<string> DestroyedDebris
        {
            get
            {
                return IListDataExtensions.Deserialize<string>(State, FISH_DESTROYED_DEBRIS, x => (string)x);
            }
            set
            {
                value.Serialize(State, FISH_DESTROYED_DEBRIS, x => x);
            }
        }
    }
}
