/*
 * Authors' library: in-place shuffles of arrays and lists (Fisher-Yates). randomizeListSameOrder
 * repeats the permutation of the last randomizeList, so two paired lists stay paired.
 */
using System.Collections.Generic;

namespace EduUtils.Common
{
    public static class ArrayUtils
    {
        /// <summary>
        /// The permutation applied by the last randomizeList: item i went to position _lastOrder[i].
        /// </summary>
        private static int[] _lastOrder = new int[0];

        public static void randomize<T>(ref T[] array)
        {
            for (int i = array.Length - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                (array[i], array[j]) = (array[j], array[i]);
            }
        }

        public static void randomizeList<T>(ref List<T> list)
        {
            int[] order = new int[list.Count];
            for (int i = 0; i < order.Length; i++)
            {
                order[i] = i;
            }
            randomize(ref order);
            _lastOrder = order;
            randomizeListSameOrder(ref list);
        }

        /// <summary>
        /// Moves the items the way the last randomizeList moved its items; the list must have the
        /// same length.
        /// </summary>
        public static void randomizeListSameOrder<T>(ref List<T> list)
        {
            if (list.Count != _lastOrder.Length)
            {
                throw new System.ArgumentException("randomizeListSameOrder: the list has " + list.Count +
                                                   " items, the last shuffle had " + _lastOrder.Length);
            }
            var original = new List<T>(list);
            for (int i = 0; i < original.Count; i++)
            {
                list[_lastOrder[i]] = original[i];
            }
        }
    }
}
