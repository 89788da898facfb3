/*
 * Spawns a square construction prefab whose asset id is built from the building's cell width,
 * clamped to 3..4. For example, width 5 gives "BuildingConstruction4x4". AnimateOutAndDestroy
 * plays the shrink clip and destroys the whole GameObject on the proxy's next completion report.
 * GetAssetIds enumerates every id that Create can request.
 */
using Core.AssetManager;
using gs;
using Talrora.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Talrora.GameStates.World.Buildings
{
    public class BuildingConstructionState : MonoBehaviour
    {
        #region Constants
        /// <summary>
        /// The single {0} placeholder appears twice, so both axes share one size: 3 becomes
        /// "BuildingConstruction3x3".
        /// </summary>
        private const string CONSTRUCTION_ASSET_ID_BASE = "BuildingConstruction{0}x{0}";

        private const int MIN_AXIS_SIZE = 3;
        private const int MAX_AXIS_SIZE = 4;

        private const string SHRINK_ANIM_NAME = "shrink";
        #endregion

        #region Unity Inspector Variables
        [SerializeField]
        private Animator animationController = null;
        [SerializeField]
        private Utils.AnimatorProxy animatorProxy = null;
        #endregion

        #region Member Variables
        protected static gs.log.Logger logger = gs.LoggerFactory.GetLogger<BuildingConstructionState>();
        #endregion

        #region Public Methods
        public void AnimateOutAndDestroy()
        {
            // The completion handler is only attached here, so clips that play before the shrink
            // never trigger destruction.
            animatorProxy.AnimationComplete += OnAnimationComplete;
            animationController.Play(SHRINK_ANIM_NAME);
        }

        /// <summary>
        /// Any completion id destroys the object, not only "shrink". The handler unsubscribes first
        /// so the proxy holds no callback into the destroyed component.
        /// </summary>
        private void OnAnimationComplete(string animationId)
        {
            animatorProxy.AnimationComplete -= OnAnimationComplete;
            GameObject.Destroy(gameObject);
        }
        #endregion

        #region Public Static Methods
        public static BuildingConstructionState Create( int cellWidth)
        {
            string assetId = GetPrefabAssetId(cellWidth);

            if (string.IsNullOrEmpty(assetId))
            {
                logger.Error("Invalid asset id for building construction state.");
                return null;
            }

            GameObject buildingAsset = AssetManager.Instance.Instantiate<GameObject>(assetId);

            if (buildingAsset == null)
            {
                logger.Error(string.Format("Cannot find building construction state with asset id {0}", assetId));
                return null;
            }

            BuildingConstructionState buildingConstructionState = buildingAsset.GetComponent<BuildingConstructionState>();

            if (buildingConstructionState == null)
            {
                // The instance is destroyed when the prefab lacks this component, so a failed
                // Create leaves nothing behind.
                GameObject.Destroy(buildingAsset);
                logger.Error(string.Format("building construction state with asset id {0} is missing component", assetId));
                return null;
            }

            return buildingConstructionState;
        }

        private static string GetPrefabAssetId(int cellWidth)
        {
            // Out-of-range widths are forced into the supported sizes: 1 becomes 3 and 6 becomes
            // 4.
            cellWidth = Mathf.Clamp(cellWidth, MIN_AXIS_SIZE, MAX_AXIS_SIZE);

            return string.Format(CONSTRUCTION_ASSET_ID_BASE, cellWidth);
        }
        #endregion

        #region Public Static Methods
        /// <summary>
        /// Produces ["BuildingConstruction3x3", "BuildingConstruction4x4"], the same ids
        /// GetPrefabAssetId can return for any input.
        /// </summary>
        public static List<string> GetAssetIds()
        {
            List<string> assetIds = new List<string>();

            for (int i = MIN_AXIS_SIZE; i <= MAX_AXIS_SIZE; ++i)
            {
                assetIds.Add(GetPrefabAssetId(i));
            }

            return assetIds;
        }
        #endregion
    }
}
