/*
 * Directed graph that stores nodes by numeric id and, when their data is non-null, also by data
 * object, plus a flat list of edges. Each edge is additionally recorded in its source's out-edges
 * and its target's in-edges, and adding or removing an edge first checks that both ends agree.
 * Removing a node removes its data mapping and all its edges before the id. The IGraph overrides
 * check the runtime type, cast and forward to the typed methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.ghSharpNeatLib.Iterator.graph.marker;

namespace Octopus.ghSharpNeatLib.Iterator.graph
{
    // A Graph is a generic container for Nodes, those must be of type TNODE or subclass, else the insertion is not permitted. 
    // The data of a node is exclusive. Only one instance is allowed. TEDGE is edge type or subclass. Else the insertion is not permitted. 
    // Edges without any Nodes are not allowed. One case of removing a node is removing its edges first. The Graph class also bahaves like this.
    //   
    public class Graph<TNODE, TEDGE, TLABEL> : IGraph where TNODE : Node<TEDGE> where TEDGE : Edge<TNODE, TLABEL>
    {
        private Dictionary<long, TNODE> nodes;
        /// <summary>
        /// Holds only nodes whose Data is non-null; such nodes can be found both by data and by id.
        /// </summary>
        private Dictionary<System.Object, TNODE> node_assoc_mapping;
        /// <summary>
        /// Edges in insertion order; findEqualEdge scans it linearly.
        /// </summary>
        private List<TEDGE> edges;

        public Graph()
        {
            nodes = new Dictionary<long, TNODE>();
            node_assoc_mapping = new Dictionary<object, TNODE>();
            edges = new List<TEDGE>();
        }

        public override IGraph duplicate()
        {
            return null;
        }

        /// <summary>
        /// Objects of another node type are refused with false rather than an exception.
        /// </summary>
        public override bool addNode(INode n) 
        {
            if (!(n is TNODE))
                return false;
            return addNode((TNODE)n);
        }

        public bool addNode(TNODE n) {
            // A duplicate id is rejected; a duplicate non-null Data throws ArgumentException from
            // the Dictionary instead, before the id is stored.
            if (nodes.ContainsKey(n.Id))
                return false;
            // A node with null Data stays reachable only by id.
            if (n.Data != null)
                node_assoc_mapping.Add(n.Data, n);
            nodes.Add(n.Id, n);
            return true;
        }

        public override bool removeNode(INode n) {
            if (!(n is TNODE))
                return false;
            return removeNode((TNODE)n);
        }
        
        public bool removeNode(TNODE n)
        {
            return removeNode(n.Id);
        }

        /// <summary>
        /// Per-node results are ignored and the result is always true; unknown ids are simply
        /// skipped.
        /// </summary>
        public override bool removeNodes(List<long> ids)
        {
            for (int i = 0; i < ids.Count; ++i)
                removeNode(ids[i]);
            return true;
        }

        public bool removeNodes(List<TNODE> nodes)
        {
            for (int i = 0; i < nodes.Count; ++i)
                removeNode(nodes[i]);
            return true;
        }

        /// <summary>
        /// Unknown ids return false. The edge lists are copied with ToArray because removeEdge
        /// changes them during the loop; a self-loop appears in both copies and its second removal
        /// just returns false.
        /// </summary>
        public override bool removeNode(long id)
        {
            TNODE obj = null;

            if (!nodes.TryGetValue(id, out obj) || obj == null)
                return false;

            if (obj.Data != null)
                node_assoc_mapping.Remove(obj.Data);

            TEDGE[] in_edges = obj.InEdges.ToArray();
            for (int i = 0; i < in_edges.Length; ++i)
            {
                removeEdge(in_edges[i]);
            }

            TEDGE[] out_edges = obj.OutEdges.ToArray();
            for (int i = 0; i < out_edges.Length; ++i)
            {
                removeEdge(out_edges[i]);
            }

            return nodes.Remove(id);
        }

        
        public TNODE getNodeById(long id)
        {
            TNODE result = null;
            nodes.TryGetValue(id, out result);
            return result;
        }

        public TNODE getNodeByData(System.Object data)
        {
            TNODE result = null;
            node_assoc_mapping.TryGetValue(data, out result);
            return result;
        }

        public override INode getNode(long id)
        {
            TNODE result = null;
            nodes.TryGetValue(id, out result);
            return result;
        }

        public override INode getNode(object data)
        {
            TNODE result = null;
            node_assoc_mapping.TryGetValue(data, out result);
            return result;
        }

        /// <summary>
        /// Unknown ids yield null, not an empty list.
        /// </summary>
        public override List<INode> getNodePredecessors(long n)
        {
            TNODE node = null;
            nodes.TryGetValue(n, out node);
            if (node == null) return null;
            return node.getPredecessors();
        }

        public override List<INode> getNodeSuccessors(long n)
        {
            TNODE node = null;
            nodes.TryGetValue(n, out node);
            if (node == null) return null;
            return node.getSuccessors();
        }

        /// <summary>
        /// Each neighbour is cast to TNODE; null passes through for unknown ids.
        /// </summary>
        public List<TNODE> getNodePredecessorsT(long n)
        {
            List<INode> pre = getNodePredecessors(n);

            if (pre == null) return null;

            List<TNODE> result = new List<TNODE>(pre.Count);
            for (int i = 0; i < pre.Count; ++i)
            {
                result.Add((TNODE)pre[i]);
            }
            return result;
        }

        public List<TNODE> getNodeSuccessorsT(long n)
        {
            List<INode> pre = getNodeSuccessors(n);

            if (pre == null) return null;

            List<TNODE> result = new List<TNODE>(pre.Count);
            for (int i = 0; i < pre.Count; ++i)
            {
                result.Add((TNODE)pre[i]);
            }
            return result;
        }

        /// <summary>
        /// Returns the first stored edge that structEqual matches, or null.
        /// </summary>
        public TEDGE findEqualEdge(TEDGE edge)
        {
            for (int i = 0; i < edges.Count; ++i)
                if (edges[i].structEqual(edge))
                    return edges[i];
            return null;
        }

        public override bool addEdge(IEdge e)
        {
            if (!(e is TEDGE))
                return false;
            return addEdge((TEDGE)e);
        }

        /// <summary>
        /// A mismatch between the source's and target's edge lists throws, and an edge already
        /// present returns false; only a new edge is stored in the list and both nodes.
        /// </summary>
        public bool addEdge(TEDGE e) 
        {
            bool src_has_out_edge = e.getSourceT().containsOutEdge(e);
            bool tar_has_in_edge = e.getTargetT().containsInEdge(e);

            if (src_has_out_edge != tar_has_in_edge)
                throw new Exception("add edge failed. Inconsistency found.");

            if (src_has_out_edge)
                return false;

            edges.Add(e);
            e.getSourceT().addOutEdge(e);
            e.getTargetT().addInEdge(e);
            return true;
        }

        /// <summary>
        /// Mirrors addEdge: inconsistent ends throw, an edge not present returns false.
        /// </summary>
        public bool removeEdge(TEDGE e) 
        {
            bool src_has_out_edge = e.getSourceT().containsOutEdge(e);
            bool tar_has_in_edge = e.getTargetT().containsInEdge(e);

            if (src_has_out_edge != tar_has_in_edge)
                throw new Exception("remove edge failed. Inconsistency found.");

            if (!src_has_out_edge) 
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
        
        public bool containsNodeData(System.Object data)
        {
            return node_assoc_mapping.ContainsKey(data);
        }

        // Gets the next unused unique id
        public int getNextUID()
        {
            // Starts at the node count and walks up to the first free id, e.g. ids {0,1,5} give 3
            // and ids {1,2,3} give 4.
            int id = nodes.Count;
            while (nodes.ContainsKey(id))
                ++id;
            return id;
        }

        public override int nodeCount()
        {
            return nodes.Count;
        }

        public override INode[] getNodes() 
        {
            return getNodesT();
        }

        /// <summary>
        /// A fresh array in dictionary enumeration order.
        /// </summary>
        public TNODE[] getNodesT()
        {
            TNODE[] result = new TNODE[nodeCount()];
            nodes.Values.CopyTo(result, 0);
            return result;
        }

        /// <summary>
        /// The live list; changing it directly bypasses the nodes' edge lists.
        /// </summary>
        public List<TEDGE> Edges { get { return edges; } }

        public List<TNODE> Nodes
        {
            // Builds a new list on each call.
            get
            {
                List<TNODE> result = new List<TNODE>();
                
                IEnumerator<TNODE> n = nodes.Values.GetEnumerator();
                while (n.MoveNext())
                    result.Add(n.Current);

                return result;
            }
        }

        public override GraphMarker<TAGTYPE> createMarker<TAGTYPE>(TAGTYPE not_marked_tag)
        {
            return new HashMapGraphMarker<TAGTYPE>(not_marked_tag);
        }
    }
}
