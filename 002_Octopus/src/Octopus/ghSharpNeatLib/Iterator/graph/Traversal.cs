using System;
using System.Collections.Generic;

namespace Octopus.ghSharpNeatLib.Iterator.graph
{
    /**
     * Graph traversal functions
     */
    public class Traversal
    {
        public Traversal()
        {
        }

        /// <summary>
        /// A depth-first post-order walk: each node is added after everything reachable from
        /// it. Start nodes already reached are skipped.
        /// </summary>
        public List<TNODE> dfs_recurse<TNODE>(List<TNODE> start_nodes, IGraph g, bool down_stream) where TNODE : INode
        {
            List<TNODE> order = new List<TNODE>();
            HashSet<long> visited = new HashSet<long>();

            for (int i = 0; i < start_nodes.Count; ++i)
                if (!visited.Contains(start_nodes[i].Id))
                {
                    visited.Add(start_nodes[i].Id);
                    dfs_recurse_rec(start_nodes[i], visited, order, down_stream);
                    order.Add(start_nodes[i]);
                }


            return order;

        }
        /// <summary>
        /// Uses the node's own successor and predecessor lists, not the graph's; recursion depth
        /// grows with path length.
        /// </summary>
        private void dfs_recurse_rec<TNODE>(TNODE node, HashSet<long> visit_set, List<TNODE> order, bool down_stream) where TNODE : INode
        {
            List<INode> suc_nodes = null;
            if (down_stream) suc_nodes = node.getSuccessors();
            else suc_nodes = node.getPredecessors();

            for (int i = 0; i < suc_nodes.Count; ++i)
            {
                INode suc_node = suc_nodes[i];

                if (!visit_set.Contains(suc_node.Id))
                {
                    visit_set.Add(suc_node.Id);
                    // The cast to TNODE throws if a neighbour is a different INode type.
                    dfs_recurse_rec((TNODE)suc_node, visit_set, order, down_stream);
                    order.Add((TNODE)suc_node);
                }
            }

        }

        /// <summary>
        /// Breadth-first order from start; nodes are marked as visited when queued, so none is
        /// queued twice.
        /// </summary>
        public List<INode> bfs(INode start, IGraph g, bool down_stream)
        {
            List<INode> res = new List<INode>();

            Queue<INode> _queue = new Queue<INode>();

            HashSet<long> visited = new HashSet<long>();

            visited.Add(start.Id);

            _queue.Enqueue(start);

            while (_queue.Count > 0)
            {
                INode node = _queue.Dequeue();
                res.Add(node);

                List<INode> suc_nodes = null;
                if (down_stream) suc_nodes = g.getNodeSuccessors(node.Id);
                else suc_nodes = g.getNodePredecessors(node.Id);

                for (int i = 0; i < suc_nodes.Count; ++i)
                    if (!visited.Contains(suc_nodes[i].Id))
                    {
                        _queue.Enqueue(suc_nodes[i]);
                        visited.Add(suc_nodes[i].Id);
                    }



            }


            return res;

        }

    }
}
