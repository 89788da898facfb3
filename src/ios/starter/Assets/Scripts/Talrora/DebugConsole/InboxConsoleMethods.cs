/*
 * Debug console commands for the inbox. The two send commands build a SendOp from comma-separated
 * recipients, a message and an optional gift, and choose the message type by whether a gift was
 * configured. The clan-accept command sends a prebuilt clan message request instead. SendOp tasks
 * run through RunOp, which logs the JSON result, while the generic request runs through
 * RunGeneric, which logs only success or failure.
 */
using System.Collections.Generic;
using Core.AsyncTasks;
using Talrora.AsyncTasks;
using gs;
using gs.data;
using Talrora.Social.Inbox;
using Talrora.Social.Inbox.Ops;
using UnityEngine;

namespace Talrora.DebugConsole
{
    public static class InboxConsoleMethods
    {
        [DebugConsoleMethod("inbox-send-p2p")]
        public static void SendP2P()
        {
            // The split does no trimming, so "a, b" yields " b" with a leading space, and an empty
            // property gives one empty recipient.
            var recipients = DebugConsole.Instance.GetPropertyValue("inbox-recipients").Split(',');
            var message = DebugConsole.Instance.GetPropertyValue("inbox-message");
            var gift = GetGift();
            // With a gift, the type switches from p2pMessage to gift, and the gift's JSON replaces
            // the empty payload.
            var task = gift == null
                ? new SendOp(recipients, "p2pMessage", message, (Dictionary<string, object>)Data.Obj())
                : new SendOp(recipients, "gift", message, gift.ToJson());
            RunOp(task);
        }

        [DebugConsoleMethod("inbox-send-admin")]
        public static void SendAdmin()
        {
            var recipients = DebugConsole.Instance.GetPropertyValue("inbox-recipients").Split(',');
            var message = DebugConsole.Instance.GetPropertyValue("inbox-message");
            var gift = GetGift();
            // Makes the same choice as SendP2P, with adminMessage and adminGift as the types.
            var task = gift == null
                ? new SendOp(recipients, "adminMessage", message, (Dictionary<string, object>)Data.Obj())
                : new SendOp(recipients, "adminGift", message, gift.ToJson());
            RunOp(task);
        }

        [DebugConsoleMethod("inbox-send-clan-accept")]
        public static void SendClanAccept()
        {
            var recipients = DebugConsole.Instance.GetPropertyValue("inbox-recipients").Split(',');
            var message = DebugConsole.Instance.GetPropertyValue("inbox-message");
            RunGeneric(CommonInboxMessages.CreateClanMessageRequest(recipients, "clanAccepted", message));
        }

        [DebugConsoleMethod("inbox-dump-my-ids")]
        public static void DumpMyIds()
        {
            Debug.Log("Client ID: " + GS.Api.ClientId);
            Debug.Log("Social ID: " + GS.Api.SocialId);
        }

        private static Gift GetGift()
        {
            var giftType = DebugConsole.Instance.GetPropertyValue("inbox-gift-type");
            var giftQuantity = DebugConsole.Instance.GetConsoleInt("inbox-gift-quantity", 0);
            // A gift exists only when a type is set and the quantity is above zero. For example, a
            // type with quantity 0 gives null, so a plain message is sent.
            return (!string.IsNullOrEmpty(giftType) && giftQuantity > 0) ? new Gift(giftType, giftQuantity, true) : null;
        }

        private static void RunOp(AsyncOpTask task)
        {
            task.OperationSucceeded += (r) => Debug.Log("Success: " + JSON.Stringify(r));
            task.OperationFailed += Debug.LogException;
            task.StartTask();
        }

        private static void RunGeneric(IAsyncTask task)
        {
            // Both handlers log only the task's string form, not any response payload.
            task.TaskCompleted += _ => Debug.Log($"Task {task} succeeded");
            task.TaskError += _ => Debug.Log($"Task {task} failed");
            task.StartTask();
        }
    }
}
