using System.Collections.Generic;

using iterator.graph.marker;

namespace iterator.graph
{
    /// <summary>
    /// Nodes are represented by an id and contained data
    /// </summary>
    public abstract class INode
    {
        long id;
        object data;

        /// <summary>
        /// Grab list of all nodes that are predecessors
        /// </summary>
        /// <returns></returns>
        public abstract List<INode> getPredecessors();

        /// <summary>
        /// Grab a list of all nodes that are successors 
        /// </summary>
        /// <returns></returns>
        public abstract List<INode> getSuccessors();

        public INode(long id, object data)
        {
            this.id = id;
            this.data = data;
        }

        /// <summary>
        /// Get/Sets the id of this node
        /// </summary>
        public long Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Get/Sets the data currently contained.
        /// </summary>
        public object Data
        {
            get { return data; }
            set { data = value; }
        }
    }

    /// <summary>
    /// Any two INodes can be connected by an IEdge, keeping track of direction (src -> tgt).
    /// </summary>
    public abstract class IEdge
    {
        /// <summary>
        /// Source node of this edge
        /// </summary>
        /// <returns></returns>
        public abstract INode getSource();

        /// <summary>
        /// Target node of this edge
        /// </summary>
        /// <returns></returns>
        public abstract INode getTarget(); // target node of this edge

        /// <summary>
        /// Structural match of endpoints. Graph.findEqualEdge uses this to find duplicates.
        /// </summary>
        public abstract bool structEqual(IEdge e);
    }

    /// <summary>
    /// Defines a graph topology 
    /// </summary>
    public abstract class IGraph
    {
        public abstract int nodeCount(); // the number of nodes contained within this graph

        /// <summary>
        /// Attempts to add a node to this graph structure
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public abstract bool addNode(INode n);

        /// <summary>
        /// Attempts to remove the target node and connected edges
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public abstract bool removeNode(INode n);

        /// <summary>
        /// Attempts to remove the node with provided id and connected edges
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public abstract bool removeNode(long id);

        /// <summary>
        /// Attempts to remove the nodes (by id) and there connected edges
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public abstract bool removeNodes(List<long> ids);

        /// <summary>
        /// Adds an edge to the graph
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public abstract bool addEdge(IEdge e);

        /// <summary>
        /// Returns list of all nodes
        /// </summary>
        /// <returns></returns>
        public abstract INode[] getNodes();

        /// <summary>
        /// Returns list of predecessors for the node with given id
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public abstract List<INode> getNodePredecessors(long n);

        /// <summary>
        /// Returns list of successors for the node with the given id
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public abstract List<INode> getNodeSuccessors(long n);

        /// <summary>
        /// Get node with specified id, default null.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public abstract INode getNode(long id);

        /// <summary>
        /// Get node with specified data, default null.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public abstract INode getNode(object data);

        /// <summary>
        /// Create a deep copy of this graph
        /// </summary>
        /// <returns></returns>
        public abstract IGraph duplicate();

        /// <summary>
        /// Create a new graph marker
        /// </summary>
        /// <typeparam name="TAGTYPE"></typeparam>
        /// <param name="not_marked_tag"></param>
        /// <returns></returns>
        public abstract GraphMarker<TAGTYPE> createMarker<TAGTYPE>(TAGTYPE not_marked_tag);
    }
}
