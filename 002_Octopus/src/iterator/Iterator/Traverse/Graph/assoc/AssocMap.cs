/*
 * Generic key-to-value association that holds a private dictionary, which its constructor creates
 * empty.
 */
using System.Collections.Generic;

namespace iterator.Iterator.Traverse.Graph.assoc
{
    public class AssocMap<TKEY, TVALUE>
    {
        private Dictionary<TKEY, TVALUE> assoc_map;

        public AssocMap()
        {
            assoc_map = new Dictionary<TKEY, TVALUE>();
        }
    }
}
