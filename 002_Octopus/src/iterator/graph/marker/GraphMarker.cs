namespace iterator.graph.marker
{
    /// <summary>
    /// Associates a tag with graph nodes, using a caller-chosen sentinel value for nodes that are
    /// not marked.
    /// </summary>
    public abstract class GraphMarker<TAGTYPE>
    {
        /// <summary>
        /// The not marked tag.
        /// An identifier that says a node is not marked.
        /// </summary>
        private TAGTYPE not_marked_tag;

        /// <summary>
        /// Marks a node as tag.
        /// If the nopde n was already maked, its marker is replaced.
        /// </summary>
        public abstract void mark(INode n, TAGTYPE tag);

        /// <summary>
        /// Get the tag assigned to node n.
        /// If the node has not been marked yet
        /// </summary>
        public abstract TAGTYPE getMark(INode n);

        /// <summary>
        /// Evaluates if a node has been marked or not.
        /// If getMarker(graphMarker,node neq GraphMarker.NOT_MARKED
        /// </summary>
        public abstract bool isMarked(INode n);

        #region constructor

        /// <summary>
        /// The sentinel must not be a value used as a real mark, or marked nodes would read as
        /// unmarked.
        /// </summary>
        public GraphMarker(TAGTYPE not_marked_tag)
        {
            this.not_marked_tag = not_marked_tag;
        }

        #endregion

        #region properties

        public TAGTYPE NOT_MARKED
        {
            get { return not_marked_tag; }
        }

        #endregion
    }
}
