/*
 * Instantiates the FTUE video modal under the overlay container, initialises it with the requested
 * video state, and completes when its continue callback fires. On either failure, a missing
 * component or a state that Init rejects, it logs, destroys the instantiated object and completes
 * at once.
 */
using Core.AssetManager;
using Talrora.GameStates;
using Talrora.GameStates.World.UI;
using UnityEngine;

namespace Talrora.Command
{
    /// <summary>
    /// Shows the FTUE video modal in one of its video states (video-state) and completes when the player continues.
    /// </summary>
    public class FtueVideoModalCommand : BaseCommand
    {
        public const string VIDEO_STATE_KEY = "video-state";

        private FTUEVideoModal modal;

        public override void Start()
        {
            string videoState = gs.data.Data.Opt(data, VIDEO_STATE_KEY, (string)null);
            GameObject modalObject = AssetManager.Instance.Instantiate<GameObject>(FTUEVideoModal.ASSET_ID);
            modal = modalObject != null ? modalObject.GetComponent<FTUEVideoModal>() : null;
            if (modal == null)
            {
                logger.Error("Could not create the FTUE video modal");
                DestroyModal(modalObject);
                Complete();
                return;
            }

            // Passing false to SetParent keeps the prefab's local layout relative to the overlay
            // container instead of preserving its world position.
            modalObject.transform.SetParent(TalroraGameStateController.Instance.OverlayContainer, false);
            if (!modal.Init(videoState, OnContinuePressed))
            {
                logger.Error("The FTUE video modal has no video state {0}", videoState);
                DestroyModal(modalObject);
                modal = null;
                Complete();
            }
        }

        private void OnContinuePressed()
        {
            if (modal != null)
            {
                // Dispose runs before the object is destroyed, and modal is cleared afterwards so
                // that a repeated continue callback finds nothing to tear down.
                modal.Dispose();
                DestroyModal(modal.gameObject);
                modal = null;
            }

            if (!completed)
            {
                Complete();
            }
        }

        private static void DestroyModal(GameObject modalObject)
        {
            if (modalObject != null)
            {
                Object.Destroy(modalObject);
            }
        }
    }
}
