/*
 * Links the train engine to its train and tints every material on its skinned mesh renderer
 * through the _tint shader property. Init must run first, because SetColor reads the renderer it
 * caches.
 */
using UnityEngine;

namespace Talrora.GameStates.World.Buildings
{
    public class WorldTrainEngine : MonoBehaviour
    {
        private WorldTrain parentTrain;
        private SkinnedMeshRenderer meshRenderer;

        public WorldTrain ParentTrain => parentTrain;

        public void Init(WorldTrain parentTrain)
        {
            this.parentTrain = parentTrain;
            meshRenderer = GetComponent<SkinnedMeshRenderer>();
        }

        public void SetColor(Color color)
        {
            foreach(Material material in meshRenderer.materials)
            {
                material.SetColor("_tint", color);
            }
        }
    }
}
