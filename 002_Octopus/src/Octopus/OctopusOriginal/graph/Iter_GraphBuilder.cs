/*
 * Builds an IteratorDocument that models the Grasshopper network around an Iterator_Component as a
 * graph. Each top-level document object becomes one Node, keyed by InstanceGuid, and edges join
 * parameter indices. build first walks downstream from each propagate recipient and then upstream,
 * tagging outside sources as external inputs. Next it walks upstream from each receive source, and
 * finally it flags every node that is not both downstream of a propagate and upstream of a receive
 * as an external output. Propagate and receive links are kept as separate edge lists rather than
 * as graph edges. Each propagate also gets the list of nodes reachable downstream from its
 * recipients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;


namespace Octopus.OctopusOriginal.graph
{
    public class Iter_GraphBuilder
    {

        /// <summary>
        /// Set at the start of each build call and used in later passes to recognise the iterator's
        /// own node.
        /// </summary>
        Iterator_Component _iter;

        public Iter_GraphBuilder() { }

        /// <summary>
        /// Returns null when iterator, its Propagate list or its Receive list is null. The passes
        /// depend on their order: t_ex must be complete before the receive pass, and both s_ex and
        /// t_ex must be final before the external-output pass reads them.
        /// </summary>
        public IteratorDocument build(Iterator_Component iterator){
            if(iterator == null) { return null; }
            _iter = iterator;
            List<IGH_Param> propagates, receivers;
            List<Node> external_inputs = new List<Node>(), external_outputs = new List<Node>();
            //need to know wher eit is comign from and going to
            List<List<Edge>> propagates_edges = new List<List<Edge>>();
            List<List<Edge>> receive_edges = new List<List<Edge>>();
            propagates = iterator.Propagate;
            receivers = iterator.Receive;


            // Both dictionaries act as sets of InstanceGuids and only their keys are read. t_ex
            // gathers nodes reached downstream from propagates, and s_ex gathers nodes reached
            // upstream from receives.
            Dictionary<Guid, int> s_ex = new Dictionary<Guid, int>(), t_ex = new Dictionary<Guid, int>();

            if (propagates == null || receivers == null) { return null; }

            Graph g = new Graph();
            //create new 1
            Node iter_node = new Node(g.getNextUID(), _iter);
            // Node ids come from getNextUID. Later lookups by InstanceGuid through getNodeData
            // decide whether an object already has a node, so an object is reused rather than
            // added again.
            g.addNode(iter_node,_iter.InstanceGuid);

            //need to link correctly...
            Queue<Node> nodes = new Queue<Node>();
            //go through propagates one by one...
            for(int j = 0; j < propagates.Count; j++){
               
                List<Edge> prop_edges = new List<Edge>();
                //go through each propagate's recipients for example the recipients of "NV"
                for (int i = 0; i < propagates[j].Recipients.Count; i++)
                {
                    
                    // A recipient resolves to its top-level object, so a component input maps to
                    // the component, and the node stands for that whole component.
                    IGH_DocumentObject prec_obj = this.getParamParent(propagates[j].Recipients[i]);
                    Node n = g.getNodeData(prec_obj.InstanceGuid);
                    if (n == null)
                    {
                        n = new Node(g.getNextUID(), prec_obj);
                        g.addNode(n,prec_obj.InstanceGuid);
                        // Only newly created nodes are queued, so the downstream walk below
                        // dequeues each node once.
                        nodes.Enqueue(n); 
                    }
                    if (!t_ex.ContainsKey(n.grasshopper_object.InstanceGuid))
                    {
                        t_ex.Add(n.grasshopper_object.InstanceGuid,0);
                    }
                    int t_param_index = n.getInputParamIndex(propagates[j].Recipients[i]);
                    // The link from propagate j to this recipient input goes into propagates_edges
                    // and not into g. prepareEvaluation later reconnects it through these indices.
                    prop_edges.Add(new Edge(j,t_param_index, iter_node.id, n.id));
                }
                propagates_edges.Add(prop_edges);
                
            }
            //go through each node and add connections
            while(nodes.Count !=0){
                // Breadth-first walk downstream along output recipients. Every reached object is
                // put in t_ex and gets a graph edge from output i to its matching input. If the
                // walk reaches the iterator, getNodeData returns iter_node, so the iterator gets
                // the edge but is neither queued nor walked past.
                Node n = nodes.Dequeue();
                for (int i = 0; i < n.output_params.Length; i++)
                {
                    Parameter p = n.output_params[i];
                    for (int j = 0; j < p.param.Recipients.Count; j++)
                    {
                        IGH_Param rec = p.param.Recipients[j];
                        Node tmp = g.getNodeData(this.getParamParent(rec).InstanceGuid);
                        if (tmp == null)
                        {
                            tmp = new Node(g.getNextUID(), this.getParamParent(rec));
                            g.addNode(tmp,this.getParamParent(rec).InstanceGuid);
                            nodes.Enqueue(tmp);
                        }
                        if (!t_ex.ContainsKey(tmp.grasshopper_object.InstanceGuid))
                        { t_ex.Add(tmp.grasshopper_object.InstanceGuid, 0); }

                        g.addEdge(n.id, tmp.id, i, tmp.getInputParamIndex(rec));
                    }
                }
            }

            //explore all nodes, and add 
            List<Node> ns = g.Nodes;
            // Requeues every node found so far except the iterator, so their inputs can be
            // examined.
            for (int i = 0; i < ns.Count; i++)
            {
                Node tmp_node = ns[i];
                if (tmp_node.grasshopper_object.InstanceGuid != _iter.InstanceGuid) 
                {
                    nodes.Enqueue(tmp_node);
                }
            }
            
            //traverse backwards from all input connections
            while (nodes.Count != 0)
            {
                // Upstream walk. A source with no node yet lies outside the propagate region, so
                // it becomes an external input with an edge into input i. That node is queued too,
                // so its own unknown sources also become external, and the whole upstream cone is
                // pulled in. A source that already has a node gets no edge in this pass.
                Node n = nodes.Dequeue();
                for (int i = 0; i < n.input_params.Length; i++)
                {
                    Parameter p = n.input_params[i];
                    for (int j = 0; j < p.param.Sources.Count; j++)
                    {
                        IGH_Param s = p.param.Sources[j];
                        Node tmp = g.getNodeData(this.getParamParent(s).InstanceGuid);
                        if (tmp == null)
                        {
                            tmp = new Node(g.getNextUID(), this.getParamParent(s));
                            tmp.external_node = true;
                            external_inputs.Add(tmp);
                            g.addNode(tmp, this.getParamParent(s).InstanceGuid);
                            g.addEdge(tmp.id, n.id, tmp.getOutputParamIndex(s),i);
                            nodes.Enqueue(tmp);
                            
                        }
                    }
                }
            }
            //traverse downstream from all receieve connections
            Queue<Node> rev_nodes = new Queue<Node>();
            //go through receives one by one...
            for (int j = 0; j < receivers.Count; j++)
            {

                List<Edge> r_edges = new List<Edge>();
                //go through each receiver's sources
                for (int i = 0; i < receivers[j].Sources.Count; i++)
                {

                    // Each source of receive j becomes an entry in receive_edges, running from its
                    // output index into receive index j. An unknown source becomes an external
                    // input and is not walked further. A known source is queued both for the
                    // upstream pass below and for the downstream pass after it. Every source is
                    // put in s_ex.
                    IGH_DocumentObject source_obj = this.getParamParent(receivers[j].Sources[i]);
                    Node n = g.getNodeData(source_obj.InstanceGuid);
                    if (n == null)
                    {
                        n = new Node(g.getNextUID(), source_obj);
                        n.external_node = true;
                        external_inputs.Add(n);
                        g.addNode(n,source_obj.InstanceGuid);
                    }
                    else
                    {
                        nodes.Enqueue(n);
                        rev_nodes.Enqueue(n);
                    }
                    if (!s_ex.ContainsKey(n.grasshopper_object.InstanceGuid))
                    {
                        s_ex.Add(n.grasshopper_object.InstanceGuid, 0);
                    }
                    
                    int s_param_index = n.getOutputParamIndex(receivers[j].Sources[i]);
                    r_edges.Add(new Edge(s_param_index,j, n.id, iter_node.id));
                }
                receive_edges.Add(r_edges);
            }
            //collect any missed non-input varaiables e.g. hard coded info
            while (nodes.Count != 0)
            {
                // Upstream walk from the receive sources that marks every graph node feeding them
                // in s_ex. It creates no nodes and skips external ones. The s_ex check keeps a
                // node from being queued again. Example: for A → B → receive, the receive pass
                // queues B, then A is queued here, and both end up in s_ex.
                Node n = nodes.Dequeue();
                for (int i = 0; i < n.input_params.Length; i++)
                {
                    Parameter p = n.input_params[i];
                    for (int j = 0; j < p.param.Sources.Count; j++)
                    {
                        IGH_Param s = p.param.Sources[j];
                        Node tmp = g.getNodeData(this.getParamParent(s).InstanceGuid);
                        if (tmp != null && !tmp.external_node && !nodes.Contains(tmp) && !s_ex.ContainsKey(tmp.grasshopper_object.InstanceGuid))
                        {
                            nodes.Enqueue(tmp);
                        }
                        if (tmp != null && !s_ex.ContainsKey(tmp.grasshopper_object.InstanceGuid))
                        {
                            s_ex.Add(tmp.grasshopper_object.InstanceGuid, 0);
                        }
                    }
                }
            }

            while (rev_nodes.Count != 0)
            {
                // Walks downstream from the known receive sources and adds a node for any
                // recipient object that lacks one, queuing only those new nodes. The iterator node
                // is skipped, so the walk does not spread through it. The added nodes are in
                // neither s_ex nor t_ex, so the next pass makes them external outputs.
                Node n = rev_nodes.Dequeue();
                if (n.grasshopper_object.InstanceGuid != _iter.InstanceGuid)
                {
                    for (int i = 0; i < n.output_params.Length; i++)
                    {
                        Parameter p = n.output_params[i];
                        for (int j = 0; j < p.param.Recipients.Count; j++)
                        {
                            IGH_Param r = p.param.Recipients[j];
                            Node tmp = g.getNodeData(this.getParamParent(r).InstanceGuid);
                            if (tmp == null)
                            {
                                tmp = new Node(g.getNextUID(), this.getParamParent(r));
                                g.addNode(tmp, this.getParamParent(r).InstanceGuid);
                                rev_nodes.Enqueue(tmp);
                            }
                        }
                    }
                }
            }
           

            //create graph
            ns = g.Nodes;
            // A node stays internal only if it is in both t_ex and s_ex, meaning it is downstream
            // of a propagate and upstream of a receive. Every other node, except the iterator and
            // nodes already external, is flagged external and listed in external_outputs. An
            // example is a node downstream of a propagate recipient that feeds no receive.
            for (int i = 0; i < ns.Count; i++)
            {
                Node tmp_node = ns[i];
                //if there exists s or t nodes then they are in the graph
                if ((!s_ex.ContainsKey(tmp_node.grasshopper_object.InstanceGuid)) || (!t_ex.ContainsKey(tmp_node.grasshopper_object.InstanceGuid)))
                {
                   // if not external nodes add those in
                    if (!tmp_node.grasshopper_object.InstanceGuid.Equals(_iter.InstanceGuid) && !tmp_node.external_node)
                    {
                        tmp_node.external_node = true;
                        external_outputs.Add(tmp_node);
                    }
                }
            }
            //finally go through and connect up iterator node with other nodes
            for (int i = 0; i < iter_node.output_params.Length; i++)
            {
                // Adds graph edges from each of the iterator's output parameters to any recipient
                // that already has a node, using output index i and the recipient's input index.
                Parameter p = iter_node.output_params[i];
                for (int j = 0; j < p.param.Recipients.Count; j++)
                {
                    IGH_Param r = p.param.Recipients[j];
                    IGH_DocumentObject r_par = r.Attributes.GetTopLevel.DocObject;
                    Node tmp = g.getNodeData(r_par.InstanceGuid);
                    if (tmp != null)
                    {
                        g.addEdge(iter_node.id, tmp.id, i, tmp.getInputParamIndex(r));
                    }
                }
            }
            for (int i = 0; i < iter_node.input_params.Length; i++)
            {
                // Adds edges into the iterator's input parameters from sources that have nodes,
                // leaving out sources listed as external inputs.
                Parameter p = iter_node.input_params[i];
                for (int j = 0; j < p.param.Sources.Count; j++)
                {
                    IGH_Param s = p.param.Sources[j];
                    IGH_DocumentObject s_par = s.Attributes.GetTopLevel.DocObject;
                    Node tmp = g.getNodeData(s_par.InstanceGuid);
                    if (tmp != null && !external_inputs.Contains(tmp))
                    {
                        g.addEdge(tmp.id, iter_node.id, tmp.getOutputParamIndex(s),i);
                    }
                }
            }



            //create dependency graph for each propagate
            //start at that node and traverse downstream

            List<List<Node>> dependency_graph = new List<List<Node>>();
            // For each propagate, the nodes reachable downstream from its recipients along g's
            // edges form its entry in dependency_graph, kept in propagate order. Every recipient
            // received a node in the first pass, so the lookups here find one.
            for (int i = 0; i < propagates.Count; i++)
            {
                List<Parameter> t_eds = new List<Parameter>();

                List<Node> t_nds = new List<Node>();
                for (int j = 0; j < propagates[i].Recipients.Count; j++)
                {
                    IGH_DocumentObject prec_obj = this.getParamParent(propagates[i].Recipients[j]);
                    
                    Node n = g.getNodeData(prec_obj.InstanceGuid);
                    t_nds.Add(n);

                }
                dependency_graph.Add(traverseDownStream(t_nds,g));
            }
         
            // _eval_order is left unset here; getEvaluationOrder fills it.
            return  new IteratorDocument(){
                _propagates = propagates,
                _receivers = receivers,
                _iter = _iter, 
                _g = g,
                _external_input = external_inputs,
                _external_output = external_outputs, 
                _propagate_edges = propagates_edges,
                _receive_edges = receive_edges,
                _dependecy_graph = dependency_graph
            };
        }


        /// <summary>
        /// Depth-first search over getNodeSuccessors using an explicit stack, with marked indexed
        /// by node id and sized from g.getNextUID(). The result lists the seeds first, then other
        /// nodes in discovery order. A seed given twice in n is listed twice, because seeds are
        /// added without checking marked.
        /// </summary>
        private List<Node> traverseDownStream(List<Node> n, Graph g)
        {
            int[] marked = new int[g.getNextUID()];
            List<Node> ls = new List<Node>();
            Stack<Node> nodes = new Stack<Node>();
            for (int i = 0; i < n.Count; i++)
            {
                nodes.Push(n[i]);
                marked[n[i].id] = 1;
                ls.Add(n[i]);
            }

            while (nodes.Count != 0)
            {
                Node tmp = nodes.Pop();
                List<Node> succ = g.getNodeSuccessors(tmp.id);
                for (int i = 0; i < succ.Count; i++)
                {
                    if (marked[succ[i].id] == 0) 
                    {
                        marked[succ[i].id] = 1;
                        nodes.Push(succ[i]);
                        ls.Add(succ[i]);
                    }
                }

            }

            return ls;
        }

        /// <summary>
        /// Returns the top-level document object that owns p: the component for a component
        /// parameter, or p itself for a free-standing parameter.
        /// </summary>
        private IGH_DocumentObject getParamParent(IGH_Param p){
            return p.Attributes.GetTopLevel.DocObject;
        }

        private List<IGH_DocumentObject> getSuccessors(IGH_DocumentObject o)
        {
            List<IGH_DocumentObject> arr = new List<IGH_DocumentObject>();
            if (o is GH_Component)
            {
                GH_Component tmp = (GH_Component)o;
                for (int i = 0; i < tmp.Params.Output.Count; i++)
                {
                    for (int j = 0; j < tmp.Params.Output[i].Recipients.Count; j++)
                    {
                        IGH_DocumentObject tmp_u = tmp.Params.Output[i].Recipients[j].Attributes.GetTopLevel.DocObject;
                        arr.Add(tmp_u);
                    }
                }
            }
            else if (o is IGH_Param)
            {
                IGH_Param tmp = (IGH_Param)o;
                for (int i = 0; i < tmp.Recipients.Count; i++)
                {
                    IGH_DocumentObject tmp_u = tmp.Recipients[i].Attributes.GetTopLevel.DocObject;
                    arr.Add(tmp_u);
                }
            }

            return arr;
        }

        private void getIteratorComponent(Iterator_Component iter)
        {
            List<IGH_Param> p = iter.Propagate;
            
            for(int i = 0; i < p.Count; i++){
                //out links
                for(int j = 0; j < p[i].Recipients.Count; j++){
                    
                }
            }
        }

/**
 *----------------------
 *Traversal functions 
 *-----------------------
 */
        private List<IGH_DocumentObject> getParamSuccessors(IGH_Param p)
        {
            List<IGH_DocumentObject> outs = new List<IGH_DocumentObject>();
            for (int i = 0; i < p.Recipients.Count; i++)
            {
                outs.Add(p.Recipients[i].Attributes.GetTopLevel.DocObject);
            }
            return outs;
        }
        //should be thea same for input parameters
        private List<IGH_DocumentObject> getPredecessors(IGH_DocumentObject o)
        {
            List<IGH_DocumentObject> arr = new List<IGH_DocumentObject>();
            if (o is GH_Component)
            {
                GH_Component tmp = (GH_Component)o;
                for (int i = 0; i < tmp.Params.Input.Count; i++)
                {
                    for (int j = 0; j < tmp.Params.Input[i].Sources.Count; j++)
                    {
                        IGH_DocumentObject tmp_u = tmp.Params.Input[i].Sources[j].Attributes.GetTopLevel.DocObject;
                        arr.Add(tmp_u);
                    }
                }
            }
            else if (o is IGH_Param)
            {
                IGH_Param tmp = (IGH_Param)o;
                for (int i = 0; i < tmp.Sources.Count; i++)
                {
                    IGH_DocumentObject tmp_u = tmp.Sources[i].Attributes.GetTopLevel.DocObject;
                    arr.Add(tmp_u);
                }
            }
            return arr;
        }

        

    }
}
