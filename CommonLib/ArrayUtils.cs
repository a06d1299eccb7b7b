/*
 * Formats arrays as text and compares them element by element; the shorter overloads fill in a
 * default separator, the full length or the default equality comparer and pass on to the overload
 * that does the work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CommonLib
{
    public static class ArrayUtils
    {
        public static string ArrayToHexString<T>(T[] array)
        {
            return ArrayToHexString(array, ", ");
        }

        public static string ArrayToHexString<T>(T[] array, string separator)
        {
            return ArrayToHexString(array, array.Length, separator);
        }

        /// <summary>
        /// Only the first size elements are written, each as at least two uppercase hex digits
        /// followed by the separator, so the result ends with a separator: bytes 0x0A and 0xFF with
        /// ", " give "0A, FF, ".
        /// </summary>
        public static string ArrayToHexString<T>(T[] array, int size, string separator)
        {
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < size; i++)
            {
                T currentValue = array[i];
                stringBuilder.Append(string.Format("{0:X2}{1}", currentValue, separator));
            }
            return stringBuilder.ToString();
        }

        public static string ArrayToIntString<T>(T[] array, string separator)
        {
            return ArrayToIntString(array, array.Length, separator);
        }

        /// <summary>
        /// Unlike the hex form, the separator goes only between elements: 1, 2, 3 with "-" give
        /// "1-2-3", and a size of zero gives an empty string.
        /// </summary>
        public static string ArrayToIntString<T>(T[] array, int size, string separator)
        {
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < size; i++)
            {
                T currentValue = array[i];
                stringBuilder.Append(currentValue);
                if (i < size - 1)
                {
                    stringBuilder.Append(separator);
                }
            }
            return stringBuilder.ToString();
        }

        public static bool AreArraysEqual<T>(T[] a, T[] b)
        {
            return AreArraysEqual(a, b, EqualityComparer<T>.Default);
        }

        /// <summary>
        /// Arrays of different length are unequal without calling the comparer; otherwise the first
        /// differing position returns false, and two empty arrays are equal.
        /// </summary>
        public static bool AreArraysEqual<T>(T[] a, T[] b, IEqualityComparer<T> comparer)
        {
            if (a.Length != b.Length)
            {
                return false;
            }

            for (int i = 0; i < a.Length; i++)
            {
                if (!comparer.Equals(a[i], b[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
