using System.Collections.Generic;

namespace Octopus.Loop.Iterator.Traverse.Graph.assoc
{
    /// <summary>
    /// This class provides basic generic map operations with put and get operators. The only 
    /// addition is that the put operator automatically overiddes if the key is already in the map.
    /// 
    /// This class is used in the evaluation of two distinct graphs which was created independently
    /// but has similarities.
    /// </summary>
    public class AssocMap<TKEY,TVALUE>
    {
        /// <summary>
        /// Hashmap containing the associations between two distinct graphs
        /// </summary>
        private Dictionary<TKEY, TVALUE> assoc_map;

        public AssocMap()
        {
            assoc_map = new Dictionary<TKEY, TVALUE>();
        }
    }
}
