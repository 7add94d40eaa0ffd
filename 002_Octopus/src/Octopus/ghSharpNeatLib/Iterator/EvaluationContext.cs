/*
 * Works out which graph nodes of an iterator document each external propagate, controller and
 * receiver reaches, and which of those nodes must be evaluated. The static build walks the graph
 * from every external source. It links each receiver with the propagates and controllers whose
 * reached nodes overlap its own, labels every node with an evaluation state and collects inputs
 * that are not ready. buildEvaluation narrows such a full context to a chosen subset of sources,
 * checks that choice and returns a new context inside an EvaluationResult. Every constructor call
 * then groups the linked sources into evaluation groups, and the getters expose lookups by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SharpNeat.Genomes.Neat;
using Octopus.ghSharpNeatLib.Iterator.graph;
using Grasshopper.Kernel;
using SharpNeat.Phenomes;
using Grasshopper.Kernel.Types;
namespace Octopus.ghSharpNeatLib.Iterator {
    public class EvaluationContext {
        /// <summary>
        /// States as assigned by build and buildEvaluation: Eval means reached by a receiver and
        /// also by a propagate or controller. NoDependents means reached only by propagates or
        /// controllers. DataProvider means reached only by receivers. NoEval means reached by none.
        /// </summary>
        public enum NodeEvalState { Eval, NoDependents,NoEval,DataProvider }
        private IteratorDocument document = null;
        /// <summary>
        /// Held only for callers through LWDocuments; nothing in this class reads it.
        /// </summary>
        private List<LightWeightDocument> docs = null;
        /// <summary>
        /// Keyed by the Id of each source's Parameter (controllers below by their Controller's Id),
        /// filled once in the constructor.
        /// </summary>
        private Dictionary<string, ExternalParameterSourceData> propagate_data = null;
        private Dictionary<string, ExternalParameterSourceData> receiver_data = null;
        private Dictionary<string, ExternalControllerSourceData> controller_data = null;
        /// <summary>
        /// State per graph node id; getNodes reads it to decide which nodes a source keeps when
        /// they are shared with no target.
        /// </summary>
        private Dictionary<long, NodeEvalState> node_states = null;
        /// <summary>
        /// Input parameters that were not ready for execution when this context was made.
        /// </summary>
        private List<NodeParameter> empty_parameters = null;
        /// <summary>
        /// Set only by buildEvalGroups, which the constructor calls last.
        /// </summary>
        private EvaluationGroup[] eval_groups;

        /// <summary>
        /// Indexes the given sources by id and keeps the state map and parameter list as the same
        /// references, without copying. Dictionary.Add throws ArgumentException if two sources of
        /// one kind share an id. The sources' plugs must already be linked, because buildEvalGroups
        /// walks them at the end.
        /// </summary>
        public EvaluationContext(IteratorDocument doc, ExternalParameterSourceData[] propagate_data, ExternalParameterSourceData[] receiver_data, ExternalControllerSourceData[] controller_data,
                                  Dictionary<long, NodeEvalState> node_states, List<NodeParameter> empty_parameters) {
            this.document = doc;
            this.propagate_data = new Dictionary<string, ExternalParameterSourceData>();
            this.receiver_data = new Dictionary<string, ExternalParameterSourceData>();
            this.controller_data = new Dictionary<string, ExternalControllerSourceData>();
            
            for (int i = 0; i < propagate_data.Length; i++) {
                this.propagate_data.Add(propagate_data[i].Parameter.Id, propagate_data[i]);
            }
            for (int i = 0; i < receiver_data.Length; i++) {
                this.receiver_data.Add(receiver_data[i].Parameter.Id, receiver_data[i]);
            }
            for (int i = 0; i < controller_data.Length; i++) {
                this.controller_data.Add(controller_data[i].Controller.Id, controller_data[i]);
            }
            this.node_states = node_states;
            this.empty_parameters = empty_parameters;
            buildEvalGroups();
        }

        /// <summary>
        /// Builds the full context for a document, covering every propagate, receiver and
        /// controller it declares. It runs in four passes: traverse from each source, create one
        /// source-data object per source, link sources through shared nodes, then classify every
        /// node. Indices into the trace arrays match the order of doc.Propagate, doc.Receive and
        /// doc.Controllers throughout.
        /// </summary>
        public static EvaluationContext build(IteratorDocument doc) {
            List<IterNode> nodes = doc.Graph.Nodes;
            List<ExternalParameter> props = doc.Propagate;
            List<ExternalParameter> recs = doc.Receive;
            List<IterController> ctrls = doc.Controllers;

            Traversal bfs = new Traversal();
            //for each external propagate, collect all the nodes which effected by it
            List<IterNode>[] prop_traces = new List<IterNode>[props.Count];
            // Reverse index from node id to the indices of the propagates whose traversal reached
            // that node; the controller and receiver maps below work the same way.
            Dictionary<long, List<int>> prop_node_to_ind = new Dictionary<long, List<int>>();
            //for each external controller, collect all the nodes whivh effected by it
            List<IterNode>[] ctrl_traces = new List<IterNode>[ctrls.Count];
            Dictionary<long, List<int>> ctrl_node_to_ind = new Dictionary<long, List<int>>();
            //for each external receiver, colllect all the nodes which rae effecte by it
            List<IterNode>[] recv_traces = new List<IterNode>[recs.Count];
            Dictionary<long, List<int>> recv_node_to_ind = new Dictionary<long, List<int>>();

            Dictionary<long, NodeEvalState> node_eval_states = new Dictionary<long, NodeEvalState>();

            for (int i = 0; i < prop_traces.Length; i++) {
                prop_traces[i] = new List<IterNode>();
            }
            
            for (int i = 0; i < ctrl_traces.Length; i++) {
                ctrl_traces[i] = new List<IterNode>();
            }

            for (int i = 0; i < recv_traces.Length; i++) {
                recv_traces[i] = new List<IterNode>();
            }

            // Every graph node gets an empty entry up front, so the lookups by node id further
            // down find a list. Add throws if two nodes share an id.
            for (int i = 0; i < nodes.Count; i++) {
                prop_node_to_ind.Add(nodes[i].Id, new List<int>());
                ctrl_node_to_ind.Add(nodes[i].Id, new List<int>());
                recv_node_to_ind.Add(nodes[i].Id, new List<int>());
                // Provisional default; the classification loop near the end decides the final
                // state of every node.
                node_eval_states.Add(nodes[i].Id, NodeEvalState.Eval);
            }

            for (int i = 0; i < props.Count; i++) {
                ExternalParameter p = props[i];
                // Shared across all targets of one propagate, so a node reached from two targets
                // appears once in the trace and records the propagate index once.
                HashSet<long> used = new HashSet<long>();
                for (int j = 0; j < p.Targets.Count; j++) {
                    NodeParameter np = p.Targets[j];
                    // Traversal starts at the node owning the target parameter, with the direction
                    // flag true, the same flag used for controllers and the opposite of the one
                    // used for receivers.
                    List<INode> trv = bfs.bfs(np.Owner, doc.Graph, true);

                    for (int u = 0; u < trv.Count; u++) {
                        if (!used.Contains(trv[u].Id)) {
                            prop_traces[i].Add((IterNode)trv[u]);
                            used.Add(trv[u].Id);
                            prop_node_to_ind[trv[u].Id].Add(i);
                            ((IterNode)trv[u]).EvalState = NodeEvalState.Eval;
                            // These Eval writes are overridden where needed by the classification
                            // loop, so their only lasting effect is for nodes that end up Eval
                            // anyway.
                            node_eval_states[trv[u].Id] = NodeEvalState.Eval;
                        }
                    }
                }
            }

            //for each controller look at it's targets and mark all the nodes which are in the effected zone,
            //i.e mark the effected nodes

            for (int i = 0; i < ctrls.Count; i++) {
                HashSet<long> used = new HashSet<long>();
                for (int j = 0; j < ctrls[i].Targets.Count; j++) {
                    IGH_DocumentObject o = ctrls[i].Targets[j];
                    // Controller targets are document objects rather than parameters, so the start
                    // node is found through the object's InstanceGuid.
                    IterNode starter = doc.Graph.getNodeByData(o.InstanceGuid);
                    List<INode> trv = bfs.bfs(starter, doc.Graph, true);

                    for (int u = 0; u < trv.Count; u++) {
                        if (!used.Contains(trv[u].Id)) {
                            ctrl_traces[i].Add((IterNode)trv[u]);
                            used.Add(trv[u].Id);
                            ctrl_node_to_ind[trv[u].Id].Add(i);
                            ((IterNode)trv[u]).EvalState = NodeEvalState.Eval;
                            node_eval_states[trv[u].Id] = NodeEvalState.Eval;
                        }
                    }
                }
            }

            for (int i = 0; i < recs.Count; i++) {
                ExternalParameter p = recs[i];
                HashSet<long> used = new HashSet<long>();
                for (int j = 0; j < p.Targets.Count; j++) {
                    NodeParameter np = p.Targets[j];
                    // The false flag walks the graph in the opposite direction to propagates and
                    // controllers.
                    List<INode> trv = bfs.bfs(np.Owner, doc.Graph, false);

                    for (int u = 0; u < trv.Count; u++) {
                        if (!used.Contains(trv[u].Id)) {
                            recv_traces[i].Add((IterNode)trv[u]);
                            used.Add(trv[u].Id);
                            recv_node_to_ind[trv[u].Id].Add(i);
                            ((IterNode)trv[u]).EvalState = NodeEvalState.Eval;
                            node_eval_states[trv[u].Id] = NodeEvalState.Eval;
                        }
                    }
                }
            }
            // One source-data object per external item, at the same index as its trace, so trace i
            // belongs to element i of each array.
            ExternalParameterSourceData[] receivers = new ExternalParameterSourceData[recs.Count];
            ExternalParameterSourceData[] propagates = new ExternalParameterSourceData[props.Count];
            ExternalControllerSourceData[] controllers = new ExternalControllerSourceData[ctrls.Count];
            
            for (int i = 0; i < prop_traces.Length; i++) {
                propagates[i] = new ExternalParameterSourceData(props[i], ExternalParameterSourceData.SourceType.Propagate);
            }

            for (int i = 0; i < recv_traces.Length; i++) {
                receivers[i] = new ExternalParameterSourceData(recs[i], ExternalParameterSourceData.SourceType.Receiver);
            }

            for (int i = 0; i < ctrl_traces.Length; i++) {
                controllers[i] = new ExternalControllerSourceData(ctrls[i], ExternalSourceData.SourceType.Controller);
            }

            // Links each receiver to every propagate and controller that reached at least one of
            // the receiver's nodes, and adds the receiver's trace nodes to it. Example: receiver 0
            // reaches nodes 5 and 7, and node 7 was also reached by propagate 1; receiver 0 gets
            // nodes 5 and 7 and one plug to propagates[1].
            for (int i = 0; i < recv_traces.Length; i++) {
                List<IterNode> current = recv_traces[i];
                ExternalSourceData rs = receivers[i];
                HashSet<int> used = new HashSet<int>();
                for (int j = 0; j < current.Count; j++) {
                    IterNode n = current[j];
                    rs.addNode(n);
                    List<int> pids = prop_node_to_ind[n.Id];
                    List<int> cids = ctrl_node_to_ind[n.Id];

                    foreach (int id in pids) {
                        if (!used.Contains(id)) {
                            used.Add(id);
                            rs.addPlug(propagates[id]);
                        }
                    }

                    foreach (int id in cids) {
                        if (!used.Contains(id)) {
                            used.Add(id);
                            rs.addPlug(controllers[id]);
                        }
                    }
                }
            }

            // Mirrors the step above from the propagate side: each propagate gets its trace nodes
            // and a plug to every receiver sharing one of them.
            for (int i = 0; i < prop_traces.Length; i++) {
                List<IterNode> current = prop_traces[i];
                ExternalSourceData rs = propagates[i];
                HashSet<int> used = new HashSet<int>();
                for (int j = 0; j < current.Count; j++) {
                    IterNode n = current[j];
                    rs.addNode(n);
                    List<int> rids = recv_node_to_ind[n.Id];
                    foreach (int id in rids) {
                        if (!used.Contains(id)) {
                            used.Add(id);
                            rs.addPlug(receivers[id]);
                        }
                    }
                }
            }

            // Same linking for controllers, which gain plugs to the receivers whose traces overlap
            // theirs.
            for (int i = 0; i < ctrl_traces.Length; i++) {
                List<IterNode> current = ctrl_traces[i];
                ExternalControllerSourceData rs = controllers[i];
                HashSet<int> used = new HashSet<int>();
                for (int j = 0; j < current.Count; j++) {
                    IterNode n = current[j];
                    rs.addNode(n);
                    List<int> rids = recv_node_to_ind[n.Id];
                    foreach (int id in rids) {
                        if (!used.Contains(id)) {
                            used.Add(id);
                            rs.addPlug(receivers[id]);
                        }
                    }
                }
            }

            List<IterNode> no_eval = new List<IterNode>();
            List<NodeParameter> empty_parameters = new List<NodeParameter>();

            // Final classification from the three reverse indices. Example: a node reached only by
            // a controller becomes NoDependents, one reached by nothing becomes NoEval, one
            // reached only by a receiver becomes DataProvider, and one reached by a receiver and a
            // propagate keeps the Eval set at initialisation.
            for (int i = 0; i < nodes.Count; i++) {
                IterNode n = nodes[i];
                
                if (recv_node_to_ind[n.Id].Count == 0) {
                    if (prop_node_to_ind[n.Id].Count == 0) {
                        if (ctrl_node_to_ind[n.Id].Count == 0) {
                            no_eval.Add(n);
                            n.EvalState = NodeEvalState.NoEval;
                            node_eval_states[n.Id] = NodeEvalState.NoEval;
                        } else {
                            n.EvalState = NodeEvalState.NoDependents;
                            node_eval_states[n.Id] = NodeEvalState.NoDependents;
                        }
                    }
                    else {
                        n.EvalState = NodeEvalState.NoDependents;
                        node_eval_states[n.Id] = NodeEvalState.NoDependents;
                    }
                } else {
                    if (prop_node_to_ind[n.Id].Count == 0 && ctrl_node_to_ind[n.Id].Count==0) {
                        n.EvalState = NodeEvalState.DataProvider;
                        node_eval_states[n.Id] = NodeEvalState.DataProvider;
                    }
                }

                // Inputs that are not ready are collected for every node whatever its state,
                // unlike buildEvaluation, which checks only Eval and DataProvider nodes.
                for (int j = 0; j < n.InParams.Length; j++) {
                    if (!n.InParams[j].isReadyForExecution()) {
                        empty_parameters.Add(n.InParams[j]);
                    }
                }
            }
            return new EvaluationContext(doc, propagates, receivers, controllers, node_eval_states, empty_parameters);
        }

        /// <summary>
        /// Returns the union of the plugs of the given receivers, each id once in first-seen order;
        /// besides propagates this can include controllers. Returns null as soon as any entry is
        /// not a receiver, dropping what was gathered so far. An empty input gives an empty list.
        /// </summary>
        public List<ExternalSourceData> getPropagates(List<ExternalSourceData> recs) {
            HashSet<string> used = new HashSet<string>();
            List<ExternalSourceData> props = new List<ExternalSourceData>();
            for (int i = 0; i < recs.Count; i++) {
                ExternalSourceData rcv = recs[i];
                if (rcv.Type != ExternalSourceData.SourceType.Receiver) {
                    return null;
                }
                List<ExternalSourceData> plgs = rcv.Plugs;
                for (int j = 0; j < plgs.Count; j++) {
                    ExternalSourceData plg = plgs[j];
                    if (!used.Contains(plg.Id)) {
                        props.Add(plg);
                        used.Add(plg.Id);
                    }
                }
            }
            return props;
        }

        /// <summary>
        /// Counterpart of getPropagates: the union of the plugs of the given propagates and
        /// controllers, deduplicated by id in first-seen order. Null if any entry is neither a
        /// propagate nor a controller.
        /// </summary>
        public List<ExternalSourceData> getReceivers(List<ExternalSourceData> srcs) {
            HashSet<string> used = new HashSet<string>();
            List<ExternalSourceData> recs = new List<ExternalSourceData>();
            for (int i = 0; i < srcs.Count; i++) {
                ExternalSourceData s = srcs[i];
                if (s.Type != ExternalSourceData.SourceType.Propagate && s.Type != ExternalSourceData.SourceType.Controller) {
                    return null;
                }
                List<ExternalSourceData> plgs = s.Plugs;
                for (int j = 0; j < plgs.Count; j++) {
                    ExternalSourceData plg = plgs[j];
                    if (!used.Contains(plg.Id)) {
                        recs.Add(plg);
                        used.Add(plg.Id);
                    }
                }
            }
            return recs;
        }

        /// <summary>
        /// Derives a narrower context from this one for the named propagates, receivers and
        /// controllers. Each failed check adds one message and returns at once, leaving Context
        /// unset. Only when all checks pass are new source objects built, linked only among
        /// themselves and given node sets trimmed by getNodes. Inputs without data are reported as
        /// an error, yet the new context is still attached to the result.
        /// </summary>
        public EvaluationResult buildEvaluation(string[] props, string[] recs, string[] ctrls) {
            EvaluationResult res = new EvaluationResult();
            HashSet<string> used_prpops = new HashSet<string>();
            HashSet<string> used_recvs = new HashSet<string>();
            HashSet<string> used_ctrls = new HashSet<string>();

            List<ExternalParameterSourceData> new_prpops = new List<ExternalParameterSourceData>();
            List<ExternalControllerSourceData> new_ctrls = new List<ExternalControllerSourceData>();

            //build new propagate list and check if all propagates are connected
            bool all_not_connected = true;
            for (int i = 0; i < props.Length; i++) {
                if (propagate_data.ContainsKey(props[i])) {
                    if (used_prpops.Contains(props[i])) {
                        res.Messages.addError("Duplicate propagate [" + props[i] + "] found.");
                        return res;
                    }
                    used_prpops.Add(props[i]);
                    new_prpops.Add(propagate_data[props[i]]);
                    // A propagate counts as connected when its document parameter has at least one
                    // target; a single connected propagate is enough to pass.
                    if (document.GetPropagate(propagate_data[props[i]].Id).Targets.Count != 0) {
                        all_not_connected = false;
                    }
                } else {
                    res.Messages.addError("Invalid propagate index [" + props[i] + "] specified.");
                    return res;
                }
            }

            // An empty props array skips this check, so a call naming only controllers can
            // continue.
            if (all_not_connected && props.Length > 0) {
                res.Messages.addWarning("Propagates are not connected.");
                return res;
            }

            //build new controllers list
            for (int i = 0; i < ctrls.Length; i++) {
                if (controller_data.ContainsKey(ctrls[i])) {
                    if (used_ctrls.Contains(ctrls[i])) {
                        res.Messages.addError("Duplicate controller [" + ctrls[i] + "] found.");
                        return res;
                    }
                    used_ctrls.Add(ctrls[i]);
                    new_ctrls.Add(controller_data[ctrls[i]]);
                } else {
                    res.Messages.addError("Invalid controller index [" + ctrls[i] + "] specified.");
                    return res;
                }
            }

            //build auxilary list which contains all the propagates and controllers
            List<ExternalSourceData> prp_ctrls = new List<ExternalSourceData>();
            prp_ctrls.AddRange(new_prpops);
            prp_ctrls.AddRange(new_ctrls);

            //get all the receivers Var
            List<ExternalSourceData> rcvrsVar = getReceivers(prp_ctrls);

            for (int i = 0; i < rcvrsVar.Count; i++) {
                if (!used_recvs.Contains(rcvrsVar[i].Id)) {
                    used_recvs.Add(rcvrsVar[i].Id);
                }
            }

            List<ExternalSourceData> new_recvs = new List<ExternalSourceData>();
            List<ExternalSourceData> not_in_ctx_recvs = new List<ExternalSourceData>();

            //check all the receivers given
            for (int i = 0; i < recs.Length; i++) {
                if (receiver_data.ContainsKey(recs[i])) {
                    if (used_recvs.Contains(recs[i])) {
                        new_recvs.Add(receiver_data[recs[i]]);
                    } else {
                        if (receiver_data[recs[i]].Parameter.Optional) {
                            new_recvs.Add(receiver_data[recs[i]]);
                        }
                        else {
                            not_in_ctx_recvs.Add(receiver_data[recs[i]]);
                        }
                    }
                } else {
                    res.Messages.addError("Invalid receiver [" + recs[i] + "] specified. The evaluation context we are currently building from does not contain receiver " + recs[i] + ".");
                    return res;
                }
            }

            //check if at least on one the objectives or behaviour receiver is being used
            if (!used_recvs.Contains(recs[0]) && !used_recvs.Contains(recs[1])) {
                res.Messages.addWarning("At least the 'Objectives' or the 'Behaviour' receiver has to be connected!");
                return res;
            }

            if (not_in_ctx_recvs.Count != 0) {
                string msg = "The following receiver(s)";
                for (int i = 0; i < not_in_ctx_recvs.Count; i++) {
                    msg += "[" + not_in_ctx_recvs[i].Id + "]";
                }
                msg += " are not part of the evaluation. This means that this list of receivers are not depending on specified list of propagates.";
                res.Messages.addError(msg);
                return res;
            }

            //check all the propagates and controllers separately as they may not depend on receivers
            List<ExternalSourceData> missing_props = new List<ExternalSourceData>();
            // Every propagate or controller plugged into an accepted receiver, optional ones
            // included, must itself have been chosen. The list cannot be null, since new_recvs
            // holds only receivers.
            List<ExternalSourceData> needed_props = getPropagates(new_recvs);

            for (int i = 0; i < needed_props.Count; i++) {
                ExternalSourceData d = needed_props[i];
                if (d.Type == ExternalSourceData.SourceType.Controller) {
                    if (!used_ctrls.Contains(d.Id)) {
                        missing_props.Add(d);
                    }
                }
                else if (d.Type == ExternalSourceData.SourceType.Propagate) {
                    if (!used_prpops.Contains(d.Id)) {
                        missing_props.Add(d);
                    }
                }
            }

            if (missing_props.Count != 0) {
                string msg = "The following Propagate(s) ";
                for (int i = 0; i < missing_props.Count; i++) {
                    msg += "[" + missing_props[i].Id + "]";
                }
                msg += " are not part of the context but must also be supplied in order to evaluate correctly.";
                res.Messages.addError(msg);
                return res;
            }

            //get nodes which effected by the controllers and propagates
            HashSet<long> prpops_used = new HashSet<long>();
            HashSet<long> recvrs_used = new HashSet<long>();
            HashSet<long> ctrls_used = new HashSet<long>();

            //create external datasource for new received list
            Dictionary<string, ExternalParameterSourceData> new_props_data = new Dictionary<string, ExternalParameterSourceData>();
            Dictionary<string, ExternalParameterSourceData> new_recvs_data = new Dictionary<string, ExternalParameterSourceData>();
            Dictionary<string, ExternalControllerSourceData> new_ctrls_data = new Dictionary<string, ExternalControllerSourceData>();

            // New source objects are made so that the originals held by this context keep their
            // plugs and nodes unchanged.
            for (int i = 0; i < new_prpops.Count; i++) {
                new_props_data.Add(new_prpops[i].Id, new ExternalParameterSourceData(new_prpops[i].Parameter, ExternalSourceData.SourceType.Propagate));
            }

            for (int i = 0; i < new_recvs.Count; i++) {
                new_recvs_data.Add(new_recvs[i].Id, new ExternalParameterSourceData(((ExternalParameterSourceData)new_recvs[i]).Parameter, ExternalSourceData.SourceType.Receiver));
            }

            for (int i = 0; i < new_ctrls.Count; i++) {
                new_ctrls_data.Add(new_ctrls[i].Id, new ExternalControllerSourceData(new_ctrls[i].Controller, ExternalSourceData.SourceType.Controller));
            }

            //populate new external source datas
            for (int i = 0; i < new_prpops.Count; i++) {
                // Plugs of the original propagate are carried over only when they point at an
                // accepted receiver, and they are attached to the new receiver copy rather than
                // the original.
                ExternalSourceData current = new_prpops[i];
                ExternalSourceData current_data = new_props_data[current.Id];

                //all the plugs of the given element
                for (int j = 0; j < current.Plugs.Count; j++) {
                    //will put this element when we will check it
                    if (new_recvs_data.ContainsKey(current.Plugs[j].Id)) {
                        current_data.addPlug(new_recvs_data[current.Plugs[j].Id]);
                    }
                }

                // Trimmed against the original receiver objects, whose Nodes still hold the full
                // traces from build.
                current_data.Nodes = getNodes(current, new_recvs);

                for (int j = 0; j < current_data.Nodes.Count; j++) {
                    if (!prpops_used.Contains(current_data.Nodes[j].Id)) {
                        prpops_used.Add(current_data.Nodes[j].Id);
                    }
                }
            }

            for (int i = 0; i < new_ctrls.Count; i++) {
                ExternalSourceData current = new_ctrls[i];
                ExternalSourceData current_data = new_ctrls_data[current.Id];

                //all the plugs of the given element
                for (int j = 0; j < current.Plugs.Count; j++) {
                    //will put this element when we will check it
                    if (new_recvs_data.ContainsKey(current.Plugs[j].Id)) {
                        current_data.addPlug(new_recvs_data[current.Plugs[j].Id]);
                    }
                }

                // Controllers take the non-Propagate branch of getNodes, so among their unshared
                // nodes they keep only DataProvider ones.
                current_data.Nodes = getNodes(current, new_recvs);

                for (int j = 0; j < current_data.Nodes.Count; j++) {
                    if (!ctrls_used.Contains(current_data.Nodes[j].Id)) {
                        ctrls_used.Add(current_data.Nodes[j].Id);
                    }
                }
            }

            for (int i = 0; i < new_recvs.Count; i++) {
                ExternalSourceData current = new_recvs[i];
                ExternalSourceData current_data = new_recvs_data[current.Id];
                //for each plug 
                for (int j = 0; j < current.Plugs.Count; j++) {
                    //will put this element when we will check it
                    if (new_props_data.ContainsKey(current.Plugs[j].Id)) {
                        current_data.addPlug(new_props_data[current.Plugs[j].Id]);
                    }
                    else if (new_ctrls_data.ContainsKey(current.Plugs[j].Id)) {
                        current_data.addPlug(new_ctrls_data[current.Plugs[j].Id]);
                    }
                }

                // Receivers are trimmed against all chosen propagates and controllers together,
                // including any not plugged to them, which getNodes skips through isConnectedTo.
                current_data.Nodes = getNodes(current, prp_ctrls);

                for (int j = 0; j < current_data.Nodes.Count; j++) {
                    if (!recvrs_used.Contains(current_data.Nodes[j].Id)) {
                        recvrs_used.Add(current_data.Nodes[j].Id);
                    }
                }
            }

            Dictionary<long, NodeEvalState> node_states = new Dictionary<long, NodeEvalState>();
            List<IterNode> nodes = document.Graph.Nodes;
            List<IterNode> no_eval = new List<IterNode>();
            List<NodeParameter> empty_params = new List<NodeParameter>();

            // Same four-way classification as build, but over the trimmed node sets. Eval is
            // written explicitly here because node_states starts empty.
            for (int i = 0; i < nodes.Count; i++) {
                bool do_empty_check = false;
                IterNode node = nodes[i];
                if (!recvrs_used.Contains(node.Id)) {
                    if (!prpops_used.Contains(node.Id) && !ctrls_used.Contains(node.Id)) {
                        no_eval.Add(node);
                        node_states.Add(node.Id, NodeEvalState.NoEval);
                    } else {
                        node_states.Add(node.Id, NodeEvalState.NoDependents);
                    }
                } else {
                    if (!prpops_used.Contains(node.Id) && !ctrls_used.Contains(node.Id)) {
                        node_states.Add(node.Id, NodeEvalState.DataProvider);
                        do_empty_check = true;
                    } 
                    else {
                        node_states.Add(node.Id, NodeEvalState.Eval);
                        do_empty_check = true;
                    }
                }

                //check if there are empty inputs
                if (do_empty_check) {
                    // Only nodes that will run or feed data (Eval and DataProvider) are checked
                    // for inputs that are not ready.
                    for (int j = 0; j < node.InParams.Length; j++) {
                        if (!node.InParams[j].isReadyForExecution()) {
                            empty_params.Add(node.InParams[j]);
                        }
                    }
                }
            }

            //report every parameter without data as an error
            if (empty_params.Count > 0) {
                // Each missing input goes on its own line as "(n)" followed by the parameter name
                // and the owning object's name in brackets; n counts from 1.
                string msg = "The following input parameters do not provide data:";
                for (int i = 0; i < empty_params.Count; i++) {
                    msg += "\n(" + (i + 1) + ")" + empty_params[i].Name + " of node [" + empty_params[i].Owner.GHObject.Name + "]";
                }
                res.Messages.addError(msg);
            }
            
            // The new dictionaries' values become the arrays that the constructor indexes again,
            // and buildEvalGroups then runs on the new links.
            ExternalParameterSourceData[] _propagates = new_props_data.Values.ToArray<ExternalParameterSourceData>();
            ExternalParameterSourceData[] _recvs = new_recvs_data.Values.ToArray<ExternalParameterSourceData>();
            ExternalControllerSourceData[] _ctrls = new_ctrls_data.Values.ToArray<ExternalControllerSourceData>();
            EvaluationContext ctx = new EvaluationContext(document, _propagates, _recvs, _ctrls, node_states, empty_params);
            res.Context = ctx;
            return res;
        }

        /// <summary>
        /// Splits the sources into groups connected through plugs. A breadth-first walk starts from
        /// each propagate not yet placed and pulls in every propagate, controller and receiver
        /// reachable through plugs. Receivers reached from no propagate each get a group of their
        /// own. A controller reached from no propagate belongs to no group. Example: P1 plugged to
        /// R1, P2 plugged to R1, and R2 alone give the groups {P1, P2, R1} and {R2}.
        /// </summary>
        private void buildEvalGroups() {
            HashSet<string> prps_used = new HashSet<string>();
            HashSet<string> rcvs_used = new HashSet<string>();
            HashSet<string> ctrls_used = new HashSet<string>();
            List<EvaluationGroup> ctx = new List<EvaluationGroup>();

            foreach (var v in propagate_data.Values) {
                if (!prps_used.Contains(v.Id)) {
                    prps_used.Add(v.Id);
                    EvaluationGroup eval = new EvaluationGroup();
                    ctx.Add(eval);
                    eval.propagates.Add(v);
                    Queue<ExternalSourceData> queue = new Queue<ExternalSourceData>();
                    queue.Enqueue(v);
                    while (queue.Count != 0) {
                        // Plugs are followed from receivers as well, so two propagates that share
                        // a receiver land in one group.
                        ExternalSourceData o = queue.Dequeue();
                        for (int i = 0; i < o.Plugs.Count; i++) {
                            ExternalSourceData c = o.Plugs[i];
                            if (c.Type == ExternalSourceData.SourceType.Propagate) {
                                if (!prps_used.Contains(c.Id)) {
                                    prps_used.Add(c.Id);
                                    eval.propagates.Add(c);
                                    queue.Enqueue(c);
                                }
                            }
                            else if (c.Type == ExternalSourceData.SourceType.Controller) {
                                if (!ctrls_used.Contains(c.Id)) {
                                    ctrls_used.Add(c.Id);
                                    eval.controllers.Add(c);
                                    queue.Enqueue(c);
                                }
                            }
                            else {
                                // Any type other than Propagate or Controller is treated as a
                                // receiver.
                                if (!rcvs_used.Contains(c.Id)) {
                                    rcvs_used.Add(c.Id);
                                    eval.receiver.Add(c);
                                    queue.Enqueue(c);
                                }
                            }
                        }
                    }
                }
            }
            // Group order follows the order of the dictionaries' values.
            foreach (var v in receiver_data.Values) {
                if (!rcvs_used.Contains(v.Id)) {
                    EvaluationGroup eval = new EvaluationGroup();
                    eval.receiver.Add(v);
                    ctx.Add(eval);
                }
            }

            eval_groups = ctx.ToArray();
        }

        /// <summary>
        /// Keeps the nodes of source that also lie in the node set of a target that has a different
        /// type and is connected to source. It also keeps the nodes of source that no such target
        /// shares, but only when their state in this context's node_states is NoDependents (for a
        /// propagate) or DataProvider (otherwise). Example: propagate nodes {1,2,3}, a connected
        /// receiver with nodes {2,3,4}, node 1 NoDependents: the result holds 2, 3 and 1.
        /// </summary>
        public List<IterNode> getNodes(ExternalSourceData source, List<ExternalSourceData> targets) {
            //This dictionary contains all the nodes from the source
            Dictionary<long, IterNode> nodes = new Dictionary<long, IterNode>();
            List<IterNode> nlst = source.Nodes;
            for (int i = 0; i < nlst.Count; i++) {
                nodes.Add(nlst[i].Id, nlst[i]);
            }

            //This dictionary contains all the nodes which are effected 
            //by at least one of the targets
            Dictionary<long, IterNode> used = new Dictionary<long, IterNode>();

            // Nodes are matched from the target's side, so target nodes outside the source's set
            // are ignored.
            for (int i = 0; i < targets.Count; i++) {
                ExternalSourceData t = targets[i];
                if (t.Type != source.Type) {
                    if (source.isConnectedTo(t.Id)) {
                        List<IterNode> tnlst = t.Nodes;
                        for (int j = 0; j < tnlst.Count; j++) {
                            if (nodes.ContainsKey(tnlst[j].Id)) {
                                if (!used.ContainsKey(tnlst[j].Id)) {
                                    used.Add(tnlst[j].Id, tnlst[j]);
                                }
                            }
                        }
                    }
                }
            }
            if (source.Type == ExternalSourceData.SourceType.Propagate) {
                for (int i = 0; i < nlst.Count; i++) {
                    IterNode node = nlst[i];
                    if (!used.ContainsKey(node.Id)) {
                        // node_states is indexed directly, so every node of source must have a
                        // state in this context or this throws KeyNotFoundException.
                        if (node_states[node.Id] == EvaluationContext.NodeEvalState.NoDependents) {
                            used.Add(node.Id, node);
                        }
                    }
                }
            }
            else {
                for (int i = 0; i < nlst.Count; i++) {
                    IterNode node = nlst[i];
                    if (!used.ContainsKey(node.Id)) {
                        if (node_states[node.Id] == EvaluationContext.NodeEvalState.DataProvider) {
                            used.Add(node.Id, node);
                        }
                    }
                }
            }
            return used.Values.ToList<IterNode>();
        }

        /// <summary>
        /// This function returns a list of nodes which has effected by the given
        /// propagate and which effect the given receiver
        /// </summary>
        /// <param name="propId"></param>
        /// <param name="recId"></param>
        /// <returns></returns>
        public List<IterNode> getNodesBetween(string propId, string recId) {
            // Unknown ids give null. A propagate without a plug to the receiver gives an empty
            // list, and a receiver lacking the plug back to the propagate gives null. Otherwise
            // the result is the receiver's nodes that also appear in the propagate's node set, in
            // the receiver's order.
            if (!propagate_data.ContainsKey(propId)) {
                return null;
            }
            if (!receiver_data.ContainsKey(recId)) {
                return null;
            }
            ExternalSourceData propData = propagate_data[propId];
            ExternalSourceData recvData = receiver_data[recId];

            if (!propData.Plugs.Contains(recvData)) {
                return new List<IterNode>();
            }

            //Are they connected to each other ?
            if (!recvData.Plugs.Contains(propData)) {
                return null;
            }

            HashSet<long> used = new HashSet<long>();
            List<IterNode> nodes = new List<IterNode>();
            for (int i = 0; i < propData.Nodes.Count; i++) {
                used.Add(propData.Nodes[i].Id);
            }
            for (int i = 0; i < recvData.Nodes.Count; i++) {
                if (used.Contains(recvData.Nodes[i].Id)) {
                    nodes.Add(recvData.Nodes[i]);
                }
            }
            return nodes;
        }

        public IteratorDocument Document {
            get { return document;}
        }

        /// <summary>
        /// Kept for callers only; build and buildEvaluation leave it null.
        /// </summary>
        public List<LightWeightDocument> LWDocuments {
            get { return docs; }
            set { docs = value; }
        }

        /// <summary>
        /// Uses the dictionary indexer, so an unknown id throws KeyNotFoundException instead of
        /// returning null; GetPropagate and GetController behave the same.
        /// </summary>
        public ExternalParameterSourceData GetReceiver(string id) {
            return receiver_data[id];
        }

        public ExternalParameterSourceData[] Receivers {
            // Creates a new array on every read; Propagates and Controllers do the same.
            get { return receiver_data.Values.ToArray<ExternalParameterSourceData>(); }
        }

        public ExternalParameterSourceData GetPropagate(string id) {
            return propagate_data[id];

        }

        public ExternalParameterSourceData[] Propagates {
            get { return propagate_data.Values.ToArray<ExternalParameterSourceData>(); }
        }

        public ExternalControllerSourceData GetController(string id) {
            return controller_data[id];
        }

        public ExternalControllerSourceData[] Controllers {
            get { return controller_data.Values.ToArray<ExternalControllerSourceData>(); }
        }

        public EvaluationGroup[] EvalGroups {
            // Computed once in the constructor and never rebuilt.
            get { return eval_groups; }
        }

        public List<NodeParameter> EmptyParameters {
            // Returns the same list passed to the constructor, not a copy; NodeStates likewise
            // returns the map itself.
            get { return empty_parameters; }
        }

        public Dictionary<long, NodeEvalState> NodeStates {
            get { return node_states; }
        }
    }
}
