using System;
using System.Linq;

namespace Education.Helpers
{
    public static class ArrayHelper
    {
        /// <summary>
        /// Lengths and offsets go to Buffer.BlockCopy, which counts bytes. Element counts therefore
        /// equal byte counts only for byte arrays, which is what KeyHelper passes.
        /// </summary>
        public static T[] ConcatArrays<T>(params T[][] arrays)
        {
            var rv = new T[arrays.Sum(arr => arr.Length)];
            var offset = 0;
            if (arrays != null)
            {
                foreach (var array in arrays)
                {
                    Buffer.BlockCopy(array, 0, rv, offset, array.Length);
                    offset += array.Length;
                }
            }

            return rv;
        }

        public static T[] ConcatArrays<T>(T[] arr1, T[] arr2)
        {
            var rv = new T[arr1.Length + arr2.Length];
            Buffer.BlockCopy(arr1, 0, rv, 0, arr1.Length);
            Buffer.BlockCopy(arr2, 0, rv, arr1.Length, arr2.Length);

            return rv;
        }

        /// <summary>
        /// start and length are byte positions, as above. A range past the end of arr makes
        /// BlockCopy throw ArgumentException.
        /// </summary>
        public static T[] SubArray<T>(T[] arr, int start, int length)
        {
            var sub = new T[length];
            Buffer.BlockCopy(arr, start, sub, 0, length);
            return sub;
        }

        public static T[] SubArray<T>(T[] arr, int start)
        {
            return SubArray(arr, start, arr.Length - start);
        }

        /// <summary>
        ///     Compares two byte arrays using constant time, unless their lengths differ. This method
        ///     is resistant to timing attacks.
        /// </summary>
        /// <param name="a">An array</param>
        /// <param name="b">Another array, but not necessarily the same length as <paramref name="a" /></param>
        /// <returns>
        ///     true if the contents of <paramref name="a" /> and <paramref name="b" /> are equal and their lengths are
        ///     equal
        /// </returns>
        public static bool ConstantTimeEquals(byte[] a, byte[] b)
        {
            // The length difference is folded into diff first, so arrays of different length never
            // compare equal. Example: {1,2} against {1,2,3} starts with diff 2^3 = 1 and stays
            // non-zero.
            var diff = (uint) (a.Length ^ b.Length);
            for (var i = 0; i < a.Length && i < b.Length; i++)
                diff |= (uint) a[i] ^ b[i];
            return diff == 0;
        }
    }
}
