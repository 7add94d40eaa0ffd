namespace Octopus.ghSharpNeatLib.Iterator.graph
{
    // A Edge is a generic relation between two nodes;
    // The data (which is stored as label) of a node is exclusive. Only one instance is allowed. 
    // Further a node must be a instance of node type TNODE or subclass. Else the insertion into the graph is not permitted. 

    public class Edge<TNODE, TLABEL> : IEdge where TNODE : INode
    {
        protected TNODE source_node, target_node;
        private TLABEL label;

        public Edge(TNODE sn, TNODE tn)
        {
            source_node = sn;
            target_node = tn;
        }

        public TNODE getSourceT() { return source_node; }
        public TNODE getTargetT() { return target_node; }

        public override INode getSource() { return source_node; }
        public override INode getTarget() { return target_node; }

        public TLABEL Label { get { return label; } set { label = value; } }

        // Intended for equality checking (predicate) not object equals
        // ignores the TLABEL and just looks on source, target
        public override bool structEqual(IEdge e)
        {
            // Edges of a different generic type are never equal, even with the same node ids.
            if (!(e is Edge<TNODE, TLABEL>))
                return false;
            // Only node ids are compared, so two edges between the same nodes count as equal
            // whatever their labels.
            return source_node.Id == e.getSource().Id && target_node.Id == e.getTarget().Id;
        }
    }
}
