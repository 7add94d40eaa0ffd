/*
 * Graph edge between two iterator nodes that also records which output parameter of the source
 * feeds which input parameter of the target, and carries a layout object. Two IterEdges are
 * structurally equal only when both node ids and both parameter indices match.
 */
using System;

namespace Octopus.ghSharpNeatLib.Iterator.graph
{
    public class IterEdge : Edge<IterNode, Double>
    {
        private NodeParameter source_param, target_param;
        private EdgeLayout layout;

        /// <summary>
        /// Copies the parameters but not the layout, so Layout stays null until assigned.
        /// </summary>
        public IterEdge(IterEdge o) : base(o.getSourceT(),o.getTargetT())
        {
            source_param = o.source_param;
            target_param = o.target_param;
        }

        public IterEdge(IterNode sn, IterNode tn, NodeParameter sp, NodeParameter tp)
            : base(sn, tn) 
        {
            source_param = sp;
            target_param = tp;
            createLayout();
        }

        public NodeParameter SourceParam { get { return source_param; } set { source_param = value; } }
        public NodeParameter TargetParam { get { return target_param; } set { target_param = value; } }
        
        protected virtual void createLayout() { layout = new EdgeLayout(this); }
        public EdgeLayout Layout { get { return layout; } set { layout = value; } }

        public override bool structEqual(IEdge e)
        {
            if (!(e is IterEdge))
                return false;
            
            IterEdge i_e = (IterEdge)e;
            // Two wires between the same nodes from different output indices are distinct edges,
            // so the graph keeps both.
            return base.structEqual(e) && source_param.Index == i_e.source_param.Index && target_param.Index == i_e.target_param.Index;
        }

        public override string ToString()
        {
            return source_param.Index + " " + target_param.Index + " " + source_node.Id + " " + target_node.Id;
        }
    }
}
