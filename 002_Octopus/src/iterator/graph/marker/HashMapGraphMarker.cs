/*
 * Tags graph nodes in a dictionary keyed by node Id, so two nodes with the same Id share one mark.
 * An unmarked node reads back as NOT_MARKED, and a node tagged with a value equal to NOT_MARKED
 * counts as unmarked.
 */
using System;
using System.Collections.Generic;

namespace iterator.graph.marker
{
    public class HashMapGraphMarker<TAGTYPE> : GraphMarker<TAGTYPE>
    {
        /// <summary>
        /// Node-Tag map
        /// </summary>
        private Dictionary<long, TAGTYPE> map;

        #region constructor
        public HashMapGraphMarker(TAGTYPE not_marked_tag)
            :base(not_marked_tag)
        {
            map = new Dictionary<long, TAGTYPE>();
        }

        #endregion

        /// <summary>
        /// Replaces any earlier tag stored for the same Id.
        /// </summary>
        public override void mark(INode n, TAGTYPE tag)
        {
            if (map.ContainsKey(n.Id))
            {
                map[n.Id] = tag;
                return;
            }
            map.Add(n.Id, tag);
        }

        public override TAGTYPE getMark(INode n)
        {
            if (map.ContainsKey(n.Id) == false)
            {
                return NOT_MARKED;
            }
            return map[n.Id];
        }

        public override bool isMarked(INode n)
        {
            // Compares with the default equality comparer, so a null NOT_MARKED or tag is
            // handled.
            return !EqualityComparer<TAGTYPE>.Default.Equals(getMark(n), NOT_MARKED); 
        }

    }

}
