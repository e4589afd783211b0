/*
 * Extension helpers for copying an array slice, searching an array with Equals, and testing that a
 * string is all digits.
 */
using System;

namespace Shared
{
    public static class SharedExtension
    {
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
        /// <summary>
        /// Null elements are skipped, so searching for null returns -1.
        /// </summary>
        public static int IndexOf<T>(this T[] data, T obj)
        {
            for (int n = 0; n < data.Length; n++)
            {
                if (data[n] != null && data[n].Equals(obj))
                    return n;
            }
            return -1;
        }
        public static bool Contains<T>(this T[] data, T obj)
        {
            return IndexOf<T>(data, obj)!=-1;
        }
        /// <summary>
        /// An empty string returns true.
        /// </summary>
        public static bool IsNumeric(this string data)
        {
            foreach (var ch in data)
            {
                if (!Char.IsDigit(ch))
                    return false;
            }
            return true;
        }
    }
}
