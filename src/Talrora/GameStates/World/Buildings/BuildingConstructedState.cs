/*
 * Spawns a present prefab by asset id and plays enter and exit clips on it. Completion reports
 * from an AnimatorProxy are turned into EnterCompleteEvent or ExitCompleteEvent. Awake subscribes
 * to the proxy and Dispose unsubscribes and drops all listeners, so Enter and Exit only raise
 * events between those two calls.
 */
using Core;
using Core.AssetManager;
using gs;
using Talrora.Utils;
using System;
using UnityEngine;

namespace Talrora.GameStates.World.Buildings
{
    public class BuildingConstructedState : MonoBehaviour
    {
        #region Constants
        public const string ASSET_ID = "BuildingConstructedPresent";

        private const string ANIMATION_NAME_ENTER = "enter";
        /// <summary>
        /// Exit plays the clip named "open", and OnAnimationComplete matches this same id to raise
        /// ExitCompleteEvent.
        /// </summary>
        private const string ANIMATION_NAME_EXIT = "open";
        private const string ANIMATION_NAME_IDLE = "idle";
        #endregion

        #region Unity Inspector Variables
        [SerializeField]
        private Animator animator = null;
        [SerializeField]
        private Utils.AnimatorProxy animatorProxy = null;
        #endregion

        #region Member Variables
        protected static gs.log.Logger logger = gs.LoggerFactory.GetLogger<BuildingConstructedState>();
        #endregion

        #region Events
        public event System.Action EnterCompleteEvent;
        public event System.Action ExitCompleteEvent;
        #endregion

        #region MonoBehaviour Overrides
        private void Awake()
        {
            // Subscribing in Awake means completion reports are already handled by the time a
            // caller of Create can call Enter or Exit.
            animatorProxy.AnimationComplete += OnAnimationComplete;
        }
        #endregion

        #region IDispose Methods
        public void Dispose()
        {
            animatorProxy.AnimationComplete -= OnAnimationComplete;

            // Nulling the events removes every subscriber at once, so a clip that finishes
            // afterwards notifies nobody.
            EnterCompleteEvent = null;
            ExitCompleteEvent = null;
        }
        #endregion

        #region Public Static Methods
        /// <summary>
        /// Returns null in both failure cases. When the prefab instantiates but lacks this
        /// component, the instance is destroyed first so no stray object is left in the scene.
        /// </summary>
        public static BuildingConstructedState Create()
        {
            GameObject buildingAsset = AssetManager.Instance.Instantiate<GameObject>(ASSET_ID);
            
            if (buildingAsset == null)
            {
                logger.Error(string.Format("Cannot find building constructed state"));
                return null;
            }

            BuildingConstructedState buildingConstructedState = buildingAsset.GetComponent<BuildingConstructedState>();

            if (buildingConstructedState == null)
            {
                GameObject.Destroy(buildingAsset);
                logger.Error(string.Format("building construced state with asset id {0} is missing component", ASSET_ID));
                return null;
            }

            return buildingConstructedState;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Only the "enter" and "open" ids raise events. Any other id, such as "idle", falls
        /// through the switch and is ignored.
        /// </summary>
        private void OnAnimationComplete(string animationId)
        {
            switch(animationId)
            {
                case ANIMATION_NAME_ENTER:
                {
                    if (EnterCompleteEvent != null)
                    {
                        EnterCompleteEvent();
                    }
                }
                break;
                case ANIMATION_NAME_EXIT:
                {
                    if (ExitCompleteEvent != null)
                    {
                        ExitCompleteEvent();
                    }
                }
                break;
            }
        }
        #endregion

        #region Public Methods
        public void Enter()
        {
            PlayAnimation(ANIMATION_NAME_ENTER);
        }

        public void Exit()
        {
            PlayAnimation(ANIMATION_NAME_EXIT);
        }
        #endregion

        #region Private Methods
        private void PlayAnimation(string animationName)
        {
            // With no animator assigned, nothing plays, so neither completion event will ever fire
            // for this call.
            if (animator == null)
            {
                return;
            }

            // An inactive object's Animator does not update, so the clip would not run and no
            // completion report would arrive.
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            // Layer 0 at normalized time 0 restarts the clip from its first frame even if it is
            // already playing.
            animator.Play(animationName, 0, 0.0f);
        }
        #endregion
    }
}
