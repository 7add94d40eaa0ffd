using System;
using System.Collections.Generic;
using System.Linq;

namespace Octopus.ghSharpNeatLib.Iterator.graph
{
    /// <summary>
    /// Implementation of the strongly connected components using Tarjan's
    /// algorithm.
    /// </summary>
    public class TarjanAlgorithm
    {
        public TarjanAlgorithm()
        { }

        /// <summary>
        /// Next discovery index to hand out; it counts up from 0.
        /// </summary>
        private long suind;
        private marker.GraphMarker<long> inds;
        private marker.GraphMarker<long> llink;
        private Stack<INode> _s;
        private List<List<INode>> _scc;
        private IGraph g;



        //Building a list of the strongly connected components 
        public List<List<INode>> build(IGraph g)
        {

            this.g = g;
            // A mark of -1 means the node has not been visited; real indices start at 0.
            inds = g.createMarker(-1L);
            llink = g.createMarker(-1L);


            INode[] nodes = g.getNodes();

            _s = new Stack<INode>(); //The stack supports all node operations.
            _scc = new List<List<INode>>(); //Contains the equivalent classes.
            suind = 0;
            for (int i = 0; i < g.nodeCount(); i++)
                inds.mark(nodes[i], -1);
            foreach (INode n in nodes)
                if (inds.getMark(n) == -1) strongConnect(n); //Fire the algorithm
            return _scc;
        }

        private void strongConnect(INode n)
        {
            long ui = n.Id; //The node index; in the paper
            inds.mark(n, suind); //the smallest index reachable from v
            llink.mark(n, suind); //the root of a set of nodes
            suind++;
            _s.Push(n);
            // Recursion depth can reach the node count on long chains.
            List<INode> suc_edges = g.getNodeSuccessors(n.Id);
            for (int i = 0; i < suc_edges.Count; ++i)
            {
                INode suc_node = suc_edges[i];
                if (inds.getMark(suc_node) == -1)
                {
                    strongConnect(suc_node);
                    // After a child returns, its low-link is carried up, so the smallest reachable
                    // index spreads back to the root.
                    llink.mark(n, (llink.getMark(n) <= llink.getMark(suc_node)) ? llink.getMark(n) : llink.getMark(suc_node));
                }
                else if (_s.Contains(suc_node)) //If the node is not removed from s
                {
                    llink.mark(n, (llink.getMark(n) <= llink.getMark(suc_node)) ? llink.getMark(n) : inds.getMark(suc_node));
                }
            }
            // Equal index and low-link mark n as the root; everything above it on the stack
            // belongs to its component.
            if (llink.getMark(n) == inds.getMark(n)) //If n is the root of the subgraph
            {
                List<INode> comp = new List<INode>();
                INode curn = null;
                do //Get a list of all elements down to v
                {
                    curn = _s.Pop();
                    comp.Add(curn);

                }
                while (curn.Id != n.Id);

                _scc.Add(comp);
            }

        }


    }
}
