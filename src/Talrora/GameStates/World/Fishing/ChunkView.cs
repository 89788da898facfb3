/*
 * Builds and tracks the views for one stretch of the fishing path. Init places the chunk at a
 * world spawn point. It then instantiates a view for each catchable and obstacle in the chunk def,
 * skipping any that the chunk model records as caught, removed or destroyed. Each view gets
 * RemoveChunkObject as its removal callback, so a finished view reports its guid back here to be
 * disposed, destroyed and dropped. UpdateChunkIndex keeps every view's ChunkIndex in step with
 * this chunk, and Dispose must come last because it nulls the view list.
 */
#region using
using System.Collections.Generic;
using Core.AssetManager;
using Talrora.DataModel.Fishing;
using UnityEngine;
#endregion

namespace Talrora.GameStates.World.Fishing
{
    public class ChunkView : MonoBehaviour
    {
        private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<ChunkView>();
        /// <summary>
        /// Position of this chunk in the model's chunk list, copied into each child view as its
        /// ChunkIndex.
        /// </summary>
        private int index;

        public List<ChunkObjectView> ChunksObjects { get { return chunkObjects; } }
        private List<ChunkObjectView> chunkObjects = new List<ChunkObjectView>();

        #region Init/Dispose

        /// <summary>
        /// Initialize the objects
        /// </summary>
        public void Init(FishingRoot root, ChunkDef chunkDef, ChunkModel chunkModel, int index, Vector3 spawnPoint)
        {
            this.index = index;

            transform.position = spawnPoint;

            var catchablesDef = chunkDef.Catchables;
            foreach (var guid in catchablesDef.Keys)
            {
                // Catchables already caught or permanently removed stay gone when the chunk is
                // rebuilt.
                if (chunkModel.CaughtCatchables.Contains(guid) || chunkModel.RemovedCatchables.Contains(guid))
                {
                    continue;
                }

                // A catchable revealed earlier gets its stored fish id back; otherwise FishId
                // stays unset.
                var catchableVo = new CatchableVO();
                string fishId;
                if (chunkModel.RevealedCatchables.TryGetValue(guid, out fishId))
                {
                    catchableVo.FishId = fishId;
                }

                GameObject result;
                // If the asset fails to instantiate or has no CatchableView, control falls through
                // to the error log below.
                if (AssetManager.Instance.TryInstantiate<GameObject>(catchablesDef[guid].AssetId, out result))
                {
                    var view = result.GetComponent<CatchableView>();
                    if (view != null)
                    {
                        view.gameObject.SetActive(true);
                        // Parenting comes before Init so the def's local position and rotation are
                        // applied relative to this chunk.
                        view.transform.SetParent(transform, false);
                        view.Init(index, guid, RemoveChunkObject, catchableVo, catchablesDef[guid]);
                        chunkObjects.Add(view);
                        continue;
                    }
                }

                logger.Error("Failed to load catchable asset with ID {0}", catchablesDef[guid].AssetId);
            }

            foreach (var kvp in chunkDef.Obstacles)
            {
                // Obstacles recorded as destroyed are not rebuilt.
                if (chunkModel.DestroyedDebris.Contains(kvp.Key))
                {
                    continue;
                }

                GameObject prefab;
                if (AssetManager.Instance.TryInstantiate<GameObject>(kvp.Value.AssetId, out prefab))
                {
                    var view = prefab.GetComponent<ObstacleView>();
                    if (view != null)
                    {
                        view.gameObject.SetActive(true);
                        view.transform.SetParent(transform.transform, false);
                        view.Init(index, kvp.Key, RemoveChunkObject, kvp.Value);
                        chunkObjects.Add(view);
                        continue;
                    }
                }

                logger.Error("Failed to load catchable asset with ID {0}", kvp.Value.AssetId);
            }
        }

        public void Dispose()
        {
            foreach (var chunkObject in chunkObjects)
            {
                chunkObject.Dispose();
            }
            chunkObjects.Clear();
            // After this the list is null, so UpdateChunkIndex and RemoveChunkObject must not be
            // called again.
            chunkObjects = null;
        }

        #endregion

        /// <summary>
        /// Rewrites the stored index and every view's ChunkIndex, so later model lookups by those
        /// views hit the right chunk.
        /// </summary>
        public void UpdateChunkIndex(int newIndex)
        {
            index = newIndex;
            foreach (var chunkObjectView in chunkObjects)
            {
                chunkObjectView.ChunkIndex = index;
            }
        }

        /// <summary>
        /// Handles only the first view with a matching guid and does nothing for an unknown guid.
        /// Dispose runs before Destroy to clear the view's obstructions and callback, and the loop
        /// breaks because RemoveAt shifts the later indices.
        /// </summary>
        private void RemoveChunkObject(string guid)
        {
            for (int i = 0; i < chunkObjects.Count; ++i)
            {
                if (chunkObjects[i].Guid == guid)
                {
                    chunkObjects[i].Dispose();
                    Destroy(chunkObjects[i].gameObject);
                    chunkObjects.RemoveAt(i);
                    break;
                }
            }
        }
    }
}
