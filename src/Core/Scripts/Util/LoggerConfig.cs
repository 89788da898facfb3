/*
 * A scene component that holds the logging switches, which Logger and Logster read through the
 * static Instance. Awake publishes the component and flattens its two serialized category lists
 * into a static name-to-enabled dictionary. Category checks use that dictionary only when
 * RestrictLoggingCategories is on. The list editors (RebuildCategoryList, EnableAllCategories,
 * Add/RemoveExtraCategory) change only the lists, so UpdateCategoryMap must run afterwards for
 * runtime checks to see the changes. ExecuteInEditMode makes Awake run in the editor as well.
 */
using Core;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    [ExecuteInEditMode]
    public class LoggerConfig : MonoBehaviour
    {
        #region Public members

        /// <summary>
        /// Stays null when LoggingActive was false at Awake. Every CanLog* method then returns
        /// false, which silences all categorized output as well as errors and exceptions.
        /// </summary>
        public static LoggerConfig Instance;

        /// <summary>
        /// Read only in Awake, so changing it later has no effect until the component is awakened
        /// again.
        /// </summary>
        public bool LoggingActive = true;
        public bool Log = true;
        public bool LogWarnings = true;
        public bool LogErrors = true;
        public bool LogExceptions = true;
        
        [HideInInspector]
        public List<LogCategoryData> LoggingCategories = new List<LogCategoryData>();

        [HideInInspector]
        public List<LogCategoryData> ExtraCategories = new List<LogCategoryData>();

        /// <summary>
        /// When false, every category passes, including names not in either list.
        /// </summary>
        public bool RestrictLoggingCategories = false;
        
        #endregion

        #region Public methods

        // Called when script is first instantiated into game
        void Awake()
        {
            if (!LoggingActive)
            {
                return;
            }
            
            Instance = this;
            UpdateCategoryMap();
        }

        // Convert our list of categories to a dictionary for quickly lookups at runtime
        public void UpdateCategoryMap()
        {
            // Rebuilt from scratch. The first occurrence of a name wins, so an entry in
            // LoggingCategories overrides an ExtraCategories entry with the same name.
            loggingCategoryMap = new Dictionary<string, bool>();

            if (LoggingCategories != null)
            {
                foreach (LogCategoryData categoryData in LoggingCategories)
                {
                    if (!loggingCategoryMap.ContainsKey(categoryData.Category))
                    {
                        loggingCategoryMap.Add(categoryData.Category, categoryData.Log);
                    }
                }
            }

            if (ExtraCategories != null)
            {
                foreach (LogCategoryData categoryData in ExtraCategories)
                {
                    if (!loggingCategoryMap.ContainsKey(categoryData.Category))
                    {
                        loggingCategoryMap.Add(categoryData.Category, categoryData.Log);
                    }
                }
            }
        }

        // Rebuild the loggingCategories list but preserving the existing data
        public void RebuildCategoryList(StringList categories)
        {
            Dictionary<string, LogCategoryData> curCategories = new Dictionary<string, LogCategoryData>();

            // Dictionary.Add throws if LoggingCategories already holds two entries with the same
            // name.
            foreach (LogCategoryData categoryData in LoggingCategories)
            {
                curCategories.Add(categoryData.Category, categoryData);
            }

            // Categories missing from the new set are dropped, and their toggles are lost.
            LoggingCategories.Clear();

            Dictionary<string,bool> foundCategoryMap = new Dictionary<string, bool>();

            foreach (string category in categories)
            {
                if (foundCategoryMap.ContainsKey(category))
                {
                    // A duplicate in the input is reported and skipped, so each name appears once
                    // in the rebuilt list.
                    Debug.LogError("The Log category: " + category + " is used more than once in the codebase. Please Fix!");
                    continue;
                }

                foundCategoryMap.Add(category, true);

                // If we already knew about this category, then add its existing data, 
                // otherwise add a brand new one.
                if (curCategories.ContainsKey(category))
                {
                    LoggingCategories.Add(curCategories[category]);
                }
                else
                {
                    // By default new categories are turned OFF (reduces spamming of console for people who just want to see their own errors)
                    LogCategoryData newCategory = new LogCategoryData();
                    newCategory.Category = category;
                    newCategory.Log = false;

                    LoggingCategories.Add(newCategory);
                }
            }

            // Sort the list alphabetically
            LoggingCategories.Sort(CategorySorter);

            Debug.Log("Log Config Categories updated.");
        }

        static int CategorySorter(LogCategoryData a, LogCategoryData b)
        {
            // Uses culture-sensitive ordering, so the order can differ from plain ordinal order.
            return String.Compare(a.Category, b.Category);
        }

        // Toggle all categories on/off
        public void EnableAllCategories(bool enabled)
        {
            // Changes the list entries only. Call UpdateCategoryMap before the change affects
            // CanLogCategory.
            foreach (LogCategoryData categoryData in LoggingCategories)
            {
                categoryData.Log = enabled;
            }

            foreach (LogCategoryData categoryData in ExtraCategories)
            {
                categoryData.Log = enabled;
            }
        }

        public static bool CanLog(string category)
        {
            // The global Log switch is checked first, then the per-category filter.
            if (Instance == null || !Instance.Log)
            {
                return false;
            }

            return CanLogCategory(category);
        }

        public static bool CanLogWarning(string category)
        {
            if (Instance == null || !Instance.LogWarnings)
            {
                return false;
            }

            return CanLogCategory(category);
        }
        public static bool CanLogErrors()
        {
            // Errors and exceptions ignore categories entirely. Only Instance and the flag matter.
            if (Instance == null || !Instance.LogErrors)
            {
                return false;
            }

            return true;
        }

        public static bool CanLogExceptions()
        {
            if (Instance == null || !Instance.LogExceptions)
            {
                return false;
            }

            return true;
        }

        public static bool CanLogCategory(string category)
        {
            if (Instance == null)
            {
                return false;
            }

            // A null map means UpdateCategoryMap never ran, so everything is allowed. Under
            // restriction, an unknown name returns false.
            if (!Instance.RestrictLoggingCategories || loggingCategoryMap == null)
            {
                return true;
            }

            return loggingCategoryMap.ContainsKey(category) && loggingCategoryMap[category];
        }

        public bool ContainsCategory(string category)
        {
            // Scans the lists rather than the map, so it reflects edits that UpdateCategoryMap has
            // not picked up yet.
            foreach (LogCategoryData categoryData in LoggingCategories)
            {
                if (categoryData.Category == category)
                {
                    return true;
                }
            }

            foreach (LogCategoryData categoryData in ExtraCategories)
            {
                if (categoryData.Category == category)
                {
                    return true;
                }
            }

            return false;
        }

        public void RemoveExtraCategory(string category)
        {
            // Removes only the first matching entry and does nothing when there is no match.
            int index = 0;
            bool found = false;

            foreach (LogCategoryData data in ExtraCategories)
            {
                if (data.Category == category)
                {
                    found = true;
                    break;
                }

                index++;
            }

            if (found)
            {
                ExtraCategories.RemoveAt(index);
            }
        }

        public void AddExtraCategory(string category)
        {
            LogCategoryData data = new LogCategoryData();
            data.Category = category;
            // Extra categories start enabled. No duplicate check is made; UpdateCategoryMap keeps
            // the first entry.
            data.Log = true;

            ExtraCategories.Add(data);
        }

        #endregion

        #region Private members

        /// <summary>
        /// Static, so the most recent UpdateCategoryMap on any instance defines the filter.
        /// </summary>
        private static Dictionary<string, bool> loggingCategoryMap;


        #endregion
    }

    [Serializable]
    public class LogCategoryData
    {
        #region Public members

        public string Category = String.Empty;
        /// <summary>
        /// Defaults to true, but RebuildCategoryList turns newly discovered categories off.
        /// </summary>
        public bool Log = true;

        #endregion
    }
}
