using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Loop.graph.marker;

namespace Octopus.Loop.graph
{
    /// <summary>
    /// Generic graph template for a node of type TNODE, edge of type TEDGE and a costs label of type TLABEL
    /// </summary>
    /// <typeparam name="TNODE"></typeparam>
    /// <typeparam name="TEDGE"></typeparam>
    /// <typeparam name="TLABEL"></typeparam>
    public class Graph<TNODE, TEDGE, TLABEL> : IGraph
        where TNODE : Node<TEDGE>
        where TEDGE : Edge<TNODE, TLABEL>
    {
        /// <summary>
        /// Nodes keyed by id; duplicate ids are refused.
        /// </summary>
        private Dictionary<long, TNODE> nodes;
        /// <summary>
        /// Second index from node data to node; only nodes with non-null data are entered.
        /// </summary>
        private Dictionary<object, TNODE> node_assoc_mapping;
        private List<TEDGE> edges;

        /// <summary>
        /// Constructs an empty graph.
        /// The graph is directed with labeled edges.
        /// </summary>
        public Graph()
        {
            nodes = new Dictionary<long, TNODE>();
            node_assoc_mapping = new Dictionary<object, TNODE>();
            edges = new List<TEDGE>();
        }

        /// <summary>
        /// Always returns null; no copy is made.
        /// </summary>
        public override IGraph duplicate()
        {
            return null;
        }

        /// <summary>
        /// Adds a node to the graph.
        /// Note that the node must be a member of this particular graph.
        /// </summary>
        /// <param name="n"></param>
        /// <returns>true if the node was added</returns>
        public override bool addNode(INode n)
        {
            if (!(n is TNODE))
                return false;
            return addNode((TNODE)n);
        }

        /// <summary>
        /// Adds a node to the graph.
        /// Note that the node must be a member of this particular graph.
        /// </summary>
        /// <param name="n"></param>
        /// <returns>true if the node was added</returns>
        public bool addNode(TNODE n)
        {
            // A duplicate id returns false; a new id with data already present makes
            // Dictionary.Add throw before the node is stored.
            if (nodes.ContainsKey(n.Id))
                return false;
            if (n.Data != null)
                node_assoc_mapping.Add(n.Data, n);
            nodes.Add(n.Id, n);
            return true;
        }
        
        /// <summary>
        /// Removes the node from this graph, if it exists. removes also all adjacent edges.
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public override bool removeNode(INode n)
        {
            if (!(n is TNODE))
                return false;
            return removeNode((TNODE)n);
        }

        /// <summary>
        /// Removes the given node, if it exists. Removes also all adjacent edges.
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public bool removeNode(TNODE n)
        {
            return removeNode(n.Id);
        }
        
        /// <summary>
        /// removes a certain node given by its id if it exists. Also all edges are removed which are adjacent to the node.
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public override bool removeNodes(List<long> ids)
        {
            // Always reports true, even when some ids were absent.
            for (int i = 0; i < ids.Count; ++i)
                removeNode(ids[i]);
            return true;
        }

        /// <summary>
        /// removes a certain node given by its id if it exists. Also all edges are removed which are adjacent to the node.
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public bool removeNodes(List<TNODE> nodes)
        {
            for (int i = 0; i < nodes.Count; ++i )
                removeNode(nodes[i]);
            return true;
        }
        
        /// <summary>
        /// removes a certain node given by its id if it exists. Also all edges are removed which are adjacent to the node.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override bool removeNode(long id)
        {
            TNODE n = null;
            nodes.TryGetValue(id, out n);
            if (n == null)
                return false;
            // The data index entry is removed first so lookups by data stop finding the node.
            if (n.Data != null)
                node_assoc_mapping.Remove(n.Data);
            // The edge sets are copied to arrays because removeEdge changes them during the loop.
            TEDGE[] ein = n.InEdges.ToArray();
            for (int i = 0; i < ein.Length; ++i)
                removeEdge(ein[i]);
            TEDGE[] eout = n.OutEdges.ToArray();
            for (int i = 0; i < eout.Length; ++i)
                removeEdge(eout[i]);
            
                return nodes.Remove(id);
        }

        /// <summary>
        /// Returns the node with the given Id.
        /// </summary>
        /// <returns></returns>
        public TNODE getNodeById(long id)
        {
            TNODE temp = null;
            nodes.TryGetValue(id, out temp);
            return temp;
        }

        /// <summary>
        /// Returns the node with the given data.
        /// </summary>
        /// <returns></returns>
        public TNODE getNodeByData(object data)
        {
            TNODE temp = null;
            node_assoc_mapping.TryGetValue(data, out temp);
            return temp;
        }

        /// <summary>
        /// Returns the node with the given Id.
        /// </summary>
        /// <returns></returns>
        public override INode getNode(long id)
        {
            TNODE temp = null;
            nodes.TryGetValue(id, out temp);
            return temp;
        }

        /// <summary>
        /// Returns the node with the given data.
        /// </summary>
        /// <returns></returns>
        public override INode getNode(object data)
        {
            TNODE temp = null;
            node_assoc_mapping.TryGetValue(data, out temp);
            return temp;
        }
        
        /// <summary>
        /// Return a vector of predecessors for a certain node
        /// </summary>
        /// <param name="n"></param>
        /// <returns>vector of nodes or null if node does not exist</returns>
        public override List<INode> getNodePredecessors(long n)
        {
            TNODE temp = null;
            nodes.TryGetValue(n, out temp);
            if (temp == null)
                return null;
            return temp.getPredecessors();
        }
        
        /// <summary>
        /// Return a vector of successors for a certain node
        /// </summary>
        /// <param name="n"></param>
        /// <returns>vector of nodes or null if node does not exist</returns>
        public override List<INode> getNodeSuccessors(long n)
        {
            TNODE temp = null;
            nodes.TryGetValue(n, out temp);
            if (temp == null)
                return null;
            return temp.getSuccessors(); 
        }

        public List<TNODE> getNodePredecessorsT(long n)
        {
            List<INode> temp = getNodePredecessors(n);
            if (temp == null)
                return null;
            List<TNODE> result = new List<TNODE>(temp.Count);
            for (int i = 0; i < temp.Count; ++i)
            {
                // Safe because only TNODE instances get into nodes and their edges connect TNODEs.
                result.Add((TNODE)temp[i]); // will always work
            }
            return result;
        }
        
        public List<TNODE> getNodeSuccessorsT(long n)
        {
            List<INode> temp = getNodeSuccessors(n);
            if (temp == null)
                return null;
            List<TNODE> result = new List<TNODE>(temp.Count);
            for (int i = 0; i < temp.Count; ++i)
            {
                result.Add((TNODE)temp[i]); // will always work
            }
            return result;
        }

        /// <summary>
        /// Returns the edge if another edge exists which is structurally equal.
        /// The method uses the method structEqual.
        /// </summary>
        /// <param name="edge"></param>
        /// <returns></returns>
        public TEDGE findEqualEdge(TEDGE edge)
        {
            for (int i = 0; i < edges.Count; ++i)
            {
                if (edges[i].structEqual(edge))
                    return edges[i];
            }
            return null;
        }

        /// <summary>
        /// Adds an edge between two nodes.
        /// </summary>
        /// <param name="e"></param>
        /// <returns>true if added</returns>
        public override bool addEdge(IEdge e)
        {
            if (!(e is TEDGE))
                return false;
            return addEdge((TEDGE)e);
        }

        /// <summary>
        /// Adds an edge between two nodes.
        /// throws an exception if the edge is registered inconsistently at its nodes.
        /// </summary>
        /// <param name="e"></param>
        /// <returns>true if added</returns>
        public bool addEdge(TEDGE e)
        {
            // An edge must be registered at both ends or neither; a half registration throws.
            bool out_contained = e.getSourceT().containsOutEdge(e);
            bool in_contained = e.getTargetT().containsInEdge(e);
            if (out_contained != in_contained)
                throw new Exception("add edge failed. Inconsistency found.");
            // Already present means not added; presence is whatever the nodes' contains checks
            // use.
            if (out_contained)
                return false;
            edges.Add(e);
            e.getSourceT().addOutEdge(e);
            e.getTargetT().addInEdge(e);
            return true;
        }

        /// <summary>
        /// removes an edge from the graph.
        /// throws an exception if the edge is registered inconsistently at its nodes.
        /// </summary>
        /// <param name="e"></param>
        /// <returns>true if removed</returns>
        public bool removeEdge(TEDGE e)
        {
            bool out_contained = e.getSourceT().containsOutEdge(e);
            bool in_contained = e.getTargetT().containsInEdge(e);
            if (out_contained != in_contained)
                throw new Exception("remove edge failed. Inconsistency found.");
            if (!out_contained)
                return false;
            edges.Remove(e);
            e.getSourceT().removeOutEdge(e);
            e.getTargetT().removeInEdge(e);
            return true;
        }

        public bool containsNode(long id)
        {
            return nodes.ContainsKey(id);
        }

        public bool containsNodeData(object data)
        {
            return node_assoc_mapping.ContainsKey(data);
        }

        /// <summary>
        /// Starts at the node count and moves up to the first id that no node uses yet.
        /// </summary>
        public int getNextUID()
        {
            // the id space is not conserved atm
            int id = nodes.Count;
            while (nodes.ContainsKey(id))
                ++id;
            return id;
        }

        /// <summary>
        /// The number of nodes in the graph.
        /// </summary>
        public override int nodeCount()
        {
            return nodes.Count;
        }

        /// <summary>
        /// return node array
        /// </summary>
        /// <returns></returns>
        public override INode[] getNodes()
        {
            return getNodesT();
        }

        /// <summary>
        /// Return the node list.
        /// </summary>
        /// <returns></returns>
        public TNODE[] getNodesT()
        {
            // The array follows dictionary order, which is not guaranteed to match insertion
            // order.
            TNODE[] temp = new TNODE[nodeCount()];
            nodes.Values.CopyTo(temp, 0);
            return temp;
        }

        /// <summary>
        /// Gives out the live list; changing it skips the node edge registration.
        /// </summary>
        public List<TEDGE> Edges
        {
            get {
                return edges;
            }
        }

        /// <summary>
        /// Returns a new list on every call.
        /// </summary>
        public List<TNODE> Nodes
        {
            get
            {
                List<TNODE> temp = new List<TNODE>();
                foreach(TNODE node in nodes.Values)
                    temp.Add(node);
                return temp;
            }
        }

        public override GraphMarker<TAGTYPE> createMarker<TAGTYPE>(TAGTYPE not_marked_tag)
        {
            return new HashMapGraphMarker<TAGTYPE>(not_marked_tag);
        }
    }
}
