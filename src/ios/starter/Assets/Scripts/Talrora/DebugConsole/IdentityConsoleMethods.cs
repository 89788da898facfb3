/*
 * Debug console commands for account identity. DumpUserInfo logs the identity manager's display
 * name, image, connection state and user id directly. Every other command builds one identity op
 * from the positional console properties identity-param-1 and identity-param-2 and hands it to
 * DoTask. DoTask attaches JSON logging for success and exception logging for failure before it
 * starts the op.
 */
using Talrora.AsyncTasks;
using gs;
using gs.data;
using Talrora.Social.Identity.Ops;
using UnityEngine;

namespace Talrora.DebugConsole
{
    public static class IdentityConsoleMethods
    {
        [DebugConsoleMethod("identity-dump-user-info")]
        public static void DumpUserInfo()
        {
            Debug.Log(JSON.Stringify(Data.Obj(
                "display-name", GS.Api.IdentityManager.DisplayName,
                "display-image", GS.Api.IdentityManager.DisplayImage,
                "connected", GS.Api.IdentityManager.Connected,
                "user-id", GS.Api.IdentityManager.UserId
                )));
        }

        [DebugConsoleMethod("identity-dump-friends")]
        public static void DumpFriends()
        {
            DoTask(new GetFriendsOp());
        }

        [DebugConsoleMethod("identity-change-display-name")]
        public static void ChangeDisplayName()
        {
            DoTask(new ChangeDisplayNameOp(GetParam(1)));
        }

        [DebugConsoleMethod("identity-change-display-image")]
        public static void ChangeDisplayImage()
        {
            DoTask(new ChangeDisplayImageOp(GetParam(1)));
        }

        [DebugConsoleMethod("identity-verify")]
        public static void Verify()
        {
            DoTask(new VerifyOp(GetParam(1)));
        }

        [DebugConsoleMethod("identity-create")]
        public static void Create()
        {
            // Param 1 and param 2 are passed to the op's constructor in that order.
            DoTask(new CreateOp(GetParam(1), GetParam(2)));
        }

        [DebugConsoleMethod("identity-login")]
        public static void Login()
        {
            DoTask(new LoginOp(GetParam(1), GetParam(2)));
        }

        [DebugConsoleMethod("identity-logout")]
        public static void Logout()
        {
            DoTask(new LogoutOp());
        }

        [DebugConsoleMethod("identity-reset-password")]
        public static void ResetPassword()
        {
            DoTask(new ResetPasswordOp(GetParam(1)));
        }

        private static void DoTask(AsyncOpTask task)
        {
            // Handlers are attached before StartTask, so they are already in place whenever the op
            // reports.
            task.OperationSucceeded += (obj) => Debug.Log(JSON.Stringify(obj));
            task.OperationFailed += Debug.LogException;
            task.StartTask();
        }

        private static string GetParam(int i)
        {
            // The index builds the property name, e.g. 2 reads identity-param-2.
            return DebugConsole.Instance.GetPropertyValue($"identity-param-{i}");
        }
    }
}
