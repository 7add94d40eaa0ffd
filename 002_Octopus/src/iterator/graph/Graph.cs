using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using iterator.graph.marker;

namespace iterator.graph
{
    /// <summary>
    /// A directed edge between two nodes with an optional label. Matching compares node ids only.
    /// </summary>
    public class Edge<TNODE, TLABEL> : IEdge where TNODE : INode
    {
        protected TNODE source_node, target_node;
        TLABEL label;

        public Edge(TNODE sn, TNODE tn)
        {
            source_node = sn;
            target_node = tn;
        }

        /// <summary>
        /// Get source node for this edge.
        /// </summary>
        /// <returns></returns>
        public TNODE getSourceT()
        {
            return source_node;
        }

        /// <summary>
        /// Get target node for this edge.
        /// </summary>
        /// <returns></returns>
        public TNODE getTargetT()
        {
            return target_node;
        }

        public override INode getSource()
        {
            return (INode)source_node;
        }

        public override INode getTarget()
        {
            return (INode)target_node;
        }

        /// <summary>
        /// Get/Set the label
        /// </summary>
        public TLABEL Label
        {
            get { return label; }
            set { label = value; }
        }

        /// <summary>
        /// Check whether Edges structurally match.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool structEqual(IEdge e)
        {
            if (!(e is Edge<TNODE, TLABEL>))
                return false;
            else
                return source_node.Id == e.getSource().Id && target_node.Id == e.getTarget().Id;
        }
    }

    /// <summary>
    /// Nodes are keyed by id and also by their data, so both the id and any non-null data must be
    /// unique.
    /// </summary>
    public class Graph<TNODE, TEDGE, TLABEL> : IGraph
                    where TNODE : Node<TEDGE>
                    where TEDGE : Edge<TNODE, TLABEL>
    {
        Dictionary<long, TNODE> nodes;
        Dictionary<object, TNODE> node_assoc_mapping;
        List<TEDGE> edges;

        public Graph()
        {
            nodes = new Dictionary<long, TNODE>();
            node_assoc_mapping = new Dictionary<object, TNODE>();
            edges = new List<TEDGE>();
        }

        public override IGraph duplicate()
        {
            // Always returns null.
            return null;
        }

        #region "Nodes"
        /// <summary>
        /// Add a node into the structure, pending redundancy.
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public override bool addNode(INode n)
        {
            if (!(n is TNODE)) 
                return false; // type check

            return addNode((TNODE)n);
        }

        public bool addNode(TNODE n)
        {
            if (nodes.ContainsKey(n.Id))
                return false; // node ids must be unique.

            // Dictionary.Add throws if another node already uses this data, even though the id
            // check above passed; the node is then not stored.
            if(n.Data != null)
                node_assoc_mapping.Add(n.Data, n);

            nodes.Add(n.Id, n);

            return true;
        }

        /// <summary>
        /// Remove node
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public override bool removeNode(INode n)
        {
            if (!(n is TNODE)) 
                return false; // type check

            return removeNode((TNODE)n);
        }

        /// <summary>
        /// Remove node from graph structure, detaching any connected edges.
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public bool removeNode(TNODE n)
        {
            return removeNode(n.Id);
        }

        /// <summary>
        /// Remove nodes with ids in list, detaching connected edges
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public override bool removeNodes(List<long> ids)
        {
            for (int i = 0; i < ids.Count; i++)
                removeNode(ids[i]);
            return true;
        }

        /// <summary>
        /// Remove nodes, detaching connected edges
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        public bool removeNodes(List<TNODE> nodes)
        {
            for (int i = 0; i < nodes.Count; i++)
                removeNode(nodes[i]);
            return true;
        }

        /// <summary>
        /// Remove node with given id, detaching connected edges
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override bool removeNode(long id)
        {
            /* Find node to be removed, return false if node
             * doesn't exist in graph.
             */
            TNODE target = default(TNODE);
            nodes.TryGetValue(id, out target);
            // A missing id leaves default(TNODE), which is null for the class node types used
            // here.
            if (target == null) 
                return false;

            if (target.Data != null)
                node_assoc_mapping.Remove(target.Data);

            /* Remove the in edges */
            TEDGE[] in_edges = target.InEdges.ToArray(); 
            for (int i = 0; i < in_edges.Length; i++)
                removeEdge(in_edges[i]);

            /* Remove the out edges */
            TEDGE[] out_edges = target.OutEdges.ToArray();
            for (int i = 0; i < out_edges.Length; i++)
                removeEdge(out_edges[i]);

            /* Remove node from graph */
            return nodes.Remove(id);
        }

        /// <summary>
        /// Find a node with a specific id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public TNODE getNodeById(long id)
        {
            TNODE n = default(TNODE);
            nodes.TryGetValue(id, out n);
            return n;
        }

        /// <summary>
        /// Find a node containing the specified data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public TNODE getNodeByData(object data) {
            TNODE n = default(TNODE);
            node_assoc_mapping.TryGetValue(data, out n);
            return n;
        }

        /// <summary>
        /// Get node with given id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override INode getNode(long id)
        {
            TNODE n = default(TNODE);
            nodes.TryGetValue(id, out n);
            return n;
        }

        /// <summary>
        /// Get node containing the given data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override INode getNode(object data)
        {
            TNODE n = default(TNODE);
            node_assoc_mapping.TryGetValue(data, out n);
            return n;
        }

        public override List<INode> getNodePredecessors(long n)
        {
            TNODE node = default(TNODE);
            nodes.TryGetValue(n, out node);

            if (node == null)
                return null;

            return node.getPredecessors();
        }

        public override List<INode> getNodeSuccessors(long n)
        {
            TNODE node = default(TNODE);
            nodes.TryGetValue(n, out node);

            if (node == null)
                return null;
            return node.getSuccessors();
        }

        /// <summary>
        /// Get a list of nodes with edges that contain a predecessor relationship with
        /// this node
        /// </summary>
        /// <param name="n">Id of this node</param>
        /// <returns></returns>
        public List<TNODE> getNodePredecessorsT(long n)
        {
            List<INode> predecessors = getNodePredecessors(n);

            if (predecessors == null)
                return null;

            List<TNODE> predecessorsT = new List<TNODE>(predecessors.Count);

            for (int i = 0; i < predecessors.Count; i++)
                predecessorsT.Add((TNODE)predecessors[i]);

            return predecessorsT;
        }

        /// <summary>
        /// Get a list of nodes with edges that contain a successor relationship with
        /// this node
        /// </summary>
        /// <param name="n">Id of this node</param>
        /// <returns></returns>
        public List<TNODE> getNodeSuccessorsT(long n)
        {
            List<INode> predecessors = getNodeSuccessors(n);

            if (predecessors == null)
                return null;

            List<TNODE> predecessorsT = new List<TNODE>(predecessors.Count);

            for (int i = 0; i < predecessors.Count; i++)
                predecessorsT.Add((TNODE)predecessors[i]);
            
            return predecessorsT;
        }
        #endregion

        #region "Edges"
        public TEDGE findEqualEdge(TEDGE edge)
        {
            for (int i = 0; i < edges.Count; i++)
                if (edges[i].structEqual(edge))
                    return edges[i];
            return default(TEDGE);
        }

        /// <summary>
        /// Add an egde into the structure, pending redundancy.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool addEdge(IEdge e)
        {
            if (!(e is TEDGE))
                return false; // type check

            return addEdge((TEDGE)e);
        }

        /// <summary>
        /// Adds an edge, provided the database is structurally consistent.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public bool addEdge(TEDGE e)
        {
            // Check if the edge is structurally defined
            // within the given in/out nodes
            bool check = e.getSourceT().containsOutEdge(e);
            bool check2 = e.getTargetT().containsInEdge(e);

            // There is an inconsistency in the database!
            if (check != check2)
                throw new Exception("add edge failed. Inconsistency found.");

            // If the edge is already defined, we return false
            if (check)
                return false;

            edges.Add(e);
            e.getSourceT().addOutEdge(e);
            e.getTargetT().addInEdge(e);

            return true;
        }

        /// <summary>
        /// Remove the edge and detatch from connected nodes
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public bool removeEdge(TEDGE e)
        {
            // Check if the edge is structurally defined
            // within the given in/out nodes
            bool check = e.getSourceT().containsOutEdge(e);
            bool check2 = e.getTargetT().containsInEdge(e);

            // There is an inconsistency in the database!
            if (check != check2)
                throw new Exception("remove edge failed. Inconsistency found.");

            // If the edge is not defined, we return false
            if (!check)
                return false;

            edges.Remove(e);
            e.getSourceT().removeOutEdge(e);
            e.getTargetT().removeInEdge(e);

            return true;
        }
        #endregion

        /// <summary>
        /// Check if the set contains a node with the given id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool containsNode(long id)
        {
            return nodes.ContainsKey(id);
        }

        /// <summary>
        /// Check if the set contains this node data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool containsNodeData(object data)
        {
            return node_assoc_mapping.ContainsKey(data);
        }

        /// <summary>
        /// Starts at the node count and returns the first id not used by any node in the graph.
        /// </summary>
        public int getNextUID()
        {
            int id = nodes.Count;
            while (nodes.ContainsKey(id))
                id++;
            return id;
        }

        /// <summary>
        /// Get count of number of nodeds
        /// </summary>
        /// <returns></returns>
        public override int nodeCount()
        {
            return nodes.Count;
        }

        /// <summary>
        /// Return list of all nodes
        /// </summary>
        /// <returns></returns>
        public override INode[] getNodes()
        {
            return getNodesT();
        }

        public TNODE[] getNodesT()
        {
            // The order follows the dictionary's internal order and is not sorted by id.
            TNODE[] nodes = new TNODE[nodeCount()];
            this.nodes.Values.CopyTo(nodes, 0);
            return nodes;
        }

        /// <summary>
        /// Get a list of all edges
        /// </summary>
        public List<TEDGE> Edges
        {
            get { return edges; }
        }

        /// <summary>
        /// Get a list of all nodes (counterpart for Edges)
        /// </summary>
        public List<TNODE> Nodes
        {
            get
            {
                List<TNODE> nodes = new List<TNODE>();
                foreach (TNODE node in this.nodes.Values)
                {
                    nodes.Add(node);
                }
                return nodes;
            }
        }

        public override GraphMarker<TAGTYPE> createMarker<TAGTYPE>(TAGTYPE not_marked_tag)
        {
            return new HashMapGraphMarker<TAGTYPE>(not_marked_tag);
        }
    }

    public class Graph_Test
    {
        public Graph_Test()
        {

        }
    }
}
