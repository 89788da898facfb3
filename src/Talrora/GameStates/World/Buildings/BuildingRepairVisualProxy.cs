/*
 * Loads a repair visual asset asynchronously and instantiates it under this transform once loading
 * finishes. StopVisualAndAutoDestroy stops the visual, then after its AutoDestructTime calls
 * Dispose and removes this component. Dispose destroys the instance and unloads the assets tied to
 * the stored load id.
 */
using System.Collections;
using gs;
using Core.AssetManager;
using UnityEngine;

namespace Talrora.GameStates.World.Buildings
{
    public class BuildingRepairVisualProxy : MonoBehaviour
    {
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<BuildingRepairVisualProxy>();
        private BuildingRepairVisual visual = null;
        private string assetId;
        private AssetLoadProxy assetLoadProxy = null;

        public void Init(string assetId)
        {
            if (string.IsNullOrEmpty(assetId))
            {
                logger.Error("Missing Asset Id");
                return;
            }

            this.assetId = assetId;
            
            // The returned proxy is kept so OnAssetLoaded can tell whether a callback belongs to
            // the current load.
            assetLoadProxy = AssetManager.Instance.LoadAssetAsync(assetId, OnAssetLoaded, null, false);
        }

        public void Dispose()
        {
            if (visual != null)
            {
                Destroy(visual.gameObject);
                visual = null;
            }

            if (assetLoadProxy != null)
            {
                AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);
                assetLoadProxy = null;
            }

        }

        private void OnAssetLoaded(AssetLoadProxy assetLoadProxy)
        {
            // Stale callbacks are dropped. For example, after Dispose nulls assetLoadProxy, a late
            // load arrives with a different proxy and returns here.
            if (assetLoadProxy == null || assetLoadProxy != this.assetLoadProxy)
            {
                return;
            }

            GameObject attackRaidVisualAsset = AssetManager.Instance.Instantiate<GameObject>(assetId);

            if (attackRaidVisualAsset == null)
            {
                logger.Error("Invalid asset id {0}", assetId);
                return;
            }

            // AddMissingComponent lets prefabs without a BuildingRepairVisual still be stopped and
            // timed.
            visual = NGUITools.AddMissingComponent<BuildingRepairVisual>(attackRaidVisualAsset);

            // Passing false keeps the prefab's local pose relative to this proxy.
            visual.transform.SetParent(transform, false);
        }

        public void StopVisualAndAutoDestroy()
        {
            if (visual != null)
            {
                visual.StopVisuals();
                StartCoroutine(Destroy());
            }
            else
            {
                Dispose();
                // Destroy(this) removes only this component, not the GameObject it sits on.
                Destroy(this);
            }
        }

        /// <summary>
        /// Inside this coroutine, Destroy(this) resolves to Object.Destroy because it takes an
        /// argument.
        /// </summary>
        private IEnumerator Destroy()
        {
            // AutoDestructTime is read here, before Dispose nulls visual.
            yield return new WaitForSeconds(visual.AutoDestructTime);

            Dispose();
            Destroy(this);
        }
    }
}
