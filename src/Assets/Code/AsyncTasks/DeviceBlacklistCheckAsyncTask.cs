/*
 * Checks the running device against a blacklist of model substrings read from the game config
 * under DEVICE_BLACKLIST_KEY. If no entry matches, the task completes at once. On a match it
 * queues a two-button popup that cannot be dismissed and never completes the task; both buttons
 * end by quitting the application, and the second one opens a games page first.
 */
using System.Collections.Generic;
using Core;
using Core.AsyncTasks;
using Talrora.Managers;
using UnityEngine;
using Talrora.UI.Popup;
using Talrora.Utils;

namespace Talrora.AsyncTasks
{

    public class DeviceBlacklistCheckAsyncTask : AsyncTask
    {
        public const string DEVICE_BLACKLIST_KEY = "deviceblacklist";

        public const string DEFAULT_GAME_PAGE = "http://www.games.example/#games";

        public DeviceBlacklistCheckAsyncTask() : base(null)
        {
        }

        public override void StartTask()
        {
            // Opt yields null when the config has no blacklist key, which the check below treats
            // as "nothing blacklisted".
            List<object> blacklist = gs.data.Data.Opt(TalroraDataManager.Config, DEVICE_BLACKLIST_KEY, (List<object>) null);
            if (blacklist != null)
            {
                string deviceModel = SystemInfo.deviceModel;
                foreach (object deviceModelToCheck in blacklist)
                {
                    // Every entry must be a string; any other element type makes this cast throw
                    // InvalidCastException.
                    string deviceModelStr = (string) deviceModelToCheck;
                    // This is a case-sensitive substring test, so an entry "SM-G9" blocks a model
                    // "SM-G900F" but not "sm-g900f".
                    if (deviceModel.Contains(deviceModelStr))
                    {
                        PopupManager.Queue.Push(
                            "generic",
                            OnQuitButtonClicked,
                            OnCtaButtonClicked,
                            new PropertyContainer(
                                "numButtons", 2,
                                "closeOnVeilClick", false,
                                "hideCloseButton", true,
                                "titleText", LocalizationUtils.Get("device-not-supported-title"),
                                "bodyText", LocalizationUtils.Get("device-not-supported-body"),
                                "button1Style", GenericPopup.ButtonStyle.Negative,
                                "button1Text", LocalizationUtils.Get("quit"),
                                "button2Style", GenericPopup.ButtonStyle.Blue,
                                "button2Text", LocalizationUtils.Get("more-games")),
                            string.Empty);
                        // The return skips Complete, so the task stays unfinished; quitting
                        // through a popup button is the only way out of this path.
                        return;
                    }
                }
            }

            Complete();
        }

        private void OnCtaButtonClicked(BasePopup popup)
        {
            // DEFAULT_GAME_PAGE is passed as the fallback for when the global lookup gives no
            // value.
            Application.OpenURL(GlobalsManager.Opt("url-velvovik-game-page-android", DEFAULT_GAME_PAGE));
            Quit();
        }

        private void OnQuitButtonClicked(BasePopup popup)
        {
            Quit();
        }

        private void Quit()
        {
            Application.Quit();
        }
    }

}
