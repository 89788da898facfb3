using Talrora.Managers;
using UnityEngine;

namespace Talrora.Utils
{
    /// <summary>Opens web pages for the player: the support page named in the globals config, or any link.</summary>
    public static class UrlUtils
    {
        public const string SUPPORT_PAGE_GLOBAL_KEY = "url-settings-support";

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<DefaultLogger>();

        public static void OpenSupportPage()
        {
            OpenLinkInWebView(GlobalsManager.Opt(SUPPORT_PAGE_GLOBAL_KEY, string.Empty));
        }

        public static void OpenLinkInWebView(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                logger.Warn("No URL to open");
                return;
            }

            Application.OpenURL(url);
        }
    }
}
