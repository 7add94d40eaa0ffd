namespace Octopus.Loop.graph.marker
{
    /// <summary>
    /// Tags nodes during traversal. Any node that was never tagged reports the NOT_MARKED value.
    /// </summary>
    public abstract class GraphMarker<TAGTYPE>
    {
        /// <summary>
        /// Tag that stands for a node that is not marked
        /// </summary>
        private TAGTYPE not_marked_tag;

        public abstract void mark(INode n, TAGTYPE tag);

        public abstract TAGTYPE getMark(INode n);

        public abstract bool isMarked(INode n);

        /// <summary>
        /// Because not_marked_tag acts as the sentinel, marking a node with that value makes it
        /// read as unmarked.
        /// </summary>
        public GraphMarker(TAGTYPE not_marked_tag)
        {
            this.not_marked_tag = not_marked_tag;
        }

        public TAGTYPE NOT_MARKED
        {
            get
            {
                return this.not_marked_tag;
            }
        }
    }
}
