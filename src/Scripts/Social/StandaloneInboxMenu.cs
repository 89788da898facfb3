/*
 * A standalone inbox menu. Showing it starts an inbox render task; on completion each row is
 * parented into a layout, its action click is wired, and a no-messages label is shown if there are
 * no rows. Errors are logged and shown in a generic popup. Collecting a message starts its delete
 * request, destroys the row and lowers the standalone inbox button's badge by one. Hiding the menu
 * unsubscribes and disposes the pending task.
 */
namespace Talrora.Social
{
    using System;
    using Talrora.UI;
    using UnityEngine;
    using gs.log;
    using Analytics;
    using Talrora.GameStates.World;
    using Talrora.GameStates.World.UI.Social.Inbox;
    using Core.AsyncTasks;
    using Talrora.Utils;
    using Talrora.Managers;
    using Core;

    public class StandaloneInboxMenu : BaseMenu
    {
        #region Constants
        public new const string ASSET_ID = "TempInboxMenu";
        #endregion

        private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<StandaloneInboxMenu>();

        [SerializeField]
        TMPro.TextMeshPro noMessagesLabel;

        [SerializeField]
        UIScrollView messageScrollView;

        [SerializeField]
        UILayout messageUILayout;


        /// <summary>
        /// Task started by the latest OnShowMenu. The handlers ignore results from any other task,
        /// and OnHideComplete clears this field.
        /// </summary>
        private InboxRenderTask currentInboxRenderTask;

        protected override void OnShowMenu()
        {
            base.OnShowMenu();

            // A fresh task is created on every show.
            currentInboxRenderTask = new InboxRenderTask();
            currentInboxRenderTask.TaskCompleted += OnInboxRenderTaskComplete;
            currentInboxRenderTask.TaskError += OnInboxRenderTaskError;
            currentInboxRenderTask.StartTask();
        }

        private void OnInboxRenderTaskComplete(IAsyncTask task)
        {
            if (currentInboxRenderTask == task)
            {
                foreach (var controller in currentInboxRenderTask.Controllers)
                {
                    controller.ActionClicked += OnInboxMessageActionClicked;
                    controller.gameObject.SetActive(true);
                    // Rows are parented without keeping world position so the layout places them;
                    // Reposition after the loop arranges them all at once.
                    controller.transform.SetParent(messageUILayout.transform, false);
                }

                messageUILayout.Reposition();
                // The label shows only when the task produced zero rows.
                noMessagesLabel.gameObject.SetActive(currentInboxRenderTask.Controllers.Length == 0);
            }
        }

        private void OnInboxRenderTaskError(IAsyncTask task)
        {
            if (currentInboxRenderTask == task)
            {
                // The error's own message becomes the popup body.
                string errorMessage = currentInboxRenderTask.ErrorResult.Message;
                logger.Error(currentInboxRenderTask.ErrorResult.Message);
                PopupManager.Queue.Push("generic",
                                        null,
                                        null,
                                        new PropertyContainer(
                                            "numButtons", 1,
                                            "titleText", LocalizationUtils.Get("oh-no"),
                                            "bodyText", errorMessage,
                                            "button1Text", LocalizationUtils.Get("ok")
                                            ));
            }
        }

        private void OnInboxMessageActionClicked(object sender, EventArgs e)
        {
            var controller = (InboxMessageUIController)sender;
            var deleteRequest = controller.Message.CreateDeleteRequest();
            deleteRequest.StartTask();

            // message was collected, remove it from the short list
            UnityEngine.Object.Destroy(controller.gameObject);
            this.messageUILayout.repositionNow = true;

            // The badge count is read from the button and written back one lower; for example, 1
            // becomes 0, which hides the badge.
            StandaloneInboxButton inboxButton = WorldUI.Instance.SocialRegion.StandaloneInboxButton;
            inboxButton.SetNotificationBadgeCount(inboxButton.CurrentCount - 1);
        }

        /// <summary>
        /// Cleanup runs once the hide has completed. Handlers are removed before Dispose, so the
        /// task no longer calls back into the hidden menu.
        /// </summary>
        protected override void OnHideComplete()
        {
            base.OnHideComplete();

            if (this.currentInboxRenderTask != null)
            {
                this.currentInboxRenderTask.TaskCompleted -= this.OnInboxRenderTaskComplete;
                this.currentInboxRenderTask.TaskError -= this.OnInboxRenderTaskError;
                this.currentInboxRenderTask.Dispose();
                this.currentInboxRenderTask = null;
            }
        }
    }
}
