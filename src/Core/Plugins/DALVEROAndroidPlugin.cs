/*
 * Bridges to a Java singleton for clipboard copying. The static constructor fetches it once, on
 * Android only. On every other platform both the constructor and CopyToClipboard return at once,
 * so _plugin stays null there.
 */
using UnityEngine;


namespace Core.Plugins
{
    public class DALVEROAndroidPlugin
    {
        #region Private fields
        private const string AndroidJavaClassPath = "com.dalvero.android.DALVEROAndroidPlugin";
        private static AndroidJavaObject _plugin;
        #endregion

        static DALVEROAndroidPlugin()
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                return;
            }

            // The using block releases only the Java class handle. The instance returned by
            // getInstance stays in _plugin for later calls.
            using (var pluginClass = new AndroidJavaClass(AndroidJavaClassPath))
            {
                _plugin = pluginClass.CallStatic<AndroidJavaObject>("getInstance");
            }
        }

        public static void CopyToClipboard(string stringToCopy)
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                return;
            }

            _plugin.Call("copyToClipboard", stringToCopy);
        }
    }

    
}
