#region using
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.AssetManager;
using gs;
using gs.data;
using gs.log;
using Talrora.DataModel;
using Talrora.DataModel.Fishing;
using Talrora.GameStates.World.Actions;
using Talrora.Managers;
using Talrora.Tracking;
using UnityEngine;
#endregion

namespace Talrora.GameStates.World.Fishing
{
    /// <summary>
    /// Handles all updates in fishing, including but not limited to progress updates
    /// etc.
    /// </summary>
    public class FishingController
    {
        private const string FISHING_CONFIG_PATH = "fishing";

        /// <summary>
        /// Negative on purpose: a chunk counts as complete only once ChunkDist passes its width
        /// plus 5. For example, a 30-wide chunk is complete beyond 35.
        /// </summary>
        private const float FISH_DESPAWN_X = -5.0f;
        /// <summary>
        /// NewChunkNeeded keeps requesting chunks until the track still ahead of the player is at
        /// least this long.
        /// </summary>
        public const float MIN_CHUNKS_SIZE = 45.0f;

        private static gs.log.Logger logger = LoggerFactory.GetLogger<FishingController>();

        private FishingDef fishingDef;
        private FishingModel fishingModel;

        /// <summary>
        /// Shuffled bag of chunk ids that are eligible for the player level. Ids are drawn from the
        /// end, and the bag is refilled only once it is empty, so each id appears once per refill.
        /// </summary>
        private List<string> randomNoRepeatChunksIds = new List<string>();

        private ChunkDef currentChunk;
        private List<ChunkObjectDef> currentObjects;

        private FishingAction fishingAction;

        public FishingDef Def { get { return fishingDef; } }
        public FishingModel Model { get { return fishingModel; } }
        public FishingAction FishingAction { get { return fishingAction; } }

        public static IEnumerable<string> GetAllAssets(object config)
        {
            // Builds its own FishingDef from the given config rather than using an initialised
            // controller. Distinct drops asset names that several chunks share.
            List<string> assets = new FishingDef(Data.Opt<object>(config, FISHING_CONFIG_PATH, null)).AllAssets.Distinct().ToList();
            assets.Add("FishingUI");
            return assets;
        }

        #region Init/Dispose

        /// <summary>
        /// Replaces any previous def and model, then fills the starting chunks through ValidateAll.
        /// </summary>
        public void Init(FishingAction fishingAction)
        {
            this.fishingAction = fishingAction;

            fishingDef = new FishingDef(Data.Opt<object>(TalroraDataManager.Config, FISHING_CONFIG_PATH, null));
            fishingModel = new FishingModel();

            ValidateAll();
        }

        private void ValidateAll()
        {
            // Removal runs first, so NewChunkNeeded measures from a ChunkDist that has already
            // been rebased past completed chunks.
            RemoveOldChunks();
            AddNewChunks();
        }

        #endregion

        #region Actions

        /// <summary>
        /// Catches the given catchable guid. If it has been revealed, a fish will
        /// also be assigned to it
        /// </summary>
        /// <param name="chunkIndex">Index of chunk the catchable was found in</param>
        /// <param name="catchableGuid">GUID of catchable</param>
        /// <param name="fishingToolDef">Def of the fishing tool that catches it</param>
        /// <returns>VO with all data relating to the fishing result</returns>
        public CatchableVO CatchCatchable(int chunkIndex, string catchableGuid, FishingToolDef fishingToolDef)
        {
            if (chunkIndex >= fishingModel.Chunks.Count)
            {
                logger.Error("chunk index out of range");
                return null;
            }
            var chunkModel = fishingModel.Chunks[chunkIndex];
            CatchableVO vo = new CatchableVO();

            // First update model
            var caughtCatchables = chunkModel.CaughtCatchables;
            var revealedCatchables = chunkModel.RevealedCatchables;

            caughtCatchables.Add(catchableGuid);

            // A revealed catchable keeps the fish rolled when it was revealed, and it leaves the
            // revealed map. Anything else rolls a fish now, which can be null if no weighted def
            // is returned.
            if (revealedCatchables.ContainsKey(catchableGuid))
            {
                vo.FishId = revealedCatchables[catchableGuid];
                revealedCatchables.Remove(catchableGuid);
            }
            else
            {
                vo.FishId = GetFishId();
            }

            chunkModel.CaughtCatchables = caughtCatchables;
            chunkModel.RevealedCatchables = revealedCatchables;

            // Then return result
            vo.GreatCatch = FishingManager.IsGreatCatch(fishingToolDef);
            // The same amount goes to the inventory and to tracking. It is GreatCatchAmount on a
            // great catch, and 1 otherwise.
            vo.FishAmount = vo.GreatCatch ? FishingManager.GreatCatchAmount : 1;
            vo.Caught = true;

            // Update inventory
            var delta = InventoryManager.AddFishingInventoryItem(vo.FishId, vo.FishAmount);
            // Only a returned delta is applied.
            if (delta != null)
            {
                delta.Apply();
            }

            // track
            ActionTracker.Track(ActionTracker.ConstructPath("num-fish-caught"), vo.FishAmount);

            return vo;
        }

        /// <summary>
        /// Reveals the given catchable guid. This means when the player catches it,
        /// it will contain a fish
        /// </summary>
        /// <param name="chunkIndex">Index of chunk the catchable was found in</param>
        /// <param name="catchableGuid">GUID of catchable</param>
        /// <param name="fishingToolDef">Def of the fishing tool that catches it</param>
        /// <returns>VO with all data relating to the fishing result</returns>
        public CatchableVO RevealFish(int chunkIndex, string catchableGuid, FishingToolDef fishingToolDef)
        {
            var chunkModel = fishingModel.Chunks[chunkIndex];

            // Generate fish
            string fishId = GetFishId();

            // Update model
            var revealedCatchables = chunkModel.RevealedCatchables;
            revealedCatchables.Add(catchableGuid, fishId);
            chunkModel.RevealedCatchables = revealedCatchables;

            // Nothing is awarded here. The fish reaches the inventory only when CatchCatchable
            // later runs on this guid.
            return new CatchableVO(fishId, false, 0, false);
        }

        /// <summary>
        /// Removes the catchable from the chunk permanently
        /// </summary>
        /// <param name="chunkIndex">Index of chunk the catchable was found in</param>
        /// <param name="catchableGuid">GUID of catchable</param>
        public void RemoveFish(int chunkIndex, string catchableGuid)
        {
            var chunkModel = fishingModel.Chunks[chunkIndex];

            var removedCatchables = chunkModel.RemovedCatchables;
            removedCatchables.Add(catchableGuid);
            chunkModel.RemovedCatchables = removedCatchables;
        }

        public void DestroyDebris(int chunkIndex, string obstacleGuid)
        {
            if (chunkIndex >= fishingModel.Chunks.Count)
            {
                logger.Error("chunk index out of range");
                return;
            }

            var chunkModel = fishingModel.Chunks[chunkIndex];

            var destroyedObstacles = chunkModel.DestroyedDebris;
            destroyedObstacles.Add(obstacleGuid);
            chunkModel.DestroyedDebris = destroyedObstacles;
        }

        #endregion

        #region Chunks/Objects

        /// <summary>
        /// ChunkDist is distance into the first chunk, while Distance is total travel. New chunks
        /// are added before FISH_MOVE_EVENT, and chunks that have scrolled off are removed only
        /// after it.
        /// </summary>
        public void Move(float dist)
        {
            fishingModel.Distance += dist;
            fishingModel.ChunkDist += dist;
            AddNewChunks();

            GlobalEventDispatcher.DispatchEvent("FISH_MOVE_EVENT", dist);

            RemoveOldChunks();
        }

        /// <summary>
        /// Generates a random fish id using weighted probabilities
        /// </summary>
        public string GetFishId()
        {
            var fishDef = FishingManager.GetWeightedRandomFishItemDef();
            return fishDef != null ? fishDef.Id : null;
        }

        #endregion

        #region Logic

        private void AddNewChunks()
        {
            // If CreateNewChunk adds nothing (no legal chunk), stop. Otherwise NewChunkNeeded
            // would stay true and this would loop forever.
            while (NewChunkNeeded())
            {
                int chunkCount = fishingModel.Chunks.Count;
                CreateNewChunk();
                if (fishingModel.Chunks.Count == chunkCount)
                {
                    break;
                }
            }
        }

        private void RemoveOldChunks()
        {
            float distFromStart = fishingModel.ChunkDist;
            // Only a leading run of completed chunks is removed. The first chunk still on screen
            // ends the loop.
            for (int i = 0; i < fishingModel.Chunks.Count; ++i)
            {
                var existingChunkModel = fishingModel.Chunks[i];
                if (IsChunkComplete(existingChunkModel.DefId, distFromStart))
                {
                    var def = fishingDef.Chunks[existingChunkModel.DefId];
                    // Subtracting the removed width rebases the distance onto the start of the
                    // next chunk.
                    distFromStart -= def.Width;
                    fishingModel.RemoveChunk(i);
                    GlobalEventDispatcher.DispatchEvent("FISH_CHUNK_REMOVED", i);
                }
                else
                {
                    break;
                }
            }

            fishingModel.ChunkDist = distFromStart;
        }

        private bool IsChunkComplete(string chunkId, float distFromStart)
        {
            var def = fishingDef.Chunks[chunkId];
            // Example: width 30 with distFromStart 36 gives 36 > 35, so the chunk is complete.
            return distFromStart > def.Width - FISH_DESPAWN_X;
            // Will be complete when distFromStart if slightly past the width, meaning the chunk
            // is now off screen on the left.
        }

        private bool NewChunkNeeded()
        {
            // Zero chunks means we need one now
            if (fishingModel.Chunks.Count == 0)
            {
                return true;
            }

            // Calculate how much free space before the end of the chunk path.
            // This factors in the distance travelled forward by way of the initial
            // chunk offset, and the chunks in memory.
            float remainingLength = fishingDef.Chunks[fishingModel.Chunks[0].DefId].Width - fishingModel.ChunkDist;
            // Example: first chunk width 30 and ChunkDist 10 leave 20, and a second chunk of 20
            // gives 40. Since 40 < 45, another chunk is needed.
            for (int i = 1; i < fishingModel.Chunks.Count; ++i)
            {
                remainingLength += fishingDef.Chunks[fishingModel.Chunks[i].DefId].Width;
            }

            // Return if a new chunk is needed due to lack of free space at the end.
            return remainingLength < MIN_CHUNKS_SIZE;
        }

        private void CreateNewChunk()
        {
            int playerLevel = PlayerModel.Instance.Level;

            string chunkToAddId = null;
            // On refill, the current last chunk is left out so the same chunk never follows itself
            // across a refill.
            if (randomNoRepeatChunksIds.Count == 0)
            {
                string curChunkId = string.Empty;
                if (fishingModel.Chunks.Count > 0)
                {
                    curChunkId = fishingModel.Chunks.Last().DefId;
                }

                // Keeps chunks whose LevelRange holds the player level, then shuffles them by
                // ordering on a random key.
                randomNoRepeatChunksIds = fishingDef.Chunks
                  .Where(kvp => kvp.Value.LevelRange.IsWithin(playerLevel))
                  .OrderBy(x => UnityEngine.Random.value)
                  .Select(x => x.Key)
                  .Where(x => x != curChunkId).ToList();
            }

            if (randomNoRepeatChunksIds.Count != 0)
            {
                chunkToAddId = randomNoRepeatChunksIds[randomNoRepeatChunksIds.Count - 1];
                randomNoRepeatChunksIds.RemoveAt(randomNoRepeatChunksIds.Count - 1);
            }

            // Empty when no chunk fits the level, or when the only one fits but is already last.
            // Nothing is added, and AddNewChunks then stops.
            if (!string.IsNullOrEmpty(chunkToAddId))
            {
                fishingModel.AddChunk(chunkToAddId);

                // Event data is the index of the chunk just appended.
                var eventData = fishingModel.Chunks.Count - 1;
                GlobalEventDispatcher.DispatchEvent("FISH_CHUNK_CREATED", eventData);
            }
            else
            {
                logger.Error("Cannot find legal chunk for player");
            }
        }

        #endregion

    }
}
