/*
 * Holds the graph of one iterator region and runs it. prepareEvaluation turns the stored propagate
 * and receive edges into live Grasshopper links. getEvaluationOrder(false) computes the node order
 * and stores it. evaluate then recomputes each node in that order and hands the receive sources'
 * data to a Query. duplicate copies the non-iterator nodes and the propagate and receive params,
 * but shares the edge, external and dependency lists with the original. Throughout, a node id is
 * also its position in _g.Nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;

using Grasshopper;

using Rhino;

namespace Octopus.OctopusOriginal.graph
{
    public class IteratorDocument
    {
        /// <summary>
        /// Iterator component that references this document
        /// </summary>
        public Iterator_Component _iter;
        public Graph _g;
        public List<IGH_Param> _propagates, _receivers;
        /// <summary>
        /// For each propagate or receive index, the edges linking it to a node parameter; these are
        /// not edges of _g.
        /// </summary>
        public List<List<Edge>> _propagate_edges,_receive_edges;
        //propagates' downstream dependence nodes
        public List<List<Node>> _dependecy_graph;
        public List<Node> _external_input, _external_output;
        
        /// <summary>
        /// Node ids in evaluation order; null until getEvaluationOrder(false) runs.
        /// </summary>
        public List<int> _eval_order;

        public IteratorDocument() { }

        /// <summary>
        /// Returns the downstream node list of propagate id, or null when id is past the last
        /// propagate.
        /// </summary>
        public List<Node> getPropagateDepends(int id)
        {
            if (id >= _propagate_edges.Count) { return null; }
            return _dependecy_graph[id];
        }

        public IteratorDocument duplicate()
        {
            // Nodes are added in their original order, so each position in the new Nodes list
            // matches the ids stored in the shared edges. Iterator_Component nodes are reused, not
            // copied.
            List<Node> ns = _g.Nodes;
            List<Edge> es = _g.Edges;
            Graph g = new Graph();
            IteratorDocument itr = new IteratorDocument();
            itr._iter = this._iter;
            // These lists are assigned by reference, so they stay shared with this document and
            // still hold the original Node objects.
            itr._propagate_edges = this._propagate_edges;
            itr._receive_edges = this._receive_edges;
            itr._external_input = this._external_input;
            itr._external_output = this._external_output;
            itr._dependecy_graph = this._dependecy_graph;
            itr._eval_order = this._eval_order;
            itr._g = g;
            List<IGH_Param> p1 = new List<IGH_Param>(), p2 = new List<IGH_Param>();
            for (int i = 0; i < _propagates.Count; i++)
            {
                p1.Add((IGH_Param)NetworkDuplicator.duplicateObject(_propagates[i]));
            }

            for (int i = 0; i < _receivers.Count; i++)
            {
                p2.Add((IGH_Param)NetworkDuplicator.duplicateObject(_receivers[i]));
            }

            itr._propagates = p1;
            itr._receivers = p2;

            for (int i = 0; i < ns.Count; i++)
            {
                if (!(ns[i].grasshopper_object is Iterator_Component))
                {
                    Node t = NetworkDuplicator.duplicateNode(ns[i]);
                    g.addNode(t, t.grasshopper_object.InstanceGuid);
                }
                else { g.addNode(ns[i], ns[i].grasshopper_object.InstanceGuid); }
            }
            
            List<Node> n = g.Nodes;
            for (int i = 0; i < es.Count; i++)
            {
                Edge tmp = es[i];
                g.addEdge(tmp.s_node_id, tmp.t_node_id, tmp.s_param_id, tmp.t_param_id);
                // Besides adding the graph edge, this makes the copied source output param a
                // source of the copied target input, so the duplicated Grasshopper objects are
                // wired to each other.
                n[tmp.t_node_id].addInParamLink(tmp.t_param_id, n[tmp.s_node_id].output_params[tmp.s_param_id].param);
            }

            return itr;
        }  

        /// <summary>
        /// Each propagate param becomes a source of every recipient input recorded for it. Each
        /// receive param gets the recorded node outputs as its sources.
        /// </summary>
        public void prepareEvaluation()
        {
            
            List<Node> ns = _g.Nodes;
            for (int i = 0; i < _propagate_edges.Count; i++)
            {
                for (int j = 0; j < _propagate_edges[i].Count; j++)
                {
                    Edge tmp = _propagate_edges[i][j];
                    ns[tmp.t_node_id].input_params[tmp.t_param_id].param.AddSource(_propagates[i]);
                }
            }
            for (int i = 0; i < _receive_edges.Count; i++)
            {
                for (int j = 0; j < _receive_edges[i].Count; j++)
                {
                    Edge tmp = _receive_edges[i][j];
                    _receivers[i].AddSource(ns[tmp.s_node_id].output_params[tmp.s_param_id].param);
                }
            }
            
        }

        private void printParamData(IGH_Param p){
            foreach (Grasshopper.Kernel.Types.IGH_Goo s in p.VolatileData.AllData(false))
            {
                RhinoApp.WriteLine("data: " + s);
            }
        }

        /// <summary>
        /// Reads _eval_order without a null check, so getEvaluationOrder(false) must run first.
        /// </summary>
        public void evaluate(Query q)
        {
            //preset propagate parameters...
            q.applyDataClear(_propagates);
            

            List<Node> ns = _g.Nodes;
            
            for (int i = 0; i < _eval_order.Count; i++)
            {
                Node temp = ns[_eval_order[i]];
                

                if(temp.type == Node.NodeType.COMPONENT){
                    
                    GH_Component tmp = (GH_Component)temp.grasshopper_object;
                    //load input mappings
                    for (int j = 0; j < temp.input_params.Length; j++)
                    {
                        

                            // Each input is emptied, reset to Blank and then re-collected from its
                            // sources, which come earlier in the order and so are already
                            // computed.
                            IGH_Param pm = temp.input_params[j].param;
                            pm.ClearData();
                            pm.Phase = GH_SolutionPhase.Blank;
                            pm.CollectData();

                        
                    }
                    for (int j = 0; j < temp.output_params.Length; j++)
                    {
                        temp.output_params[j].param.ClearData();
                    }
                    // Marks the component as having collected its inputs before ComputeData solves
                    // it.
                    tmp.Phase = GH_SolutionPhase.Collected;
                    tmp.ComputeData();

                }
                else if (temp.type == Node.NodeType.PARAM)
                {
                    IGH_Param tmp = (IGH_Param)temp.grasshopper_object;
                    tmp.ClearData();
                    
                    tmp.CollectData();
                    tmp.ComputeData();
                }


                
                
            }
            //update receive
            int r_size = _receive_edges.Count;
            for (int i = 0; i < r_size; i++)
            {
                for (int j = 0; j < _receive_edges[i].Count; j++)
                {
                    int p_id = _receive_edges[i][j].s_param_id;
                    // Only branch 0 of the source output is read. setResult is called once per
                    // edge, always with receive index i.
                    System.Collections.IList res = ns[_receive_edges[i][j].s_node_id].output_params[p_id].param.VolatileData.get_Branch(0);
                    
                    q.setResult(i, res);

                }
            }
        }


        //return list of node ids 
        public List<int> getEvaluationOrder(bool ignore_external)
        {
                // Post-order depth-first walk upstream from every receive source, so each node
                // appears after all its non-external predecessors, and external nodes are left
                // out. Example: for A → B → C with C feeding a receive, the order is A, B, C. With
                // ignore_external true, the order is returned without being stored in _eval_order.
                List<int> ordering = new List<int>();
                List<Node> nodes = _g.Nodes;
                //for each recieve node traverse upstream
                int[] marked = new int[nodes.Count];
                for (int i = 0; i < _receive_edges.Count; i++)
                {
                    for (int j = 0; j < _receive_edges[i].Count; j++)
                    {
                        Node tmp = nodes[_receive_edges[i][j].s_node_id];
                        BFS(tmp, ordering, nodes, marked,_g); 
                        
                    }
                }
               
                if (ignore_external) { return ordering; }
                for (int i = 0; i < ordering.Count; i++)
                {
                }
                _eval_order = ordering;
                return ordering;
        }

        //upstream dependent nodes evaluate over output parameters
        private void BFS(Node n, List<int> eval, List<Node> ns, int[] marked,Graph g)
        {
            // External nodes are neither added nor walked through, so nothing upstream is reached
            // by way of them.
            if (n.external_node) {return;}
            if (marked[n.id] == 0)
            {
                marked[n.id] = 1;
                
                //get the upstream drivers 
                //iterate backwards through nodes and evaluate these nodes first
                List<Node> ancestors = g.getNodePredecessors(n.id);

                for(int i =0; i < ancestors.Count; i++)
                {
                    BFS(ancestors[i],eval,ns,marked,g);
                }
                eval.Add(n.id);
            }
        }
    }
}
