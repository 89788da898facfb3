/*
 * Reads config values stored under "globals.<key>.value". For example, key
 * "fish-great-catch-amount" becomes "globals.fish-great-catch-amount.value". It offers a plain
 * get, a get with a fallback default, and a try-get.
 */
using gs.data;

namespace Talrora.Managers
{
    public static class GlobalsManager
    {
        private static string BASE_CONFIG_PATH = "globals.{0}.value";

        public static T Get<T>(string key)
        {
            string globalsKey = string.Format(BASE_CONFIG_PATH, key);
            return Data.Get<T>(TalroraDataManager.Config, globalsKey);
        }

        public static T Opt<T>(string key, T defaultValue)
        {
            string globalsKey = string.Format(BASE_CONFIG_PATH, key);
            return Data.Opt<T>(TalroraDataManager.Config, globalsKey, defaultValue);
        }

        /// <summary>
        /// Sets `value` to default(T) first so the out parameter is assigned on the false path. It
        /// checks `Has&lt;T&gt;` for the key and type before reading it.
        /// </summary>
        public static bool TryGet<T>(string key, out T value)
        {
            value = default(T);
            string globalsKey = string.Format(BASE_CONFIG_PATH, key);
            if (Data.Has<T>(TalroraDataManager.Config, globalsKey))
            {
                value = Data.Get<T>(TalroraDataManager.Config, globalsKey);
                return true;
            }
            return false;
        }
    }
}
