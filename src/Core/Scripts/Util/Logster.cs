/*
 * Sends messages to the Unity console with the same gating and formatting as Core.Logger. Plain
 * calls need LoggingEnabled and a debug build. Category calls also consult LoggerConfig and get a
 * "[category,seconds s]" prefix. Error calls append the caller's method, class and line number
 * from the stack trace.
 */
using Core;
using System;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Core
{
    public static class Logster
    {
        #region Public members

        /// <summary>
        /// The reference time for the seconds in FormatLog; assigning it restarts the count.
        /// </summary>
        public static DateTime anchor = DateTime.Now;
        public static bool LoggingEnabled = true;

        public static void Log(string log)
        {
            if (LoggingEnabled && Debug.isDebugBuild)
            {
                Debug.Log(log);
            }
        }

        public static void Log(string category, string log)
        {
            if (LoggingEnabled && Debug.isDebugBuild && LoggerConfig.CanLog(category))
            {
                Debug.Log(FormatLog(category, log));
            }
        }

        public static void LogWarning(string log)
        {
            if (LoggingEnabled && Debug.isDebugBuild)
            {
                Debug.LogWarning(log);
            }
        }

        public static void LogWarning(string category, string log)
        {
            // This overload skips the Debug.isDebugBuild check that the others make.
            if (LoggingEnabled && LoggerConfig.CanLogWarning(category))
            {
                Debug.LogWarning(FormatLog(category, log));
            }
        }

        public static void LogError(string log)
        {
            StackTrace st = new StackTrace();
            if (st.FrameCount > 1)
            {
                // Frame 1 is the method that called LogError. Its line number is 0 when symbols
                // are absent.
                log += " (Method : " + st.GetFrame(1).GetMethod().Name + ", Class: " + st.GetFrame(1).GetMethod().DeclaringType.Name + ", Line: " + st.GetFrame(1).GetFileLineNumber() + ")";
            }
            Debug.LogError(log);
        }

        public static void LogError(string category, string log)
        {
            // Only LoggerConfig decides here. LoggingEnabled and the category filter are not
            // consulted.
            if (LoggerConfig.CanLogErrors())
            {
                string outLog = FormatLog(category, log);
                StackTrace st = new StackTrace();
                if (st.FrameCount > 1)
                {
                    outLog += " (Method : " + st.GetFrame(1).GetMethod().Name + ", Class: " + st.GetFrame(1).GetMethod().DeclaringType.Name + ", Line: " + st.GetFrame(1).GetFileLineNumber() + ")";
                }
                Debug.LogError(outLog);
            }
        }

        public static void LogException(Exception exception)
        {
            if (LoggerConfig.CanLogExceptions())
            {
                Debug.LogException(exception);
            }
        }

        #endregion

        #region Private members
        private static string FormatLog(string category, string log)
        {
            float duration = (float)(DateTime.Now - anchor).TotalSeconds;

            // At 0.0421 s with category "Net" this yields "[Net,0.042s] : text".
            return string.Format("[{0},{1}s] : {2}", category, duration.ToString("N3"), log);
        }
        #endregion

        #region Additional validation helpers

        public static bool CheckNull(object checkObject, string category, string failureMessage)
        {
            // True exactly when checkObject is non-null.
            return checkObject != null;
        }

        #endregion
    }
}
