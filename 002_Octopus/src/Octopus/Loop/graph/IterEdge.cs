/*
 * An edge between two IterNodes that also records which source output parameter and which target
 * input parameter it joins, and that lays itself out when built.
 */
using System;

namespace Octopus.Loop.graph
{
    public class IterEdge : Edge<IterNode,double>
    {
        /// <summary>
        /// Shares the nodes and the parameter objects of o; createLayout is not called here, so
        /// Layout stays null until it is set.
        /// </summary>
        public IterEdge(IterEdge o) : base(o.getSourceT(), o.getTargetT())
        {
            source_param = o.source_param;
            target_param = o.target_param;
        }

        public IterEdge(IterNode sn, IterNode tn, NodeParameter sp, NodeParameter tp) : base(sn, tn)
        {
            source_param = sp;
            target_param = tp;

            createLayout();
        }
        
        private NodeParameter source_param;
        public NodeParameter SourceParam
        {
            get { return source_param; }
            set { source_param = value; }
        }

        private NodeParameter target_param;
        public NodeParameter TargetParam
        {
            get { return target_param; }
            set { target_param = value; }
        }

        protected virtual void createLayout()
        {
            layout = new EdgeLayout(this);
        }

        private EdgeLayout layout;
        public EdgeLayout Layout
        {
            get { return layout; }
            set { layout = value; }
        }

        public override bool structEqual(IEdge e)
        {
            if (!(e is IterEdge))
                return false;
            IterEdge e2 = (IterEdge)e;
            // Edges match only if they have the same node ids and parameter indices; for example,
            // node 0 output 1 to node 3 input 0 differs from node 0 output 2 to node 3 input 0.
            return base.structEqual(e) && source_param.Index == e2.source_param.Index && target_param.Index == e2.target_param.Index;
        }

        public override string ToString()
        {
            return source_param.Index + " " + target_param.Index + " " + source_node.Id + " " + target_node.Id;
        }
    }
}
