/*
 * Directed edge between two TNODE nodes with a label of type TLABEL; the typed getters and the
 * INode overrides return the same two fields.
 */
namespace Octopus.Loop.graph
{
    public class Edge<TNODE,TLABEL> : IEdge
        where TNODE : INode
    {
        protected TNODE source_node;
        protected TNODE target_node;

        public Edge(TNODE sn, TNODE tn)
        {
            this.source_node = sn;
            this.target_node = tn;
        }

        public TNODE getSourceT()
        {
            return source_node;
            
        }
        public TNODE getTargetT()
        {
            return target_node;
        }
        


        public override INode getSource()
        {
            return source_node;
        }

        public override INode getTarget()
        {
            return target_node;
        }

        private TLABEL label;
        public TLABEL Label
        {
            get { return label; }
            set { label = value; }
        }

        /// <summary>
        /// Returns true if both edges connect the same source and target nodes.
        /// </summary>
        public override bool structEqual(IEdge e)
        {
            // Only the type and the ids of both endpoints are compared, so two edges between the
            // same nodes count as equal whatever their labels.
            if (!(e is Edge<TNODE, TLABEL>))
                return false;
            return source_node.Id == e.getSource().Id && target_node.Id == e.getTarget().Id;
        }
    }

}
