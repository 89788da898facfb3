using System;
using System.Collections.Generic;
using Core;
using gs;
using gs.log;
using Talrora.GameStates;
using Talrora.Managers;
using UnityEngine;


namespace Talrora.UI.Popup
{
    /// <summary>
    /// Wrapper around any popups that could be shown.
    /// </summary>
    public class PopupQueue
    {
        private static gs.log.Logger logger = LoggerFactory.GetLogger<PopupQueue>();

        /// <summary>
        /// The head is the popup currently showing or waiting for its load. It stays queued until
        /// its hide completes.
        /// </summary>
        private Queue<PopupProxy> popupProxyQueue = new Queue<PopupProxy>();
        /// <summary>
        /// Ids of completed loads, all released together by UnloadAssets.
        /// </summary>
        private List<int> assetLoadIds = new List<int>();
        /// <summary>
        /// Guards the back button subscription so it is added and removed at most once.
        /// </summary>
        private bool backButtonRegistrationActive = false;

        #region Public API
        public void Dispose()
        {
            if (popupProxyQueue != null)
            {
                foreach (PopupProxy popupProxy in popupProxyQueue) {
                    popupProxy.Dispose();
                }
                popupProxyQueue.Clear();
            }

            if (backButtonRegistrationActive)
            {
                backButtonRegistrationActive = false;
                InputManager.Instance.BackButtonPressed -= OnBackButtonPressed;
            }

            // Releases every asset recorded so far, whether or not its popup was shown.
            UnloadAssets();

        }

        /// <summary>
        /// Shows the popup with id.
        /// </summary>
        /// <param name="ctaCallback">CTA callback. If null, will default to the popup def from popup manager.</param>
        /// <param name="cancelCallback">Cancel callback. If null, will default to the popup def from popup manager.</param>
        /// <param name="data">Data. If non-null, will merge with the data from popup manager.</param>
        /// <param name="instanceId">Instance ID. If non-empty, will check queue to make sure that popup is not already queued.</param>
        public void Push(string id, System.Action<BasePopup> ctaCallback = null, System.Action<BasePopup> cancelCallback = null, PropertyContainer data = null, string instanceId = "")
        {
            // if instanceId exists, make sure that we are not already queued
            if (!string.IsNullOrEmpty(instanceId))
            {
                // Only a non-empty instanceId is checked. This match includes the head, which may
                // already be showing. Pushes with an empty id are never deduplicated.
                foreach (PopupProxy queuedPopupProxy in popupProxyQueue)
                {
                    if (queuedPopupProxy.instanceId == instanceId)
                    {
                        return;
                    }
                }
            }

            // attempt to fetch the popup def
            PopupDef popupDef;
            // An unknown id queues nothing and leaves the veil as it was.
            if (!PopupManager.PopupDefMap.TryGetValue(id, out popupDef))
            {
                logger.Error("Could not find a PopupDef with id: '{0}'", id);
                return;
            }

            // show veil if this is the first queued popup
            if (popupProxyQueue.Count == 0)
            {
                // The veil is shown once when the queue goes from empty to non-empty.
                // OnPopupComplete hides it when the queue empties again.
                TalroraGameStateController.Instance.ShowVeil();

            }

            // construct and queue the popup proxy
            PopupProxy popupProxy = new PopupProxy(popupDef, ctaCallback, cancelCallback, data, instanceId);
            // Enqueued before Load so that a load completing synchronously still finds this proxy
            // in the queue. Otherwise that load would hide the veil and be discarded.
            popupProxyQueue.Enqueue(popupProxy);

            // load the popup
			popupProxy.Load(OnPopupLoaded);
        }
        #endregion

		public void UnloadAssets()
		{
			for (int i = 0; i < assetLoadIds.Count; i++) {
				Core.AssetManager.AssetManager.Instance.UnloadAssets(assetLoadIds[i]);
			}
			assetLoadIds.Clear();
		}
        #region Internal Management

        /// <summary>
        /// Called when a popup load completes.
        /// </summary>
        private void OnPopupLoaded(PopupProxy loadedPopupProxy)
        {
            // if the queue is empty, hide the veil and dispose of the popup proxy
            if (popupProxyQueue.Count == 0)
            {
                // A load that finishes after the queue emptied is hidden and disposed immediately.
                TalroraGameStateController.Instance.HideVeil();
                logger.Warn("A popup with id: '{0}' was loaded but the queue was empty! Disposing the unused popup.", loadedPopupProxy.PopupDef.AssetId);
                loadedPopupProxy.Dispose();
                return;
            }

            // if the popup proxy that just loaded is the one at the front of the queue, we want to attempt to show it
            PopupProxy nextPopupProxy = popupProxyQueue.Peek();
            // Loads can finish out of order, and only the head is shown. A later popup that loads
            // first waits until OnPopupComplete makes it the head.
            if (nextPopupProxy.LoadId == loadedPopupProxy.LoadId)
            {
                ShowNextPopup();
            }

			// Every completed load is recorded, including ones not shown yet, so UnloadAssets can
			// release it.
			assetLoadIds.Add(loadedPopupProxy.LoadId);
        }

        /// <summary>
        /// Called by a popup when it finishes hiding. At this point we can start the next popup or hide the veil.
        /// </summary>
        /// <param name="popup">Popup.</param>
        private void OnPopupComplete(BasePopup popup)
        {

            PopupProxy popupProxy = null;
            if (popupProxyQueue.Count > 0)
            {
                // The popup that just hid is the head, so dequeuing removes exactly that one.
                popupProxy = popupProxyQueue.Dequeue();
            }

            // If the new head is still loading, ShowNextPopup does nothing. OnPopupLoaded shows it
            // when its load finishes.
            if (popupProxyQueue.Count > 0)
            {
                // if more popups are in the queue, then start the next one loaded popup
                // to handle case where next one might be still loading
                ShowNextPopup();
            }
            else
            {
                // no more popups, hide the veil and unregister for back button callbacks
                TalroraGameStateController.Instance.HideVeil();

                if (backButtonRegistrationActive)
                {
                    backButtonRegistrationActive = false;
                    InputManager.Instance.BackButtonPressed -= OnBackButtonPressed;
                }
            }

            // now that we've finished with the popup proxy, dispose of it before the end of the frame
            if (popupProxy != null)
            {
                // Code in the hiding popup may still run this frame after the callback, so
                // disposal waits until the end of the frame.
                MonoBehaviourProxy.Instance.StartCoroutine(DelayedPopupProxyDispose(popupProxy));
            }
        }

        /// <summary>
        /// To avoid errors in popup code, we'll delay the destrution of the popup proxy until the end of the frame.
        /// </summary>
        /// <returns>The popup proxy dispose.</returns>
        /// <param name="popupProxy">Popup proxy.</param>
        private System.Collections.IEnumerator DelayedPopupProxyDispose(PopupProxy popupProxy)
        {
            yield return new WaitForEndOfFrame();
            popupProxy.Dispose();
        }

        /// <summary>
        /// Instantiate and start the next popup.
        /// </summary>
        private void ShowNextPopup()
        {
            BasePopup popup = GetNextPopup();
            if (popup != null)
            {
                popup.transform.SetParent(TalroraGameStateController.Instance.OverlayContainer, false);
                // This listener is what advances the queue. Without it the queue never moves past
                // this popup.
                popup.AddHideCompleteListener(OnPopupComplete);
				popup.Show();

                // start observing back button
                if (!backButtonRegistrationActive)
                {
                    // Subscribed only while popups are showing. It is removed when the queue
                    // empties or on Dispose.
                    backButtonRegistrationActive = true;
                    InputManager.Instance.BackButtonPressed += OnBackButtonPressed;
                }


            }
        }

        /// <summary>
        /// Return a popup instance if the one at the front of the queue is loaded. Otherwise, return null.
        /// </summary>
        private BasePopup GetNextPopup()
        {
            if (popupProxyQueue.Count > 0)
            {
                PopupProxy popupProxy = popupProxyQueue.Peek();
                if (popupProxy.Loaded)
                {
                    return popupProxy.GetPopup();
                }
            }
            return null;
        }

        private void OnBackButtonPressed(object sender, EventArgs e)
        {
            // Only the head popup receives back presses, and only once it has loaded.
            BasePopup popup = GetNextPopup();
            if (popup != null)
            {
                popup.HandleBackButton();
            }
        }
        #endregion Internal Management
    }
}
