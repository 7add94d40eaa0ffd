/*
 * Stores node tags in a dictionary keyed by node Id, so marks follow the Id rather than the node
 * instance.
 */
using System;
using System.Collections.Generic;

namespace Octopus.ghSharpNeatLib.Iterator.graph.marker
{
    public class HashMapGraphMarker<TAGTYPE> : GraphMarker<TAGTYPE>
    {
        private Dictionary<long, TAGTYPE> map;

        public HashMapGraphMarker(TAGTYPE not_marked_tag) : base(not_marked_tag)
        {
            map = new Dictionary<long, TAGTYPE>();
        }

        /// <summary>
        /// Overwrites any earlier tag for the same Id.
        /// </summary>
        public override void mark(INode n, TAGTYPE tag)
        {
            if (map.ContainsKey(n.Id))
                map[n.Id] = tag;
            else 
                map.Add(n.Id, tag);
        }

        public override TAGTYPE getMark(INode n)
        {
            if (!map.ContainsKey(n.Id))
                return NOT_MARKED;

            return map[n.Id];
        }

        /// <summary>
        /// A node tagged with the NOT_MARKED value itself reads as unmarked, the same as an
        /// untagged node.
        /// </summary>
        public override bool isMarked(INode n)
        {
            // Compares with the default equality comparer, so a null tag is handled.
            return !EqualityComparer<TAGTYPE>.Default.Equals(getMark(n), NOT_MARKED);
        }
    }
}
