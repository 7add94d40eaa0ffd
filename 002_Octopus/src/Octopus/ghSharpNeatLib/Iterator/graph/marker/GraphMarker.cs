namespace Octopus.ghSharpNeatLib.Iterator.graph.marker
{
    /// <summary>
    /// Marks graph nodes with tags to be used
    /// by algorithms operating on the graph.
    /// </summary>
    /// <typeparam name="TAGTYPE">The object used for marking the graph.</typeparam>
    public abstract class GraphMarker<TAGTYPE>
    {
        /// <summary>
        /// Marking a node again replaces its tag; nodes are identified by Id.
        /// </summary>
        public abstract void mark(INode n, TAGTYPE tag);

        public abstract TAGTYPE getMark(INode n);

        public abstract bool isMarked(INode n);

        /// <summary>
        /// The not-marked value is a sentinel; if a node is given this tag it reads as unmarked.
        /// </summary>
        public GraphMarker(TAGTYPE not_marked_tag)
        {
            this.not_marked_tag = not_marked_tag;
        }

        private TAGTYPE not_marked_tag;
        public TAGTYPE NOT_MARKED { get { return not_marked_tag; } }
    }
}
