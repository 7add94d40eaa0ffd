/*
 * Generic class holding a private dictionary from keys to values, created empty in the
 * constructor, with no other members.
 */
using System.Collections.Generic;

namespace Octopus.ghSharpNeatLib.Iterator.Iterator.Traverse.Graph.assoc
{
    public class AssocMap<TKEY,TVALUE>
    {
        Dictionary<TKEY, TVALUE> assoc_map;

        public AssocMap()
        {
            assoc_map = new Dictionary<TKEY, TVALUE>();
        }
    }
}
