/*
 * Keeps a sorted collection of distinct values by storing each one as a key in a SortedList with a
 * dummy value of 0. Adding, counting, clearing, copying and enumerating all work on those keys, so
 * enumeration yields the items in ascending order.
 */
using System.Collections;
using System.Collections.Generic;

namespace Octopus
{
    namespace OctopusOriginal
    {
        class Set<T> : IEnumerable<T>
        {
            SortedList<T, int> list;

            public Set()
            {
                list = new SortedList<T, int>();
            }

            public void Add(T k)
            {
                // Duplicates are ignored, so adding 3, 1, 3 leaves {1, 3}.
                if (!list.ContainsKey(k))
                    list.Add(k, 0);
            }

            public int Count
            {
                get
                {
                    return list.Count;
                }
            }

            public void DeepCopy(Set<T> other)
            {
                // Clearing first makes the result match other exactly instead of merging with it.
                list.Clear();
                foreach (T k in other.list.Keys)
                    Add(k);
            }

            #region IEnumerable Members

            IEnumerator<T> IEnumerable<T>.GetEnumerator()
            {
                return list.Keys.GetEnumerator();
            }

            public void Clear()
            {
                list.Clear();
            }


            IEnumerator IEnumerable.GetEnumerator()
            {
                return list.Keys.GetEnumerator();
            }

            #endregion
        }
    }
}
