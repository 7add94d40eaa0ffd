/*
 * Records one tag per node in a dictionary keyed by the node's Id. A node with no entry reports
 * the NOT_MARKED tag given to the constructor. isMarked compares against that tag, so a node
 * marked with the NOT_MARKED value counts as unmarked.
 */
using System;
using System.Collections.Generic;

namespace Octopus.Loop.graph.marker
{
    public class HashMapGraphMarker<TAGTYPE> : GraphMarker<TAGTYPE>
    {
        /// <summary>
        /// Keyed by Id rather than by node reference, so separate node objects that share an Id
        /// share one mark.
        /// </summary>
        private Dictionary<long, TAGTYPE> map;

        public HashMapGraphMarker(TAGTYPE not_marked_tag) : base(not_marked_tag)
        {
            map = new Dictionary<long, TAGTYPE>();
        }

        public override void mark(INode n, TAGTYPE tag)
        {
            // Marking again replaces the earlier tag.
            if (map.ContainsKey(n.Id))
            {
                //update
                map[n.Id] = tag;
            }
            else
            {
                //create new
                map.Add(n.Id, tag);
            }
        }

        public override TAGTYPE getMark(INode n)
        {
            // Absent nodes report the sentinel instead of throwing KeyNotFoundException.
            if (!map.ContainsKey(n.Id))
                return this.NOT_MARKED;

            return map[n.Id];
        }

        public override bool isMarked(INode n)
        {
            TAGTYPE tag = this.getMark(n);
            // Compares with the default equality comparer, so a null tag is handled.
            return !EqualityComparer<TAGTYPE>.Default.Equals(tag, this.NOT_MARKED);
        }
    }
}
