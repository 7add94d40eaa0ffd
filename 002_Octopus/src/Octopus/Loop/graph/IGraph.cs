using System.Collections.Generic;
using System.Linq;
using Octopus.Loop.graph.marker;

namespace Octopus.Loop.graph
{
    /// <summary>
    /// Directed edge; both ends are fixed by the concrete type.
    /// </summary>
    public abstract class IEdge
    {
        /// <summary>
        /// Returns the source node.
        /// </summary>
        /// <returns></returns>
        public abstract INode getSource();

        /// <summary>
        /// Returns the target node.
        /// </summary>
        /// <returns></returns>
        public abstract INode getTarget();

        /// <summary>
        /// Returns true if both edges are structurally equal.
        /// </summary>
        public abstract bool structEqual(IEdge e);

    }

    /// <summary>
    /// Base graph node. Id is the graph key and Data the lookup key, and both should stay fixed
    /// while the node is in a graph.
    /// </summary>
    public abstract class INode
    {
        private long id;
        public long Id
        {
            get { return id; }
            set { id = value; }
        }

        private object data;
        /// <summary>
        /// add a certain object to the node. This might be an associated object.
        /// </summary>
        public object Data
        {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// Returns the nodes on incoming edges.
        /// </summary>
        public abstract List<INode> getPredecessors();
        /// <summary>
        /// return a list of successors
        /// </summary>
        public abstract List<INode> getSuccessors();

        public INode(long id, object data)
        {
            this.id = id;
            this.data = data;
        }
    }
    
    /// <summary>
    /// Graph contract without type parameters, used where node and edge types are not known.
    /// </summary>
    public abstract class IGraph
    {      
        /// <summary>
        /// The number of nodes in the graph.
        /// </summary>
        public abstract int nodeCount();

        /// <summary>
        /// Adds a node to the graph.
        /// Note that the node must be a member of this particular graph.
        /// </summary>
        /// <param name="n"></param>
        /// <returns>true if the node was added</returns>
        public abstract bool addNode(INode n);

        /// <summary>
        /// Removes the node from this graph, if it exists. removes also all adjacent edges.
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public abstract bool removeNode(INode n);

        /// <summary>
        /// Removes a node by id from this graph if existing.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public abstract bool removeNode(long id);

        /// <summary>
        /// Removes all nodes with a id in list
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public abstract bool removeNodes(List<long> ids);

        /// <summary>
        /// Adds an edge between two nodes.
        /// </summary>
        /// <param name="e"></param>
        /// <returns>true if added</returns>
        public abstract bool addEdge(IEdge e);
                
        /// <summary>
        /// return node array
        /// </summary>
        /// <returns></returns>
        public abstract INode[] getNodes();

        /// <summary>
        /// Return a vector of predecessors for a certain node
        /// </summary>
        /// <param name="n"></param>
        /// <returns>vector of nodes or null if node does not exist</returns>
        public abstract List<INode> getNodePredecessors(long n);
        
        /// <summary>
        /// Return a vector of successors for a certain node
        /// </summary>
        /// <param name="n"></param>
        /// <returns>vector of nodes or null if node does not exist</returns>
        public abstract List<INode> getNodeSuccessors(long n);

        /// <summary>
        /// Returns the node by its id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public abstract INode getNode(long id);

        /// <summary>
        /// Returns the node associated with this data object
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public abstract INode getNode(object data);

        /// <summary>
        /// Returns an duplicated instance of this object graph
        /// </summary>
        /// <returns></returns>
        public abstract IGraph duplicate();

        /// <summary>
        /// Creates a marker for this graph
        /// </summary>
        /// <typeparam name="TAGTYPE"></typeparam>
        /// <param name="not_marked_tag"></param>
        /// <returns></returns>
        public abstract GraphMarker<TAGTYPE> createMarker<TAGTYPE>(TAGTYPE not_marked_tag);
    }
}
