/*
 * Generic helpers over an enum's defined values; all but Parse are built on GetValues, which
 * returns them in Enum.GetValues order, and the string lookups compare each value's name against
 * the input.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Core
{
    public static class EnumUtils
    {
        public static List<T> GetValues<T>(List<T> ignoreList = null)
        {
            List<T> valuesList = new List<T>((T[])Enum.GetValues(typeof(T)));

            // A null or empty ignore list returns every value unfiltered.
            if (ignoreList == null || ignoreList.Count == 0 || ignoreList.Count >= valuesList.Count)
                return valuesList;
            else
            {
                List<T> newList = new List<T>(valuesList.Count - ignoreList.Count);

                foreach (T item in valuesList)
                    if (!ignoreList.Contains(item))
                        newList.Add(item);

                return newList;
            }
        }

        public static T GetRandomEnumValue<T>()
        {
            List<T> valueList = GetValues<T>();

            // Range's int upper bound is exclusive, so each index from 0 to Count-1 can be picked.
            return valueList[UnityEngine.Random.Range(0, valueList.Count)];
        }

        public static T GetLastEnumValue<T>()
        {
            List<T> valueList = GetValues<T>();

            // Last in Enum.GetValues order, which sorts by underlying value rather than
            // declaration order.
            return valueList[valueList.Count - 1];
        }

        public static int GetEnumLength<T>()
        {
            List<T> valueList = GetValues<T>();

            return valueList.Count;
        }

        public static T Parse<T>(string stringValue, bool ignoreCase = false /* parse is case sensitive by default for back compatibily */) where T : struct
        {
            // Unlike the StringToEnum lookups, Enum.Parse also accepts numeric strings and
            // comma-separated flag names, and it throws on unknown input.
            return (T)Enum.Parse(typeof(T), stringValue, ignoreCase);
        }

        public static T StringToEnum<T>(string stringValue, T defaultValue)
        {
            // Names are matched with string.CompareTo, a case-sensitive culture comparison; when
            // nothing matches, defaultValue is returned.
            foreach (T enumValue in GetValues<T>())
                if (enumValue.ToString().CompareTo(stringValue) == 0)
                    return enumValue;

            return defaultValue;
        }

        public static bool StringToEnum<T>(string stringValue, T defaultValue, out T value)
        {
            foreach (T enumValue in GetValues<T>())
            {
                if (enumValue.ToString().CompareTo(stringValue) == 0)
                {
                    value = enumValue;
                    return true;
                }
            }

            // The out value is defaultValue whenever false is returned.
            value = defaultValue;
            return false;
        }

        public static bool IsValidEnumValue<T>(string stringValue)
        {
            foreach (T enumValue in GetValues<T>())
                if (enumValue.ToString().CompareTo(stringValue) == 0)
                    return true;


            return false;
        }
    }
}
