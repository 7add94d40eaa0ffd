using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;

using iterator.grasshopper;
using iterator.graph.layout;

namespace iterator.graph
{
    /// <summary>
    /// Represents an individual node within the network - roughly analogous to a grasshopper component
    /// Attributes:
    ///             
    /// SourceParam:    Are the immediate parameters supplied by the source node.
    /// TargetParam:    Are the immediate parameters required by the destination node.
    /// 
    /// SourceParam will always equal TargetParam.
    /// </summary>
    public class IterNode : Node<IterEdge>
    {
        IGH_ActiveObject gh_obj;            // reference to the corresponding grasshopper object.

        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="id">Id of the node</param>
        /// <param name="gh_obj">Grasshopper object represented</param>
        public IterNode(long id, IGH_ActiveObject gh_obj) : base(id, gh_obj.InstanceGuid, gh_obj.Name)
        {
            this.gh_obj = gh_obj;

            // Parameter objects get the GHParam type and no in or out parameter lists are set
            // here. Components get their parameter lists.
            if (gh_obj is IGH_Param)
            {
                this.type = (int)NodeType.GHParam;
            }
            else
            {

                this.in_params = GrasshopperGraphUtils.getObjectInParameters(gh_obj);
                this.out_params = GrasshopperGraphUtils.getObjectOutParameters(gh_obj);
            }

            value = 0.0d;
            // A layout is set here and then set again by the virtual createLayout, so a subclass
            // layout replaces the default one.
            layout = new NodeLayout(this);
            createLayout();
        }

        /// <summary>
        /// Get list of nodes with edges that have a successor relationship
        /// </summary>
        /// <returns></returns>
        public override List<INode> getSuccessors()
        {
            List<INode> successors = new List<INode>();

            foreach (IterEdge e in out_edges)
            {
                successors.Add(e.getTargetT());
            }

            return successors;
        }

        /// <summary>
        /// Get a list of nodes with edges that have a predecessor relationship
        /// </summary>
        /// <returns></returns>
        public override List<INode> getPredecessors()
        {
            List<INode> predecessors = new List<INode>();

            foreach (IterEdge e in in_edges)
            {
                predecessors.Add(e.getSourceT());
            }

            return predecessors;
        }

        /// <summary>
        /// Method called when initializing the node layout. Default layout is the NodeLayout.
        /// </summary>
        protected virtual void createLayout()
        {
            layout = new NodeLayout(this);
        }

        /// <summary>
        /// Reference to the grasshopper object
        /// </summary>
        public IGH_ActiveObject GHObject
        {
            get { return gh_obj; }
            set { gh_obj = value; }
        }
    }
}
