/*
 * Splits a Graph into strongly connected components with Tarjan's method. build resets all state
 * and starts a depth-first search at each unvisited node. strongConnect tracks the discovery order
 * and the lowest index reachable, and pops a finished component off the stack. Components come out
 * after every component reachable from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Octopus.OctopusOriginal.graph
{
    public class TarjanAlgorithm
    {
        public TarjanAlgorithm()
        {}

        public List<List< int > > build( Graph g )
        {
            _scc = new List<List<int>>();
            _s = new Stack<int>();
            _g = g;
            _suind = 0;

            _inds = new int[g.Nodes.Count];
            for (int i = 0; i < g.Nodes.Count; ++i)
                _inds[i] = -1;
            _llink = new int[g.Nodes.Count];

            foreach (Node n in _g.Nodes)
            {
                if (_inds[n.id] == -1)
                    strongConnect( n.id );
            }

            return _scc;
        }
        /// <summary>
        /// The recursion depth grows with the longest search path.
        /// </summary>
        private void strongConnect( int n )
        {
            _inds[n] = _suind;
            _llink[n] = _suind;
            ++_suind;

            _s.Push( n );
            List<Node> succ = _g.getNodeSuccessors( n );
            for (int i = 0; i < succ.Count; ++i)
            {
                Node sn = succ[i];
                if (_inds[sn.id] == -1)
                {
                    strongConnect( sn.id );
                    // A child with a lower reachable index lowers this node's too.
                    _llink[n] = _llink[n] <= _llink[sn.id] ? _llink[n] : _llink[sn.id];
                }
                else if (_s.Contains( sn.id ))
                    _llink[n] = _llink[n] <= _inds[sn.id] ? _llink[n] : _inds[sn.id];
            }

            // This node roots a component, so nodes are popped down to it, in reverse push order.
            if (_llink[n] == _inds[n])
            {
                List<int> src = new List<int>();
                int t = -1;
                while (t != n)
                {
                    t = _s.Pop();
                    src.Add( t );
                }
                _scc.Add( src );
            }

        }

        private int _suind;
        private int[] _inds;
        private int[] _llink;
        private Graph _g;
        private Stack<int> _s;
        private List<List<int>> _scc;
    }
}
