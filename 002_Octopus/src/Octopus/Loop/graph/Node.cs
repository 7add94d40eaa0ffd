using System;
using System.Collections.Generic;

namespace Octopus.Loop.graph
{
    /// <summary>
    /// Keeps directed edges in two lists, one incoming and one outgoing. Duplicate edges are
    /// allowed, because add does not check for them.
    /// </summary>
    public class Node<TEDGE> : INode where TEDGE : IEdge
    {
        
        private List<TEDGE> in_edges;
        private List<TEDGE> out_edges;

        public Node(long id, object data) : base(id, data)
        {
            in_edges = new List<TEDGE>();
            out_edges = new List<TEDGE>();
        }


        /// <summary>
        /// Add an incoming edge
        /// </summary>
        /// <param name="e"></param>
        public virtual void addInEdge(TEDGE e)
        {
            in_edges.Add(e);
        }

        /// <summary>
        /// Remove the incoming edge. This method uses the id field to try to remove the 
        /// edge. The size of the edge list must be decrease
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public virtual bool removeInEdge(TEDGE e)
        {
            // Removes by TEDGE equality, and only the first occurrence is removed.
            return in_edges.Remove(e);
        }

        /// <summary>
        /// Add an outgoing edge
        /// </summary>
        /// <param name="e"></param>
        public virtual void addOutEdge(TEDGE e)
        {
            out_edges.Add(e);
        }


        /// <summary>
        /// Remove the outgoing edge. This method uses the id field to try to remove the
        /// edge. The size of the edge list must be decrease
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public virtual bool removeOutEdge(TEDGE e)
        {
            return out_edges.Remove(e);
        }

        
        /// <summary>
        /// Uses structEqual rather than reference equality, so an edge that is equivalent but not
        /// the same object is found.
        /// </summary>
        public virtual bool containsInEdge(TEDGE e)
        {
            for (int i = 0; i < in_edges.Count; i++)
            {
                if (in_edges[i].structEqual(e))
                    return true;
            }

            return false;
        }

        public virtual bool containsOutEdge(TEDGE e)
        {
            for (int i = 0; i < out_edges.Count; i++)
            {
                if (out_edges[i].structEqual(e))
                    return true;
            }

            return false;
        }

        public override List<INode> getPredecessors()
        {
            //stop condition
            if (in_edges == null)
                return null;
            

            //we need to all predecessors and add to the list
            List<INode> pred = new List<INode>();

            //the HashSet must be local because in each tree down there will 
            //be a different path to follow.
            HashSet<long> id_set = new HashSet<long>();
            // Each source node appears once even when several edges come from it; the order is
            // that of its first edge.
            for (int i = 0; i < in_edges.Count; i++)
            {
                TEDGE e = in_edges[i];

                if (id_set.Contains(e.getSource().Id))
                    continue;

                pred.Add(e.getSource());
                id_set.Add(e.getSource().Id);
            }

            return pred;
        }

        public override List<INode> getSuccessors()
        {
            //stop condition
            if (out_edges == null)
                return null;

            //we need to all predecessors and add to the list
            List<INode> sucs = new List<INode>();

            //the HashSet must be local because in each tree down there will 
            //be a different path to follow.
            HashSet<long> id_set = new HashSet<long>();
            // Each target node appears once even when several edges reach it; the order is that of
            // its first edge.
            for (int i = 0; i < out_edges.Count; i++)
            {
                TEDGE e = out_edges[i];

                if (id_set.Contains(e.getTarget().Id))
                    continue;

                sucs.Add(e.getTarget());
                id_set.Add(e.getTarget().Id);
            }

            return sucs;
        }
        

        /// <summary>
        /// Returns the live list, so callers that change it skip the overrides in the subclass.
        /// </summary>
        public List<TEDGE> InEdges
        {
            get
            {
                return this.in_edges;
            }
        }

        public List<TEDGE> OutEdges
        {
            get
            {
                return this.out_edges;
            }
        }
    }
}
