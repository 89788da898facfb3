/*
 * Extension methods that return a new array holding the original elements followed by extra ones;
 * the single-element and list overloads both route into the array overload.
 */
using System.Collections.Generic;

namespace Core {
    public static class ArrayExtensions {
        public static T[] Append<T>(this T[] array, T[] appendArray) {
            // A null source counts as empty, so the result is a fresh copy rather than appendArray
            // itself.
            if (array == null) {
                array = new T[appendArray.Length];
                for (var i = 0; i < appendArray.Length; i++) {
                    array[i] = appendArray[i];
                }
            }
            else {
                var newArray = new T[array.Length + appendArray.Length];

                for (var i = 0; i < array.Length; i++) {
                    newArray[i] = array[i];
                }

                for (var i = 0; i < appendArray.Length; i++) {
                    // Shifted by the original length: appending [3] to [1, 2] writes 3 at index 2.
                    newArray[i + array.Length] = appendArray[i];
                }

                array = newArray;
            }

            return array;
        }

        public static T[] Append<T>(this T[] array, T newElement) {
            return array.Append(new List<T> {newElement});
        }

        public static T[] Append<T>(this T[] array, List<T> appendList) {
            return array.Append(appendList.ToArray());
        }
    }
}
