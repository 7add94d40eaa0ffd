/*
 * Works out which nodes of an iterator graph each propagate, controller and receiver touches, and
 * from that builds evaluation contexts. The static build walks the document's graph once. It tags
 * every node with a NodeEvalState and links each source to every source of the opposite kind whose
 * node set overlaps its own, through their Plugs lists. buildEvaluation takes a chosen subset of
 * propagate, receiver and controller IDs from such a context and checks that the subset is
 * self-consistent. It then returns a new context holding fresh copies of those sources, with node
 * sets trimmed by getNodes. Every constructor call finishes by grouping the linked sources into
 * EvaluationGroups, and the remaining methods query these plug links and node overlaps.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using iterator.graph;
using System;

namespace iterator
{
    /// <summary>
    /// Source data for a controller; its Id comes from the wrapped controller, so the context
    /// dictionaries key and deduplicate controller entries by the controller's Id.
    /// </summary>
    public class ExternalControllerSourceData: ExternalSourceData{      
        private IterController controller;

        /// <summary>
        /// The type is handed to the base class; build and buildEvaluation both pass
        /// SourceType.Controller, which getReceivers, getNodes and buildEvalGroups use to tell
        /// controllers apart from propagates and receivers.
        /// </summary>
        public ExternalControllerSourceData(IterController controller, ExternalSourceData.SourceType type)
            :base(type){
            this.controller = controller;
        }

        public IterController Controller {
            get {
                return this.controller;
            }
        }
  
        /// <summary>
        /// Read from the controller on every access, while the dictionaries in EvaluationContext
        /// keep the value seen when the entry was added.
        /// </summary>
        public override string Id {
            get {
                return controller.Id;
            }
        }
    }

    /// <summary>
    /// Holds one snapshot of the sources and node states of an IteratorDocument: every source
    /// indexed by Id, the per-node states, the inputs found without data, and the evaluation groups
    /// computed from the source links.
    /// </summary>
    public class EvaluationContext
    {
        /// <summary>
        /// defines possible node states
        /// </summary>
        public enum NodeEvalState
        {
            /// <summary>
            /// Node lies on a receiver's traversal and is also reached by at least one propagate or
            /// controller.
            /// </summary>
            Eval = 0,
            /// <summary>
            /// Node is reached by a propagate or controller but lies on no receiver's traversal.
            /// </summary>
            NoDependents = 1,
            /// <summary>
            /// Node is reached by no source at all.
            /// </summary>
            NoEval = 2,
            /// <summary>
            /// Node lies on a receiver's traversal but is reached by no propagate or controller.
            /// </summary>
            DataProvider = 3
        }

        private IteratorDocument document;
        /// <summary>
        /// Only written through the LWDocuments setter; stays null until a caller assigns it.
        /// </summary>
        private List<LightWeightDocument> docs;

        /// <summary>
        /// Propagates keyed by Id; these and the two maps below are filled only in the constructor.
        /// </summary>
        private Dictionary<string, ExternalParameterSourceData>  propagate_data;
        private Dictionary<string, ExternalParameterSourceData> receiver_data;
        private Dictionary<string, ExternalControllerSourceData> controller_data;
        /// <summary>
        /// State per node Id; getNodes indexes it directly, so every node of a source must have an
        /// entry here.
        /// </summary>
        private Dictionary<long, NodeEvalState> node_states;

        private List<NodeParameter> empty_parameters;

        /// <summary>
        /// Filled by buildEvalGroups at the end of the constructor.
        /// </summary>
        private  EvaluationGroup[] eval_groups;

        

        /// <summary>
        /// Indexes each source array by Id into a fresh dictionary. Dictionary.Add throws on a
        /// repeated key, so each array must hold distinct IDs. The state map and empty-parameter
        /// list are stored by reference, not copied. buildEvalGroups runs last because it reads the
        /// filled dictionaries and the Plugs already set on the sources.
        /// </summary>
        public EvaluationContext(  IteratorDocument doc ,
                                            ExternalParameterSourceData[] propagate_data,
                                            ExternalParameterSourceData[] receiver_data,
                                            ExternalControllerSourceData[] controller_data,
                                            Dictionary<long, NodeEvalState> node_states,
                                            List<iterator.graph.NodeParameter> empty_parameters
                                )
        {
            this.document = doc;

            this.propagate_data = new Dictionary<string, ExternalParameterSourceData>();
            this.receiver_data = new Dictionary<string, ExternalParameterSourceData>();
            this.controller_data = new Dictionary<string, ExternalControllerSourceData>();

            for (int i = 0; i < propagate_data.Length; ++i)
            {
                this.propagate_data.Add(propagate_data[i].Parameter.Id, propagate_data[i]);
            }

            for (int i = 0; i < receiver_data.Length; ++i)
            {
                this.receiver_data.Add(receiver_data[i].Parameter.Id, receiver_data[i]);
            }

            for (int i = 0; i < controller_data.Length; ++i) {
                this.controller_data.Add(controller_data[i].Controller.Id, controller_data[i]);
            }

            this.node_states = node_states;

            this.empty_parameters = empty_parameters;

            buildEvalGroups();
        }


        /// <summary>
        /// Build a new Evaluationcontext based on the iterator graph.
        /// That is a Evaluationcontext that containts all parameters of an iterator graph and
        /// the corresponding sub-graphs that can be evaluated.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static EvaluationContext build(IteratorDocument doc)
        {

            // Four passes: traverse from every propagate, controller and receiver and record which
            // source indices reach each node; create one source-data object per source; link
            // overlapping sources in both directions; then classify every node and collect inputs
            // that are not ready.
            List<iterator.graph.IterNode> nodes = doc.Graph.Nodes;
            List<iterator.ExternalParameter> propagates = doc.Propagate;
            List<iterator.ExternalParameter> receivers = doc.Receive;
            List<IterController> controllers = doc.Controllers;

            // One Traversal instance is reused for every search.
            graph.Traversal bfs = new graph.Traversal();

            // prop_nodes[i] lists the distinct nodes reached from propagate i, and
            // prop_dependency[nodeId] lists the indices of the propagates reaching that node; the
            // ctrl_ and recv_ pairs work the same way, and the indices are positions in
            // doc.Propagate, doc.Controllers and doc.Receive.
            List<iterator.graph.IterNode>[] prop_nodes = new List<iterator.graph.IterNode>[propagates.Count];
            Dictionary<long, List<int>> prop_dependency = new Dictionary<long, List<int>>();

            List<iterator.graph.IterNode>[] ctrl_nodes = new List<iterator.graph.IterNode>[controllers.Count];
            Dictionary<long, List<int>> ctrl_dependency = new Dictionary<long, List<int>>();

            List<iterator.graph.IterNode>[] recv_nodes = new List<iterator.graph.IterNode>[receivers.Count];
            Dictionary<long, List<int>> recv_dependency = new Dictionary<long, List<int>>();

            Dictionary<long, NodeEvalState> node_states = new Dictionary<long, NodeEvalState>();
            for (int i = 0; i < prop_nodes.Length; ++i)
            {
                prop_nodes[i] = new List<iterator.graph.IterNode>();
            }

            for (int i = 0; i < ctrl_nodes.Length; ++i) {
                ctrl_nodes[i] = new List<graph.IterNode>();
            }

            for (int i = 0; i < recv_nodes.Length; ++i)
            {
                recv_nodes[i] = new List<iterator.graph.IterNode>();
            }

            // Every graph node gets an empty index list in all three maps and starts as Eval;
            // nodes returned by bfs are looked up here by Id, so a returned node missing from
            // doc.Graph.Nodes would make the indexer throw.
            for (int i = 0; i < nodes.Count; ++i)
            {
                prop_dependency.Add(nodes[i].Id, new List<int>());
                ctrl_dependency.Add(nodes[i].Id, new List<int>());
                recv_dependency.Add(nodes[i].Id, new List<int>());
                node_states.Add(nodes[i].Id, NodeEvalState.Eval);
            }


            for (int i = 0; i < propagates.Count; ++i)
            {
                iterator.ExternalParameter prop = propagates[i];
                // Tracked per propagate, so a node reached from two targets of the same propagate
                // is recorded once and each node's list holds a given propagate index at most
                // once.
                HashSet<long> metNodes = new HashSet<long>();
                for (int j = 0; j < prop.Targets.Count; ++j)
                {
                    iterator.graph.NodeParameter currentTarget = prop.Targets[j];
                    // Starts at the node owning the target parameter and passes true as the last
                    // argument; the receiver pass below passes false.
                    List<graph.INode> path_nodes = bfs.bfs(currentTarget.Owner, doc.Graph, true);
                    for (int ii = 0; ii < path_nodes.Count; ++ii)
                    {
                        if (!metNodes.Contains(path_nodes[ii].Id))
                        {
                            prop_nodes[i].Add((IterNode)path_nodes[ii]);
                            metNodes.Add(path_nodes[ii].Id);
                            prop_dependency[path_nodes[ii].Id].Add(i);
                            ((IterNode)path_nodes[ii]).EvalState = NodeEvalState.Eval;
                            node_states[path_nodes[ii].Id] = NodeEvalState.Eval;
                        }
                    }
                }
            }

            for (int i = 0; i < controllers.Count; ++i) {
                HashSet<long> met_nodes = new HashSet<long>();
                for (int j = 0; j < controllers[i].Targets.Count; ++j) {
                    IGH_DocumentObject ctrl_owner = controllers[i].Targets[j];
                    // Controller targets are Grasshopper document objects rather than node
                    // parameters, so the start node is found in the graph through the object's
                    // InstanceGuid.
                    IterNode ctrl_node = doc.Graph.getNodeByData(ctrl_owner.InstanceGuid);
                    List<INode> path_nodes = bfs.bfs(ctrl_node, doc.Graph, true);
                    for (int ii = 0; ii < path_nodes.Count; ++ii) {
                        if (!met_nodes.Contains(path_nodes[ii].Id)) {
                            ctrl_nodes[i].Add((IterNode)path_nodes[ii]);
                            met_nodes.Add(path_nodes[ii].Id);
                            ctrl_dependency[path_nodes[ii].Id].Add(i);
                            ((graph.IterNode)path_nodes[ii]).EvalState = NodeEvalState.Eval;
                            node_states[path_nodes[ii].Id] = NodeEvalState.Eval;
                        }
                    }
                }
            }

            for (int i = 0; i < receivers.Count; ++i)
            {
                iterator.ExternalParameter recv = receivers[i];
                HashSet<long> metNodes = new HashSet<long>();
                for (int j = 0; j < recv.Targets.Count; ++j)
                {
                    iterator.graph.NodeParameter currentTarget = recv.Targets[j];
                    // Same bookkeeping as the propagate pass, but bfs gets false as its last
                    // argument.
                    List<graph.INode> path_nodes = bfs.bfs(currentTarget.Owner, doc.Graph, false);
                    for (int ii = 0; ii < path_nodes.Count; ++ii)
                    {
                        if (!metNodes.Contains(path_nodes[ii].Id))
                        {
                            recv_nodes[i].Add((iterator.graph.IterNode)path_nodes[ii]);
                            metNodes.Add(path_nodes[ii].Id);
                            recv_dependency[path_nodes[ii].Id].Add(i);
                            ((iterator.graph.IterNode)path_nodes[ii]).EvalState = NodeEvalState.Eval;
                            node_states[path_nodes[ii].Id] = NodeEvalState.Eval;
                        }
                    }
                }
            }


            // Source objects are created in index order, so props[i], recvs[i] and ctrls[i] match
            // the indices stored in the dependency lists.
            ExternalParameterSourceData[] recvs = new  ExternalParameterSourceData[receivers.Count];
            ExternalParameterSourceData[] props = new ExternalParameterSourceData[propagates.Count];
            ExternalControllerSourceData[] ctrls = new ExternalControllerSourceData[controllers.Count];

            for (int p = 0; p < prop_nodes.Length; ++p)
            {
                props[p] = new ExternalParameterSourceData(propagates[p], ExternalParameterSourceData.SourceType.Propagate);
            }

            for (int r = 0; r < recv_nodes.Length; ++r)
            {
                recvs[r] = new ExternalParameterSourceData(receivers[r], ExternalParameterSourceData.SourceType.Receiver);
            }

            for (int c = 0; c < ctrl_nodes.Length; ++c) {
                ctrls[c] = new ExternalControllerSourceData(controllers[c], ExternalSourceData.SourceType.Controller);
            }

            // Gives each receiver its nodes and links it to every propagate and controller that
            // reaches at least one of them. Example: receiver 0 holds nodes {5, 7}, and propagate
            // 2 reached both; props[2] is plugged into receiver 0 only once, because metProp
            // filters the second hit.
            for (int i = 0; i < recv_nodes.Length; ++i)
            {
                List<iterator.graph.IterNode> currentRecvNodes = recv_nodes[i];
                ExternalSourceData currentRecv = recvs[i];

                HashSet<int> metProp = new HashSet<int>();
                HashSet<int> metCtrl = new HashSet<int>();

                for (int j = 0; j < currentRecvNodes.Count; ++j)
                {
                    iterator.graph.IterNode cnode = currentRecvNodes[j];
                    currentRecv.addNode(cnode);

                    List<int> prop_indices = prop_dependency[cnode.Id];
                    List<int> ctrl_indices = ctrl_dependency[cnode.Id];

                    foreach (int pi in prop_indices)
                    {
                        if (!metProp.Contains(pi))
                        {
                            metProp.Add(pi);
                            currentRecv.addPlug(props[pi]);
                        }
                    }

                    foreach (int ci in ctrl_indices) {
                        if (!metCtrl.Contains(ci)) {
                            metCtrl.Add(ci);
                            currentRecv.addPlug(ctrls[ci]);
                        }
                    }
                }
            }

            // Reverse links: each propagate gets its nodes and a plug to every receiver sharing a
            // node with it, each receiver at most once.
            for (int i = 0; i < prop_nodes.Length; ++i)
            {
                List<iterator.graph.IterNode> pn = prop_nodes[i];
                ExternalSourceData cp = props[i];

                HashSet<int> metRecvs = new HashSet<int>();

                for (int j = 0; j < pn.Count; ++j)
                {
                    iterator.graph.IterNode cnode = pn[j];
                    cp.addNode(cnode);
                    foreach (int ri in recv_dependency[cnode.Id])
                    {
                        if (!metRecvs.Contains(ri))
                        {
                            metRecvs.Add(ri);
                            cp.addPlug(recvs[ri]);
                        }
                    }
                }
            }

            // Same linking for controllers; propagates and controllers are never plugged into each
            // other, only into receivers and back.
            for (int i = 0; i < ctrl_nodes.Length; ++i) {
                List<iterator.graph.IterNode> ctrlns = ctrl_nodes[i];
                ExternalSourceData cc = ctrls[i];

                HashSet<int> metRecvs = new HashSet<int>();

                for (int j = 0; j < ctrlns.Count; ++j) {
                    iterator.graph.IterNode cnode = ctrlns[j];
                    cc.addNode(cnode);
                    foreach (int ri in recv_dependency[cnode.Id]) {
                        if (!metRecvs.Contains(ri)) {
                            metRecvs.Add(ri);
                            cc.addPlug(recvs[ri]);
                        }
                    }
                }
            }

            List<iterator.graph.IterNode> nopath_nodes = new List<iterator.graph.IterNode>();
            List<iterator.graph.NodeParameter> emptyParams = new List<iterator.graph.NodeParameter>();
            // Final state from the three lists of each node. A node with receiver indices only
            // becomes DataProvider. One with propagate or controller indices but no receiver index
            // becomes NoDependents. A node with none of the three becomes NoEval. A node with both
            // keeps the initial Eval. The state is written both on the node and in node_states.
            for (int i = 0; i < nodes.Count; ++i)
            {
                iterator.graph.IterNode cnode = nodes[i];
                if (recv_dependency[cnode.Id].Count == 0)
                {
                    if (prop_dependency[cnode.Id].Count == 0)
                    {
                        if (ctrl_dependency[cnode.Id].Count == 0) {
                            nopath_nodes.Add(cnode);
                            cnode.EvalState = NodeEvalState.NoEval;
                            node_states[cnode.Id] = NodeEvalState.NoEval;
                        } else {
                            cnode.EvalState = NodeEvalState.NoDependents;
                            node_states[cnode.Id] = NodeEvalState.NoDependents;
                        }
                    }
                    else
                    {
                        cnode.EvalState = NodeEvalState.NoDependents;
                        node_states[cnode.Id] = NodeEvalState.NoDependents;
                    }
                }
                else
                {
                    if ((prop_dependency[cnode.Id].Count == 0) && (ctrl_dependency[cnode.Id].Count == 0))
                    {
                        cnode.EvalState = NodeEvalState.DataProvider;
                        node_states[cnode.Id] = NodeEvalState.DataProvider;
                    }
                }


                // In this pass every node, whatever its state, is checked for inputs that are not
                // ready; buildEvaluation checks only nodes on a receiver's trimmed set.
                for (int j = 0; j < cnode.InParams.Length; ++j)
                {
                    if (!cnode.InParams[j].isReadyForExecution())
                    {
                        emptyParams.Add(cnode.InParams[j]);
                    }
                }
            }

            return new EvaluationContext(doc, props, recvs, ctrls, node_states, emptyParams);
        }//End

        /// <summary>
        /// Returns the list of all propagates, that are influencing the
        /// given receivers.
        /// </summary>
        /// <param name="recs"></param>
        /// <returns></returns>
        public List<ExternalSourceData> getPropagates(List<ExternalSourceData> recs)
        {
            // Collects the plugs of the given receivers, deduplicated by Id in first-seen order;
            // after build these plugs can be controllers as well as propagates. An empty input
            // gives an empty list.
            HashSet<string> metProps = new HashSet<string>();
            List<ExternalSourceData> retval = new List<ExternalSourceData>();

            for (int i = 0; i < recs.Count; i++)
            {
                ExternalSourceData d = recs[i];

                if (d.Type != ExternalSourceData.SourceType.Receiver)
                {
                    // Any non-receiver entry aborts the whole call with null, discarding what was
                    // gathered so far.
                    return null;
                }

                List<ExternalSourceData> cplugs = d.Plugs;
                for (int j = 0; j < cplugs.Count; j++)
                {
                    ExternalSourceData dd = cplugs[j];
                    if (!metProps.Contains(dd.Id))
                    {
                        retval.Add(dd);
                        metProps.Add(dd.Id);
                    }
                }

            }

            return retval;


        }


        /// <summary>
        /// Returns the list of all receivers, that are influenced by the given list of Propagates.
        /// </summary>
        /// <param name="srcs"></param>
        /// <returns></returns>
        public List<ExternalSourceData> getReceivers(List<ExternalSourceData> srcs)
        {
            // Mirror of getPropagates: gathers the receivers plugged into the given propagates and
            // controllers, deduplicated by Id; it returns null as soon as an entry is of another
            // type.
            HashSet<string> metRecvs = new HashSet<string>();
            List<ExternalSourceData> results = new List<ExternalSourceData>();

            for (int i = 0; i < srcs.Count; ++i)
            {
                ExternalSourceData d = srcs[i];
                if ((d.Type != ExternalSourceData.SourceType.Propagate) && (d.Type != ExternalSourceData.SourceType.Controller))
                {
                    return null;
                }

                List<ExternalSourceData> c = d.Plugs;
                for (int j = 0; j < c.Count; j++)
                {
                    ExternalSourceData dd = c[j];
                    if (!metRecvs.Contains(dd.Id))
                    {
                        results.Add(dd);
                        metRecvs.Add(dd.Id);
                    }
                }
            }

            return results;
        }


        /// <summary>
        /// Builds a evaluation.
        /// <para>By submitting the list of receivers and propagates this context should be able to evaluate.</para>
        /// </summary>
        /// <param name="props"></param>
        /// <param name="recs"></param>
        /// <param name="ctrls"></param>
        /// <returns></returns>
        public EvaluationResult buildEvaluation(string[] props, string[] recs, string[] ctrls)
        {
            // Checks the requested IDs in a fixed order and returns on the first failure, with
            // only that message set and no Context: propagates, then controllers, then the
            // reachability of receivers, then the sources those receivers need. Once all checks
            // pass, it copies the chosen sources, relinks them only among themselves, trims their
            // node sets and classifies every node again.
            EvaluationResult result = new EvaluationResult();

            HashSet<string> send_props = new HashSet<string>(),
                                    send_recs = new HashSet<string>(),
                                    send_ctrls = new HashSet<string>();

            List<ExternalParameterSourceData> send_props_data = new List<ExternalParameterSourceData>();
            List<ExternalControllerSourceData> send_ctrls_data = new List<ExternalControllerSourceData>();

            // Stays true only if every listed propagate has zero Targets in the document. Example:
            // props "a" with no targets and "b" with two make it false. An empty props array skips
            // the warning because of the Length test.
            bool propagates_not_connected = true;

            for (int i = 0; i < props.Length; ++i)
            {
                // Each ID is checked for existence before duplication, so an unknown ID listed
                // twice reports as invalid.
                if (!propagate_data.ContainsKey(props[i]))
                {
                    result.Messages.addError("Invalid propagate index [" + props[i] + "] specified.");
                    return result;
                }

                if (send_props.Contains(props[i]))
                {
                    result.Messages.addError("Duplicate propagate [" + props[i] + "] found.");
                    return result;
                }

                send_props.Add(props[i]);
                send_props_data.Add(this.propagate_data[props[i]]);
                if (document.GetPropagate(this.propagate_data[props[i]].Id).Targets.Count != 0) {
                    propagates_not_connected = false;
                }
            }

            if (propagates_not_connected && (props.Length != 0)) {
                result.Messages.addWarning("Propagates are not connected.");
                return result;
            }

            for (int i = 0; i < ctrls.Length; ++i) {
                if (!controller_data.ContainsKey(ctrls[i])) {
                    result.Messages.addError("Invalid controller index [" + ctrls[i] + "] specified.");
                    return result;
                }

                if (send_ctrls.Contains(ctrls[i])) {
                    result.Messages.addError("Duplicate controller [" + ctrls[i] + "] found.");
                    return result;
                }

                send_ctrls.Add(ctrls[i]);
                send_ctrls_data.Add(this.controller_data[ctrls[i]]);
            }

            List<ExternalSourceData> send_sources = new List<ExternalSourceData>();
            send_sources.AddRange(send_props_data);
            send_sources.AddRange(send_ctrls_data);

            // Receivers reachable from any supplied propagate or controller; send_recs holds their
            // IDs for the membership test below.
            List<ExternalSourceData> giv_recs = this.getReceivers(send_sources);

            for (int i = 0; i < giv_recs.Count; ++i)
            {
                if (!send_recs.Contains(giv_recs[i].Id))
                {
                    send_recs.Add(giv_recs[i].Id);
                }
            }

            List<ExternalSourceData> no_dependency = new List<ExternalSourceData>();
            List<ExternalSourceData> dependency = new List<ExternalSourceData>();

            // no_dependency ends up holding the receivers that will be evaluated, meaning those
            // reached by a supplied source or marked Optional. dependency holds the
            // reached-by-none, non-optional ones, and any of those aborts with an error. Example:
            // recs ["r1","r2"] with only r1 reached and r2 not optional gives an error naming r2.
            for (int i = 0; i < recs.Length; ++i)
            {
                if (!receiver_data.ContainsKey(recs[i]))
                {
                    result.Messages.addError("Invalid receiver [" + recs[i] + "] specified. The evaluation context we are currently building from does not contain receiver " + recs[i] + ".");
                    return result;
                }

                if ((!send_recs.Contains(recs[i])) && (!receiver_data[recs[i]].Parameter.Optional))
                {
                    dependency.Add(receiver_data[recs[i]]);
                }
                else
                {
                    no_dependency.Add(receiver_data[recs[i]]);
                }
            }

            if (dependency.Count != 0)
            {
                string msg = "The following receiver(s)";
                for (int i = 0; i < dependency.Count; i++)
                {
                    msg = msg + "[" + dependency[i].Id + "]";
                }
                msg += " are not part of the evaluation. This means that this list of receivers are not depending on specified list of propagates.";
                result.Messages.addError(msg);
                return result;

            }

            List<ExternalSourceData> receiver_dependency = new List<ExternalSourceData>();

            // Reverse check: every propagate or controller that a chosen receiver plugs into must
            // itself have been supplied. Example: r1 plugs propagates a and b, and only a was
            // passed; b is listed in the error.
            List<ExternalSourceData> src_props = this.getPropagates(no_dependency);
            foreach (var re in src_props)
            {
                if (re.Type == ExternalSourceData.SourceType.Controller) {
                    if (!send_ctrls.Contains(re.Id)) {
                        receiver_dependency.Add(re);
                    }
                } else if (re.Type == ExternalSourceData.SourceType.Propagate) {
                    if (!send_props.Contains(re.Id)) {
                        receiver_dependency.Add(re);
                    }
                }
            }

            if (receiver_dependency.Count != 0)
            {
                string msg = "The following Propagate(s) ";
                for (int i = 0; i < receiver_dependency.Count; ++i)
                {
                    msg = msg + "[" + receiver_dependency[i].Id + "]";
                }
                msg += " are not part of the context but must also be supplied in order to evaluate correctly.";
                result.Messages.addError(msg);
                return result;
            }

            HashSet<long> prop_nodes = new HashSet<long>();
            HashSet<long> receiver_nodes = new HashSet<long>();
            HashSet<long> ctrl_nodes = new HashSet<long>();

            Dictionary<string, ExternalParameterSourceData> prop_data_map = new Dictionary<string, ExternalParameterSourceData>();
            Dictionary<string, ExternalParameterSourceData> recv_data_map = new Dictionary<string, ExternalParameterSourceData>();
            Dictionary<string, ExternalControllerSourceData> ctrl_data_map = new Dictionary<string, ExternalControllerSourceData>();

            // New source objects are created so the plugs and node lists set below go to the new
            // context's objects and not to this context's.
            for (int i = 0; i < send_props_data.Count; ++i)
            {
                prop_data_map.Add(send_props_data[i].Id, new ExternalParameterSourceData(send_props_data[i].Parameter, ExternalSourceData.SourceType.Propagate));
            }

            for (int i = 0; i < no_dependency.Count; i++)
            {
                // A receiver ID listed twice in recs reaches here twice, and Dictionary.Add then
                // throws.
                recv_data_map.Add(no_dependency[i].Id, new ExternalParameterSourceData(((ExternalParameterSourceData)no_dependency[i]).Parameter, ExternalSourceData.SourceType.Receiver));
            }

            for (int i = 0; i < send_ctrls_data.Count; ++i) {
                ctrl_data_map.Add(send_ctrls_data[i].Id, new ExternalControllerSourceData(send_ctrls_data[i].Controller, ExternalSourceData.SourceType.Controller));
            }

            // Each copied propagate keeps plugs only to chosen receivers, and its nodes are cut
            // down by getNodes against those receivers, using this context's node states.
            for (int i = 0; i < send_props_data.Count; ++i)
            {
                ExternalSourceData sp = send_props_data[i];
                ExternalSourceData tsp = prop_data_map[sp.Id];
                for (int j = 0; j < sp.Plugs.Count; ++j)
                {
                    if (recv_data_map.ContainsKey(sp.Plugs[j].Id))
                    {
                        tsp.addPlug(recv_data_map[sp.Plugs[j].Id]);
                    }
                }
                tsp.Nodes = this.getNodes(sp, no_dependency);

                for (int j = 0; j < tsp.Nodes.Count; ++j)
                {
                    if (!prop_nodes.Contains(tsp.Nodes[j].Id))
                    {
                        prop_nodes.Add(tsp.Nodes[j].Id);
                    }
                }

            }

            // Copied controllers are handled like propagates; getNodes takes its non-propagate
            // branch for them.
            for (int i = 0; i < send_ctrls_data.Count; ++i) {
                ExternalSourceData sc = send_ctrls_data[i];
                ExternalSourceData tsc = ctrl_data_map[sc.Id];
                for (int j = 0; j < sc.Plugs.Count; ++j) {
                    if (recv_data_map.ContainsKey(sc.Plugs[j].Id)) {
                        tsc.addPlug(recv_data_map[sc.Plugs[j].Id]);
                    }
                }
                tsc.Nodes = this.getNodes(sc, no_dependency);

                for (int j = 0; j < tsc.Nodes.Count; ++j) {
                    if (!ctrl_nodes.Contains(tsc.Nodes[j].Id)) {
                        ctrl_nodes.Add(tsc.Nodes[j].Id);
                    }
                }
            }

            // Copied receivers are relinked only to copied propagates, since only prop_data_map is
            // searched; controllers still plug into receivers from their side. Node sets are
            // trimmed against all supplied sources.
            for (int i = 0; i < no_dependency.Count; ++i)
            {
                ExternalSourceData cs = no_dependency[i];
                ExternalSourceData ct = recv_data_map[cs.Id];

                for (int j = 0; j < cs.Plugs.Count; ++j)
                {
                    if (prop_data_map.ContainsKey(cs.Plugs[j].Id))
                    {
                        ct.addPlug(prop_data_map[cs.Plugs[j].Id]);
                    }
                }

                ct.Nodes = this.getNodes(cs, send_sources);
                for (int j = 0; j < ct.Nodes.Count; ++j)
                {
                    if (!receiver_nodes.Contains(ct.Nodes[j].Id))
                    {
                        receiver_nodes.Add(ct.Nodes[j].Id);
                    }
                }
            }

            Dictionary<long, NodeEvalState> node_states = new Dictionary<long, NodeEvalState>();

            List<graph.IterNode> all_nodes = document.Graph.Nodes;
            List<graph.IterNode> maybe_dead_nodes = new List<graph.IterNode>();

            List<graph.NodeParameter> emptyParams = new List<graph.NodeParameter>();

            // Same four-way rule as build, but on the trimmed node sets of the new sources; every
            // graph node gets exactly one entry.
            for (int i = 0; i < all_nodes.Count; ++i)
            {
                bool nefirst = false;
                graph.IterNode inode = all_nodes[i];

                if (!receiver_nodes.Contains(inode.Id))
                {
                    if (!prop_nodes.Contains(inode.Id) && !ctrl_nodes.Contains(inode.Id))
                    {
                        maybe_dead_nodes.Add(inode);
                        node_states.Add(inode.Id, NodeEvalState.NoEval);
                    }
                    else
                    {
                        node_states.Add(inode.Id, NodeEvalState.NoDependents);
                    }
                }
                else
                {
                    if (!prop_nodes.Contains(inode.Id) && !ctrl_nodes.Contains(inode.Id)) {
                        node_states.Add(inode.Id, NodeEvalState.DataProvider);
                        nefirst = true;
                    }
                    else
                    {
                        node_states.Add(inode.Id, NodeEvalState.Eval);
                        nefirst = true;
                    }
                }

                // Only nodes on a chosen receiver's trimmed set, states DataProvider or Eval, are
                // checked for inputs without data.
                if (nefirst)
                {
                    for (int j = 0; j < inode.InParams.Length; ++j)
                    {
                        if (!inode.InParams[j].isReadyForExecution())
                        {
                            emptyParams.Add(inode.InParams[j]);
                        }
                    }
                }
            }

            // Missing inputs add an error, but the method still builds and returns the context, so
            // callers must check Messages and not just Context.
            if (emptyParams.Count > 0)
            {
                string msg = "The following input parameters do not provide data:";
                for (int i = 0; i < emptyParams.Count; i++)
                {
                    msg = msg + "\n(" + (i + 1) + ")" + emptyParams[i].Name + " of node [" + emptyParams[i].Owner.GHObject.Name + "]";
                }

                result.Messages.addError(msg);
            }

            

            ExternalParameterSourceData[] prop_array = prop_data_map.Values.ToArray();
            ExternalParameterSourceData[] recv_array = recv_data_map.Values.ToArray();
            ExternalControllerSourceData[] ctrl_array = ctrl_data_map.Values.ToArray();

            // The new context builds its own evaluation groups from the relinked copies.
            EvaluationContext baseEC = new EvaluationContext(document, prop_array, recv_array, ctrl_array, node_states, emptyParams);

            result.Context = baseEC;
            return result;
        }


        /// <summary>
        /// Builds the possible evaluation groups based on a context.
        /// </summary>
        private void buildEvalGroups()
        {
            // Flood fill over Plugs starting at each propagate not yet grouped. Example: p1 plugs
            // r1, r1 plugs p1 and p2, and p2 plugs r2; one group then holds p1, p2, r1 and r2. The
            // inlist sets are shared across all groups, so each source lands in at most one group.
            // Controllers are never used as starting points; one enters a group only when it is
            // reached through a plug.
            HashSet<string> prop_inlist = new HashSet<string>(),
                                    recv_inlist = new HashSet<string>(),
                                    ctrl_inlist = new HashSet<string>();

            List<EvaluationGroup> groups = new List<EvaluationGroup>();

            foreach (var p in propagate_data.Values)
            {
                if (prop_inlist.Contains(p.Id))
                {
                    continue;
                }
                prop_inlist.Add(p.Id);
                EvaluationGroup group = new EvaluationGroup();
                groups.Add(group);
                group.propagates.Add(p);
                Queue<ExternalSourceData> queue = new Queue<ExternalSourceData>();
                queue.Enqueue(p);
                while (queue.Count != 0)
                {
                    ExternalSourceData data = queue.Dequeue();
                    for (int i = 0; i < data.Plugs.Count; ++i)
                    {
                        ExternalSourceData plug = data.Plugs[i];
                        if (plug.Type == ExternalSourceData.SourceType.Propagate)
                        {
                            if (!prop_inlist.Contains(plug.Id))
                            {
                                prop_inlist.Add(plug.Id);
                                group.propagates.Add(plug);
                                queue.Enqueue(plug);
                            }
                        }
                        else if (plug.Type == ExternalSourceData.SourceType.Controller) {
                            if (!ctrl_inlist.Contains(plug.Id)) {
                                ctrl_inlist.Add(plug.Id);
                                group.controllers.Add(plug);
                                queue.Enqueue(plug);
                            }
                        }else{                            
                            if (!recv_inlist.Contains(plug.Id))
                            {
                                recv_inlist.Add(plug.Id);
                                group.receiver.Add(plug);
                                queue.Enqueue(plug);
                            }
                        }
                    }
                }
            }

            // Receivers not reached from any propagate become single-receiver groups whose plugs
            // are not followed, so a controller linked only to such receivers ends up in no group.
            foreach (var r in receiver_data.Values)
            {
                if (recv_inlist.Contains(r.Id))
                {
                    continue;
                }
                EvaluationGroup g = new EvaluationGroup();
                g.receiver.Add(r);
                groups.Add(g);
            }

            this.eval_groups = groups.ToArray();
        }

        /// <summary>
        /// Returns the list of nodes, that belongs to this source and one of the targets.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="targets"></param>
        /// <returns></returns>
        public List<iterator.graph.IterNode> getNodes(ExternalSourceData source, List<ExternalSourceData> targets)
        {
            // Returns the source's nodes that also belong to some target of a different type that
            // the source is connected to, plus source nodes whose state in this context is
            // NoDependents for a propagate, or DataProvider for any other type. Example: propagate
            // nodes {1, 2, 3}, a connected receiver with nodes {2, 3, 4}, and node 1 in
            // NoDependents give {2, 3, 1}.
            Dictionary<long, iterator.graph.IterNode> source_nodes = new Dictionary<long, graph.IterNode>();
            List<iterator.graph.IterNode> sa_nodes = source.Nodes;

            for (int i = 0; i < sa_nodes.Count; ++i)
            {
                // Dictionary.Add throws if the source lists a node Id twice; build never lists one
                // twice.
                source_nodes.Add(sa_nodes[i].Id, sa_nodes[i]);
            }

            Dictionary<long, iterator.graph.IterNode> met_nodes = new Dictionary<long, graph.IterNode>();

            for (int i = 0; i < targets.Count; ++i)
            {
                ExternalSourceData ct = targets[i];

                // Targets of the same type as the source, or ones it is not connected to, add
                // nothing.
                if (ct.Type != source.Type && source.isConnectedTo(ct.Id))
                {
                    List<iterator.graph.IterNode> ct_nodes = ct.Nodes;
                    for (int j = 0; j < ct_nodes.Count; ++j)
                    {
                        if (source_nodes.ContainsKey(ct_nodes[j].Id) && !met_nodes.ContainsKey(ct_nodes[j].Id))
                        {
                            met_nodes.Add(ct_nodes[j].Id, ct_nodes[j]);
                        }
                    }
                }
            }

            if (source.Type == ExternalParameterSourceData.SourceType.Propagate)
            {
                for (int i = 0; i < sa_nodes.Count; i++)
                {
                    graph.IterNode cnode = sa_nodes[i];
                    // node_states is indexed directly, so a source node without a state entry
                    // makes this throw.
                    if (!met_nodes.ContainsKey(cnode.Id) && node_states[cnode.Id] == NodeEvalState.NoDependents)
                    {
                        met_nodes.Add(cnode.Id, cnode);
                    }
                }
            }
            else
            {
                // Controllers and receivers both take this branch and keep their DataProvider
                // nodes.
                for (int i = 0; i < sa_nodes.Count; i++)
                {
                    graph.IterNode cnode = sa_nodes[i];
                    if (!met_nodes.ContainsKey(cnode.Id) && node_states[cnode.Id] == NodeEvalState.DataProvider)
                    {
                        met_nodes.Add(cnode.Id, cnode);
                    }
                }
            }

            return met_nodes.Values.ToList();
        }


        /// <summary>
        /// Retrieves the nodes that are in between a receiver and a propagate.
        /// </summary>
        /// <param name="propId"></param>
        /// <param name="recId"></param>
        /// <returns></returns>
        public List<iterator.graph.IterNode> getNodesBetween(string propId, string recId)
        {
            // Returns null for an unknown propagate or receiver Id; only propagate_data is
            // searched, so a controller Id cannot be used as propId.
            if (!this.propagate_data.ContainsKey(propId))
            {
                return null;
            }

            if (!this.receiver_data.ContainsKey(recId))
            {
                return null;
            }

            ExternalSourceData p = this.propagate_data[propId];
            ExternalSourceData r = this.receiver_data[recId];

            // An empty list means the propagate has no plug to this receiver; null means the
            // propagate plugs the receiver but the receiver does not plug it back. List.Contains
            // compares the stored source objects.
            if (!p.Plugs.Contains(r))
            {
                return new List<iterator.graph.IterNode>();
            }
            else
            {
                if (!r.Plugs.Contains(p))
                {
                    return null;
                }
            }
            HashSet<long> metNodes = new HashSet<long>();
            List<iterator.graph.IterNode> retVal = new List<iterator.graph.IterNode>();
            // Intersection of the two node sets, in the receiver's node order.
            for (int i = 0; i < p.Nodes.Count; ++i)
            {
                metNodes.Add(p.Nodes[i].Id);
            }
            for (int i = 0; i < r.Nodes.Count; ++i)
            {
                if (metNodes.Contains(r.Nodes[i].Id))
                {
                    retVal.Add(r.Nodes[i]);
                }
            }
            return retVal;
        }


        #region Accessors

        public IteratorDocument Document
        {
            get
            {
                return this.document;
            }
        }

        public List<LightWeightDocument> LWDocuments
        {
            get
            {
                return this.docs;
            }
            set
            {
                this.docs = value;
            }
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an unknown Id; the same holds for
        /// GetPropagate and GetController.
        /// </summary>
        public ExternalParameterSourceData GetReceiver(string id)
        {
            return this.receiver_data[id];
        }

        public ExternalParameterSourceData[] Receivers
        {
            get
            {
                // A new array on every call; changing it does not change the context.
                return this.receiver_data.Values.ToArray();
            }
        }

        public ExternalParameterSourceData GetPropagate(string id)
        {
            return propagate_data[id];
        }

        public ExternalParameterSourceData[] Propagates
        {
            get
            {
                return propagate_data.Values.ToArray();
            }
        }

        public ExternalControllerSourceData GetController(string id)
        {
            return this.controller_data[id];
        }

        public ExternalControllerSourceData[] Controllers
        {
            get
            {
                return this.controller_data.Values.ToArray();
            }
        }

        public EvaluationGroup[] EvalGroups
        {
            get
            {
                // The internal array itself, so edits through it change this context's groups.
                return this.eval_groups;
            }
        }

        public List<NodeParameter> EmptyParameters
        {
            get
            {
                // Returned by reference; for a context from build or buildEvaluation it is the
                // list gathered there.
                return this.empty_parameters;
            }
        }

        public Dictionary<long, NodeEvalState> NodeStates
        {
            get
            {
                // The live map used by getNodes; changing it changes how later getNodes calls trim
                // node sets.
                return this.node_states;
            }
        }

        #endregion
    }
}
