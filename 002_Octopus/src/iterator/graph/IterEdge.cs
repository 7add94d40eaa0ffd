using System;
using Rhino.Geometry;

using iterator.grasshopper;
using iterator.graph.layout;

namespace iterator.graph
{
    /// <summary>
    /// Represents a connection between a SourceParam of SourceNode to a TargetParam in TargetNode. Object is roughly analogous
    /// to a single wire within grasshopper.
    /// </summary>
    public class IterEdge : Edge<IterNode, double>
    {
        private NodeParameter source_param;                     // grasshopper objects of the source
        private NodeParameter target_param;                     // grasshopper objects of the target
        private EdgeLayout layout;                              // layout assigned to this edge

        /// <summary>
        /// Copy constructor. The parameters are shared with the original, and this constructor does
        /// not create a layout.
        /// </summary>
        public IterEdge(IterEdge o) : base(o.getSourceT(), o.getTargetT())
        {
            this.source_param = o.source_param;
            this.target_param = o.target_param;
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="sn">Source Node</param>
        /// <param name="tn">Target Node</param>
        /// <param name="sp">Source Parameter</param>
        /// <param name="tp">Target Parameter</param>
        public IterEdge(IterNode sn, IterNode tn, NodeParameter sp, NodeParameter tp)
            : base(sn, tn)
        {
            source_param = sp;
            target_param = tp;

            // createLayout is virtual and is called from the constructor, so a subclass override
            // runs before its own constructor body.
            createLayout();
        }

        public NodeParameter SourceParam
        {
            get { return source_param; }
            set { source_param = value; }
        }

        public NodeParameter TargetParam
        {
            get { return target_param; }
            set { target_param = value; }
        }

        /// <summary>
        /// The default layout for creation of an edge is "EdgeLayout".
        /// </summary>
        protected virtual void createLayout()
        {
            layout = new EdgeLayout(this);
        }

        public EdgeLayout Layout
        {
            get { return layout; }
            set { layout = value; }
        }

        /// <summary>
        /// Check whether the Edge's structurally match.
        /// </summary>
        /// <returns></returns>
        public override bool structEqual(IEdge e)
        {
            if (!(e is IterEdge))
                return false;

            IterEdge sharpe = (IterEdge)e;

            return base.structEqual(e) && source_param.Index == sharpe.source_param.Index && target_param.Index == sharpe.target_param.Index;
        }

        public override string ToString()
        {
            return (source_param.Index + " " + target_param.Index + " " + source_node.Id + " " + target_node.Id);
        }
    }
}
