/*
 * Stores a directed graph of nodes indexed by their id, linking output parameters to input
 * parameters. Node-level adjacency lists in both directions keep each node pair once, and a flat
 * Edge list keeps each parameter-level edge once. TarjanAlgorithm walks these successor lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Octopus.OctopusOriginal.graph
{
    public class Edge
    {
        public Edge( Edge o )
        {
            this.s_param_id = o.s_param_id;
            this.t_param_id = o.t_param_id;
            this.s_node_id = o.s_node_id;
            this.t_node_id = o.t_node_id;
        }
        public Edge( int spid, int tpid, int scindx, int tcindx )
        {
            this.s_param_id = spid;
            this.t_param_id = tpid;
            this.s_node_id = scindx;
            this.t_node_id = tcindx;
        }

        /// <summary>
        /// Two edges are equal when all four ids match.
        /// </summary>
        public bool equals( Edge g )
        {
            return this.s_param_id == g.s_param_id && this.t_param_id == g.t_param_id
                && this.s_node_id == g.s_node_id && this.t_node_id == g.t_node_id;
        }

        public int s_node_id;
        public int s_param_id;
        public int t_node_id;
        public int t_param_id;
    }

    public class Graph
    {
        public Graph()
        {
            _adjList_out = new List<List< int > >();
            _adjList_in = new List<List< int > >();
            _edge_list = new List< Edge >();
            _nodes = new List<Node>();
            _data_node_mapping = new Dictionary<object, Node>();
        }

        /// <summary>
        /// Grows the lists so n.id is a valid index, with gaps filled by null. The map key is the
        /// id itself, and Dictionary.Add throws on a key already present.
        /// </summary>
        public void addNode( Node n )
        {
            this.resizeContainers( n.id );
            _nodes[n.id] = n;
            _data_node_mapping.Add( n.id, n );
        }

        /// <summary>
        /// The same as above, except lookups later go by data rather than by id.
        /// </summary>
        public void addNode( Node n, object data )
        {
            this.resizeContainers( n.id );
            _nodes[n.id] = n;
            _data_node_mapping.Add( data, n );
        }
        

        public Node getNodeData(object data )
        {
            Node n = null;
            _data_node_mapping.TryGetValue( data, out n );
            return n;
        }

        /// <summary>
        /// Both nodes must already be added, or the list indexers throw. The parameter link is
        /// appended on each call, while node adjacency and Edge records are added only once.
        /// </summary>
        public void addEdge( int from, int to, int from_p_id, int to_p_id )
        {
            _nodes[from].output_params[from_p_id].out_edges.Add( _nodes[to].input_params[to_p_id] );
            if (!_adjList_out[from].Contains( to ))
            {
                _adjList_out[from].Add( to );
                _adjList_in[to].Add( from );
            }

            Edge edge = new Edge( from_p_id, to_p_id, from, to );
            if (!_nodes[from].containsOutEdge( edge ))
            {
                _nodes[from].out_edges.Add( edge );
                _edge_list.Add( new Edge( from_p_id, to_p_id, from, to ) );
            }
            if (!_nodes[to].containsInEdge( edge ))
                _nodes[to].in_edges.Add( edge );
        }

        /// <summary>
        /// Throws for ids beyond the list. Gap slots return false.
        /// </summary>
        public bool containsNode( int id )
        {
            return _nodes[id] != null;
        }

        public bool containsNodeData( object data )
        {
            Node n = null;
            return _data_node_mapping.TryGetValue( data, out n );
        }

        private void resizeContainers( int id )
        {
            if (_adjList_out.Count <= id)
            {
                int counter = id - _adjList_out.Count + 1;
                for (int i = 0; i < counter; ++i)
                {
                    _adjList_out.Add( new List<int>() );
                    _adjList_in.Add( new List<int>() );
                }
            }
            if (_nodes.Count <= id)
            {
                int counter = id - _nodes.Count + 1;
                for (int i = 0; i < counter; ++i)
                {
                    _nodes.Add( null );
                }
            }
        }

        public List< Node > getNodePredecessors( int n )
        {
            if (n >= _adjList_in.Count)
                return null;

            List< Node > pred = new List<Node>();
            List<int> idList = _adjList_in[n];
            for (int i = 0; i < idList.Count; ++i)
                pred.Add( _nodes[idList[i]] );
            return pred;
        }
        /// <summary>
        /// Returns the live internal list, so changes to it alter the graph.
        /// </summary>
        public List<int> getNodePredecessorsId( int n )
        {
            if (n >= _adjList_in.Count)
                return null;

            return _adjList_in[n];
        }
        public List<Node> getNodeSuccessors( int n )
        {
            if (n >= _adjList_out.Count)
                return null;

            List<Node> succ = new List<Node>();
            List<int> idList = _adjList_out[n];
            for (int i = 0; i < idList.Count; ++i)
                succ.Add( _nodes[idList[i]] );
            return succ;
        }

        /// <summary>
        /// Returns one past the highest id reserved so far.
        /// </summary>
        public int getNextUID()
        {
            return _nodes.Count;
        }
        public int nodeSize()
        {
            return _nodes.Count;
        }

        public List<Node> Nodes
        {
            get { return _nodes; }
        }
        public List<Edge> Edges
        {
            get { return _edge_list; }
        }

        private List< List< int > > _adjList_out = new List<List< int > >();
        private List< List< int > > _adjList_in = new List<List< int > >();
        private List< Edge > _edge_list;
        private Dictionary< object, Node > _data_node_mapping;
        private List< Node > _nodes;
    }
}
