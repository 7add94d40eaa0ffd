/*
 * Builds and narrows dependency bookkeeping for a node graph that has external propagate, receiver
 * and controller endpoints. The static build searches the graph from every endpoint's targets,
 * records which endpoints reached each node, links endpoints that share a node as mutual plugs,
 * and gives every node a NodeEvalState. buildEvaluation takes chosen endpoint ids and checks them
 * against those plugs. It then returns a new, smaller context holding fresh copies of the chosen
 * endpoints, with trimmed node lists and recomputed node states. Each constructor call groups the
 * endpoints by following plugs, and the remaining members look up endpoints, plugs and shared
 * nodes by id.
 */
using System;

using System.Collections.Generic;
using System.Linq;

using Octopus.Loop.graph;

namespace Octopus.Loop
{
    /// <summary>
    /// Instances come from build or from buildEvaluation on an existing instance. The constructor
    /// only indexes the arrays it is given and derives groups, so the source data passed in must
    /// already carry its plugs and nodes.
    /// </summary>
    public class EvaluationContext
    {
        /// <summary>
        /// Classification of a node by which kinds of endpoint reached it in build's searches, or,
        /// in buildEvaluation, which trimmed node sets hold it.
        /// </summary>
        public enum NodeEvalState
        {
            /// <summary>
            /// Reached by a receiver and by at least one propagate or controller; build also gives
            /// this state to every node before classifying.
            /// </summary>
            Eval,
            /// <summary>
            /// Reached by a propagate or controller but by no receiver.
            /// </summary>
            NoDependents,
            /// <summary>
            /// Reached by no endpoint at all; build still checks the inputs of such nodes,
            /// buildEvaluation does not.
            /// </summary>
            NoEval,
            /// <summary>
            /// Reached by a receiver only, with no propagate or controller reaching it.
            /// </summary>
            DataProvider
        }

        /// <summary>
        /// Graph and endpoint definitions this context was built from; buildEvaluation hands the
        /// same document to the narrowed context.
        /// </summary>
        private IteratorDocument document;
        /// <summary>
        /// The constructor does not set this, so it stays null until the LWDocuments setter assigns
        /// it.
        /// </summary>
        private List<LightWeightDocument> docs;

        /// <summary>
        /// Propagate endpoints keyed by their parameter Id; the constructor fills it with
        /// Dictionary.Add, so two entries with the same Id throw an ArgumentException.
        /// </summary>
        private Dictionary<String, ExternalParameterSourceData> propagate_data;
        /// <summary>
        /// Receiver endpoints keyed by their parameter Id, filled the same way as propagate_data.
        /// </summary>
        private Dictionary<String, ExternalParameterSourceData> receiver_data;
        /// <summary>
        /// Controller endpoints keyed by their controller Id.
        /// </summary>
        private Dictionary<String, ExternalControllerSourceData> controller_data;
        /// <summary>
        /// State per node Id. getNodes indexes into it for every node of a source, so it must hold
        /// each node that appears in any endpoint's Nodes, or the lookup throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<long, NodeEvalState> node_states;
        /// <summary>
        /// Input parameters that were not ready for execution when this context was built.
        /// </summary>
        private List<NodeParameter> empty_parameters;

        /// <summary>
        /// Endpoints split into plug-connected groups, filled once by buildEvalGroups at the end of
        /// the constructor.
        /// </summary>
        private EvaluationGroup[] eval_groups;

        /// <summary>
        /// The dictionaries get the given source-data objects themselves, and node_states and
        /// empty_parameters are kept as the same objects the caller passed in.
        /// </summary>
        public EvaluationContext(IteratorDocument doc, ExternalParameterSourceData[] propagate_data, ExternalParameterSourceData[] receiver_data, ExternalControllerSourceData[] controller_data, Dictionary<long, NodeEvalState> node_states,List<NodeParameter> empty_parameters)
        {
            this.document = doc;

            this.propagate_data = new Dictionary<string, ExternalParameterSourceData>();
            this.receiver_data = new Dictionary<string, ExternalParameterSourceData>();
            this.controller_data = new Dictionary<string, ExternalControllerSourceData>();

            for (int l = 0; l < propagate_data.Length; ++l)
            {
                this.propagate_data.Add(propagate_data[l].Parameter.Id,propagate_data[l]);
            }

            for (int l = 0; l < receiver_data.Length; ++l)
            {               
                this.receiver_data.Add(receiver_data[l].Parameter.Id, receiver_data[l]);                
            }

            for (int l = 0; l < controller_data.Length; ++l)
            {
                this.controller_data.Add(controller_data[l].Controller.Id, controller_data[l]);
            }

            this.node_states = node_states;
            this.empty_parameters = empty_parameters;

            // Must run after the three dictionaries are filled, because grouping walks their
            // values and plugs.
            buildEvalGroups();
        }

        /// <summary>
        /// Creates the full context for doc with every propagate, receiver and controller included.
        /// The passes run in a fixed order: one search per endpoint, then creation of the source
        /// data, then plug linking, then node classification. Linking needs all three searches
        /// finished, because it reads the per-node index lists of the other endpoint kinds.
        /// </summary>
        public static EvaluationContext build(IteratorDocument doc)
        {
            //get all propgates 
            List<IterNode> nodes = doc.Graph.Nodes;
            List<ExternalParameter> props = doc.Propagate;
            List<ExternalParameter> recs = doc.Receive;
            List<IterController> ctrls = doc.Controllers;

            // One Traversal instance serves every search below.
            Traversal t = new Traversal();

            // nodes_per_prop[l] lists the nodes reached from propagate l, and
            // nodes_dependent_on_prop_item maps a node Id to the indices of the propagates that
            // reached it; the controller and receiver pairs below use the same layout.
            List<IterNode>[] nodes_per_prop = new List<IterNode>[props.Count];
            Dictionary<long, List<int>> nodes_dependent_on_prop_item = new Dictionary<long, List<int>>();

            List<IterNode>[] nodes_per_ctrl = new List<IterNode>[ctrls.Count];
            Dictionary<long, List<int>> nodes_dependent_on_ctrl_item = new Dictionary<long, List<int>>();

            List<IterNode>[] nodes_between_rec_prop = new List<IterNode>[recs.Count];            
            Dictionary<long, List<int>> nodes_dependent_on_rec_item = new Dictionary<long, List<int>>();

            Dictionary<long, NodeEvalState> node_states = new Dictionary<long, NodeEvalState>();

            //build node lists per prop and rec
            for (int i = 0; i < nodes_per_prop.Length; i++)
            {
                nodes_per_prop[i] = new List<IterNode>();
            }
            for (int i = 0; i < nodes_per_ctrl.Length; i++)
            {
                nodes_per_ctrl[i] = new List<IterNode>();
            }
            for (int i = 0; i < nodes_between_rec_prop.Length; i++)
            {
                nodes_between_rec_prop[i] = new List<IterNode>();
            }

            // Every node gets empty index lists and the Eval state up front, so later lookups by
            // node Id never miss for any node in doc.Graph.Nodes.
            for (int i = 0; i < nodes.Count; ++i)
            {
                nodes_dependent_on_prop_item.Add(nodes[i].Id, new List<int>());
                nodes_dependent_on_rec_item.Add(nodes[i].Id, new List<int>());

                nodes_dependent_on_ctrl_item.Add(nodes[i].Id, new List<int>());

                node_states.Add(nodes[i].Id, NodeEvalState.Eval);
            }

            //collect nodes per propagate via bfs from each targeted node
            for (int l = 0; l < props.Count; ++l)
            {
                // One set per propagate, so a node reachable from several targets of the same
                // propagate is listed once and gets propagate index l only once.
                HashSet<long> set = new HashSet<long>();
                ExternalParameter prop = props[l];
                for (int i = 0; i < prop.Targets.Count; ++i)
                {
                    NodeParameter target = prop.Targets[i];
                    // Searches from the target's owning node with the flag set to true; the
                    // receiver pass below uses false, so the two kinds walk the graph with
                    // different settings of this flag.
                    List<INode> nfc = t.bfs(target.Owner, doc.Graph, true);
                    
                    for (int n = 0; n < nfc.Count ; ++n)
                    {                        
                        if (!set.Contains(nfc[n].Id))
                        {
                            nodes_per_prop[l].Add((IterNode)nfc[n]);
                            set.Add(nfc[n].Id);
                            nodes_dependent_on_prop_item[nfc[n].Id].Add(l);

                            ((IterNode)nfc[n]).EvalState = NodeEvalState.Eval;
                            node_states[nfc[n].Id] = NodeEvalState.Eval;
                        }
                    }
                }
            }

            //collect nodes per controller
            for (int l = 0; l < ctrls.Count; ++l)
            {
                HashSet<long> set = new HashSet<long>();
                // Controller targets are document objects rather than node parameters, so the
                // matching graph node is first found through the target's InstanceGuid.
                IterController ctrl = (IterController)ctrls[l];
                for (int i = 0; i < ctrl.Targets.Count; i++)
                {
                    Grasshopper.Kernel.IGH_DocumentObject target = ctrl.Targets[i];
                    IterNode parent_node = doc.Graph.getNodeByData(target.InstanceGuid);
                    List<INode> nfc = t.bfs(parent_node, doc.Graph, true);

                    for (int n = 0; n < nfc.Count; ++n)
                    {
                        if (!set.Contains(nfc[n].Id))
                        {
                            nodes_per_ctrl[l].Add((IterNode)nfc[n]);
                            set.Add(nfc[n].Id);
                            nodes_dependent_on_ctrl_item[nfc[n].Id].Add(l);

                            ((IterNode)nfc[n]).EvalState = NodeEvalState.Eval;
                            node_states[nfc[n].Id] = NodeEvalState.Eval;
                        }
                    }
                }
            }

            //collect nodes per receiver
            for (int l = 0; l < recs.Count; ++l)
            {
                // Same per-target collection as for propagates, but the search runs with the flag
                // set to false.
                HashSet<long> set = new HashSet<long>();
                ExternalParameter rec = recs[l];
                for (int i = 0; i < rec.Targets.Count; ++i)
                {
                    NodeParameter target = rec.Targets[i];
                    List<INode> nfc = t.bfs(target.Owner, doc.Graph, false);

                    for (int n = 0; n < nfc.Count; ++n)
                    {
                        if (!set.Contains(nfc[n].Id))
                        {
                            nodes_between_rec_prop[l].Add((IterNode)nfc[n]);

                            set.Add(nfc[n].Id);
                            nodes_dependent_on_rec_item[nfc[n].Id].Add(l);


                            ((IterNode)nfc[n]).EvalState = NodeEvalState.Eval;
                            node_states[nfc[n].Id] = NodeEvalState.Eval;
                        }
                    }
                }
            }

            //create plugs
            ExternalParameterSourceData[] rec_eval_data = new ExternalParameterSourceData[recs.Count];
            ExternalParameterSourceData[] prop_eval_data = new ExternalParameterSourceData[props.Count];
            ExternalControllerSourceData[] ctrl_eval_data = new ExternalControllerSourceData[ctrls.Count];
            for (int i = 0; i < nodes_per_prop.Length; ++i)
            {
                prop_eval_data[i] = new ExternalParameterSourceData(props[i], ExternalSourceData.SourceType.Propagate);
            }

            for (int i = 0; i < nodes_between_rec_prop.Length; ++i)
            {
                rec_eval_data[i] = new ExternalParameterSourceData(recs[i], ExternalSourceData.SourceType.Receiver);
            }

            for (int i = 0; i < nodes_per_ctrl.Length; ++i)
            {
                ctrl_eval_data[i] = new ExternalControllerSourceData(ctrls[i], ExternalSourceData.SourceType.Controller);
            }

            //build recs
            for (int i = 0; i < nodes_between_rec_prop.Length; ++i)
            {
                List<IterNode> receiver_nodes = nodes_between_rec_prop[i];
                ExternalSourceData rec_eval_source_data = rec_eval_data[i];

                HashSet<int> set = new HashSet<int>();
                // Kept apart from set because controller indices are counted separately from
                // propagate indices, and index 0 of one kind must not hide index 0 of the other.
                HashSet<int> ctrl_set = new HashSet<int>();

                for (int n = 0; n < receiver_nodes.Count; ++n)
                {
                    IterNode x = receiver_nodes[n];
                    rec_eval_source_data.addNode(x);

                    List<int> prop_ind = nodes_dependent_on_prop_item[x.Id];
                    List<int> ctr_ind = nodes_dependent_on_ctrl_item[x.Id];
                    //get the props that are dependent

                    for (int p = 0; p < prop_ind.Count; ++p)
                    {
                        if (!set.Contains(prop_ind[p]))
                        {
                            set.Add(prop_ind[p]);
                            rec_eval_source_data.addPlug(prop_eval_data[prop_ind[p]]);
                        }
                    }
                    for (int p = 0; p < ctr_ind.Count; ++p)
                    {
                        if (!ctrl_set.Contains(ctr_ind[p]))
                        {
                            ctrl_set.Add(ctr_ind[p]);
                            rec_eval_source_data.addPlug(ctrl_eval_data[ctr_ind[p]]);
                        }
                    }
                }
            }

            //build props
            for (int i = 0; i < nodes_per_prop.Length; ++i)
            {
                List<IterNode> propagate_nodes = nodes_per_prop[i];

                ExternalSourceData prop_eval_source_data = prop_eval_data[i];

                HashSet<int> set = new HashSet<int>();

                for (int n = 0; n < propagate_nodes.Count; ++n)
                {
                    
                    IterNode x = propagate_nodes[n];
                    prop_eval_source_data.addNode(x);
                    List<int> rec_ind = nodes_dependent_on_rec_item[x.Id];

                    //get the receivers that are dependent
                    for (int k = 0; k < rec_ind.Count; ++k)
                    {
                        if (!set.Contains(rec_ind[k]))
                        {
                            set.Add(rec_ind[k]);
                            prop_eval_source_data.addPlug(rec_eval_data[rec_ind[k]]);
                        }
                    }
                }
            }

            //build ctrls
            for (int i = 0; i < nodes_per_ctrl.Length; ++i)
            {
                List<IterNode> propagate_nodes = nodes_per_ctrl[i];


                ExternalControllerSourceData ctrl_eval_source_data = ctrl_eval_data[i];

                HashSet<int> set = new HashSet<int>();

                for (int n = 0; n < propagate_nodes.Count; ++n)
                {

                    IterNode x = propagate_nodes[n];
                    ctrl_eval_source_data.addNode(x);
                    List<int> rec_ind = nodes_dependent_on_rec_item[x.Id];

                    //get the receivers that are dependent
                    for (int k = 0; k < rec_ind.Count; ++k)
                    {
                        if (!set.Contains(rec_ind[k]))
                        {
                            set.Add(rec_ind[k]);
                            ctrl_eval_source_data.addPlug(rec_eval_data[rec_ind[k]]);
                        }
                    }
                }
            }

            //null check
            List<NodeParameter> empty_params = new List<NodeParameter>();

            // Final state per node from which endpoint kinds reached it: none gives NoEval,
            // propagate or controller without receiver gives NoDependents, receiver alone gives
            // DataProvider, and receiver plus propagate or controller keeps Eval.
            for (int i = 0; i < nodes.Count; i++)
            {
                IterNode x = nodes[i];

                //find nodes that are marked as input, i.e. they have no dependents which contain receivers
                //if node does not depend on a receiver
                if (nodes_dependent_on_rec_item[x.Id].Count == 0)
                {
                    if (nodes_dependent_on_prop_item[x.Id].Count == 0)
                    {
                        if (nodes_dependent_on_ctrl_item[x.Id].Count == 0)
                        { 
                            x.EvalState = NodeEvalState.NoEval;
                            node_states[x.Id] = NodeEvalState.NoEval;
                        }
                        else
                        {
                            x.EvalState = NodeEvalState.NoDependents;
                            node_states[x.Id] = NodeEvalState.NoDependents;
                        }
                    }
                    else
                    {
                        x.EvalState = NodeEvalState.NoDependents;
                        node_states[x.Id] = NodeEvalState.NoDependents;
                    }
                }
                else if (nodes_dependent_on_prop_item[x.Id].Count == 0 && nodes_dependent_on_ctrl_item[x.Id].Count == 0)
                {
                    x.EvalState = NodeEvalState.DataProvider;
                    node_states[x.Id] = NodeEvalState.DataProvider;
                }

                // Inputs of every node are checked here, whatever its state, and each input not
                // ready for execution is collected.
                for (int p = 0; p < x.InParams.Length; ++p)
                {
                    if (!x.InParams[p].isReadyForExecution())
                    {
                        empty_params.Add(x.InParams[p]);
                    }
                }
            }

            return new EvaluationContext(doc, prop_eval_data,rec_eval_data,ctrl_eval_data, node_states, empty_params);
        }

        /// <summary>
        /// Collects the propagates and controllers plugged to the given receivers, each Id once. If
        /// any entry is not a Receiver, the whole call returns null instead of a partial list; an
        /// empty input gives an empty list.
        /// </summary>
        public List<ExternalSourceData> getPropagates(List<ExternalSourceData> recs)
        {
            HashSet<String> id_set = new HashSet<string>();
            List<ExternalSourceData> ret = new List<ExternalSourceData>();

            for (int i = 0; i < recs.Count; ++i)
            {
                ExternalSourceData src = recs[i];
                if (src.Type != ExternalSourceData.SourceType.Receiver)
                {
                    return null;
                }

                List<ExternalSourceData> srcs = src.Plugs;

                for (int j = 0; j < srcs.Count; ++j)
                {
                    ExternalSourceData p_src = srcs[j];

                    if (!id_set.Contains(p_src.Id))
                    {
                        ret.Add(p_src);
                        id_set.Add(p_src.Id);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Mirror of getPropagates: collects the receivers plugged to the given propagates and
        /// controllers, each Id once. If any entry is neither Propagate nor Controller, the call
        /// returns null; an empty input gives an empty list.
        /// </summary>
        public List<ExternalSourceData> getReceivers(List<ExternalSourceData> srcs)
        {
            HashSet<String> id_set = new HashSet<string>();
            List<ExternalSourceData> ret = new List<ExternalSourceData>();

            for (int i = 0; i < srcs.Count; ++i)
            {
                ExternalSourceData src = srcs[i];
                if (src.Type != ExternalSourceData.SourceType.Propagate && src.Type != ExternalSourceData.SourceType.Controller)
                {
                    return null;
                }

                List<ExternalSourceData> recs = src.Plugs;

                for (int j = 0; j < recs.Count; ++j)
                {
                    ExternalSourceData r_src = recs[j];

                    if (!id_set.Contains(r_src.Id))
                    {
                        ret.Add(r_src);
                        id_set.Add(r_src.Id);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Narrows this context to the given propagate, receiver and controller ids. Each
        /// validation failure returns er at once with one error message and no Context. Once
        /// validation passes, a new context is always attached to er.Context, even when the
        /// missing-input error near the end is added.
        /// </summary>
        public EvaluationResult buildEvaluation(String[] props, String[] recs,String[] ctrls)
        {
            EvaluationResult er = new EvaluationResult();

            HashSet<String> id_set = new HashSet<string>();
            HashSet<String> id_set1 = new HashSet<string>();

            // Starts with the requested receiver ids and is widened below with receivers plugged
            // to the chosen propagates and controllers.
            HashSet<String> recindset = new HashSet<string>();
            HashSet<String> ctrlindset = new HashSet<string>();

            for (int i = 0; i < recs.Length; i++)
            {
                recindset.Add(recs[i]);
            }
            for (int i = 0; i < ctrls.Length; i++)
            {
                ctrlindset.Add(ctrls[i]);
            }

            //check receivers optional param or not in receiver id set

            List<ExternalParameterSourceData> selected_props = new List<ExternalParameterSourceData>();
            List<ExternalControllerSourceData> selected_ctrls = new List<ExternalControllerSourceData>();

            //check if props exist.
            bool props_not_connected = true;

            for (int i = 0; i < props.Length; ++i)
            {
                if (!propagate_data.ContainsKey(props[i]))
                {
                    er.Messages.addError("Invalid propagate index [" + props[i] + "] specified.");
                    return er;
                }

                if (id_set.Contains(props[i]))
                {
                    er.Messages.addError("Duplicate propagate [" + props[i] + "] found.");
                    return er;
                }

                id_set.Add(props[i]);
                selected_props.Add(propagate_data[props[i]]);

                if (document.GetPropagate(propagate_data[props[i]].Id).Targets.Count != 0)
                {
                    props_not_connected = false;
                }
            }           

            if (props_not_connected && props.Length != 0)
            {
                er.Messages.addWarning("Propagates are not connected.");
            }

            // Controllers are validated the same way, with their own duplicate set id_set1.
            for (int i = 0; i < ctrls.Length; ++i)
            {
                if (!controller_data.ContainsKey(ctrls[i]))
                {
                    er.Messages.addError("Invalid controller index [" + ctrls[i] + "] specified.");
                    return er;
                }

                if (id_set1.Contains(ctrls[i]))
                {
                    er.Messages.addError("Duplicate controller [" + ctrls[i] + "] found.");
                    return er;
                }

                id_set1.Add(ctrls[i]);
                selected_ctrls.Add(controller_data[ctrls[i]]);
            }

            //build receivers
            List<ExternalSourceData> ss = new List<ExternalSourceData>();
            ss.AddRange(selected_props);
            ss.AddRange(selected_ctrls);

            List<ExternalSourceData> radj = getReceivers(ss);

            for (int i = 0; i < radj.Count; ++i)
            {
                if (!recindset.Contains(radj[i].Id))
                {
                    recindset.Add(radj[i].Id);
                }
            }

            List<ExternalSourceData> selected_recs = new List<ExternalSourceData>();
            List<ExternalSourceData> selected_not_currently_evaluated = new List<ExternalSourceData>();

            // Each requested receiver must exist in this context, or the call stops with an error;
            // an optional receiver always goes into selected_recs.
            for (int i = 0; i < recs.Length; ++i)
            {
                if (!receiver_data.ContainsKey(recs[i]))
                {
                    er.Messages.addError("Invalid receiver [" + recs[i] + "] specified. The evaluation context we are currently building from does not contain receiver " + recs[i] + ".");
                    return er;
                }

                if (!recindset.Contains(recs[i]) && !receiver_data[recs[i]].Parameter.Optional)
                {
                    selected_not_currently_evaluated.Add(receiver_data[recs[i]]);
                }
                else
                {
                    selected_recs.Add(receiver_data[recs[i]]);
                }
            }

            //check if any receivers are not evaluated but still desired
            if (selected_not_currently_evaluated.Count != 0)
            {
                String s = "The following receiver(s)";
                for (int l = 0; l < selected_not_currently_evaluated.Count; ++l)
                {
                    s += "[" + selected_not_currently_evaluated[l].Id + "]";
                }
                s += " are not part of the evaluation. This means that this list of receivers are not depending on specified list of propagates.";

                er.Messages.addError(s);
                return er;
            }

            //check if the specific set of propagates is enough to guarantee evaluation of all receivers
            List<ExternalSourceData> pr = getPropagates(selected_recs);

            List<ExternalSourceData> ss_not_cur_eval = new List<ExternalSourceData>();
            // Controllers are checked against ctrlindset and propagates against id_set; the
            // message says Propagate(s) for both kinds.
            foreach (ExternalSourceData ld in pr)
            {
                if (ld.Type == ExternalSourceData.SourceType.Controller)
                {
                    if (!ctrlindset.Contains(ld.Id))
                    {
                        ss_not_cur_eval.Add(ld);
                    }
                }
                else if (ld.Type == ExternalSourceData.SourceType.Propagate)
                {
                    if (!id_set.Contains(ld.Id))
                    {
                        ss_not_cur_eval.Add(ld);
                    }
                }
            }
            
            if (ss_not_cur_eval.Count != 0)
            {
                String s = "The following Propagate(s) ";
                for (int l = 0; l < ss_not_cur_eval.Count; ++l)
                {
                    s += "[" + ss_not_cur_eval[l].Id + "]";
                }
                s += " are not part of the context but must also be supplied in order to evaluate correctly.";

                er.Messages.addError(s);
                return er;
            }

            //build evaluationcontext
            HashSet<long> node_ids = new HashSet<long>();
            HashSet<long> node_ids_in_rec = new HashSet<long>();
            HashSet<long> node_ids_in_ctrl = new HashSet<long>();

            //build propagates for evaluation context based on selected receiver
            Dictionary<String, ExternalParameterSourceData> src_dict = new Dictionary<string, ExternalParameterSourceData>();
            Dictionary<String, ExternalParameterSourceData> rec_dict = new Dictionary<string, ExternalParameterSourceData>();
            Dictionary<String, ExternalControllerSourceData> ctrl_dict = new Dictionary<string, ExternalControllerSourceData>();

            //build sources
            for (int i = 0; i < selected_props.Count; ++i)
            {
                src_dict.Add(selected_props[i].Id, new ExternalParameterSourceData(selected_props[i].Parameter,ExternalSourceData.SourceType.Propagate));
            }

            for (int i = 0; i < selected_recs.Count; ++i)
            {
                rec_dict.Add(selected_recs[i].Id, new ExternalParameterSourceData(((ExternalParameterSourceData)selected_recs[i]).Parameter, ExternalSourceData.SourceType.Receiver));
            }

            for (int i = 0; i < selected_ctrls.Count; ++i)
            {
                ctrl_dict.Add(selected_ctrls[i].Id, new ExternalControllerSourceData(selected_ctrls[i].Controller, ExternalSourceData.SourceType.Controller));
            }

            // Each new propagate keeps only plugs to chosen receivers, and its nodes are trimmed
            // against selected_recs.
            for (int i = 0; i < selected_props.Count; ++i)
            {
                ExternalSourceData src = selected_props[i];
                ExternalSourceData src_sub = src_dict[src.Id];

                for (int j = 0; j < src.Plugs.Count; ++j)
                {
                    if (rec_dict.ContainsKey(src.Plugs[j].Id))
                    {
                        src_sub.addPlug(rec_dict[src.Plugs[j].Id]);
                    }
                }

                // getNodes runs on this context, so it reads this context's node_states, not the
                // states computed further down for the new one.
                src_sub.Nodes = getNodes(src,selected_recs);

                for (int j = 0; j < src_sub.Nodes.Count; ++j)
                {
                    if (!node_ids.Contains(src_sub.Nodes[j].Id))
                    {
                        node_ids.Add(src_sub.Nodes[j].Id);
                    }
                }
            }

            //build ctrls
            for (int i = 0; i < selected_ctrls.Count; ++i)
            {
                ExternalSourceData src = selected_ctrls[i];
                ExternalSourceData src_sub = ctrl_dict[src.Id];

                for (int j = 0; j < src.Plugs.Count; ++j)
                {
                    if (rec_dict.ContainsKey(src.Plugs[j].Id))
                    {
                        src_sub.addPlug(rec_dict[src.Plugs[j].Id]);
                    }
                }

                src_sub.Nodes = getNodes(src, selected_recs);

                for (int j = 0; j < src_sub.Nodes.Count; ++j)
                {
                    if (!node_ids_in_ctrl.Contains(src_sub.Nodes[j].Id))
                    {
                        node_ids_in_ctrl.Add(src_sub.Nodes[j].Id);
                    }
                }
            }

            //build receivers
            for (int i = 0; i < selected_recs.Count; ++i)
            {
                ExternalSourceData rec = selected_recs[i];
                ExternalSourceData rec_sub = rec_dict[rec.Id];

                for (int j = 0; j < rec.Plugs.Count; ++j)
                {
                    if (src_dict.ContainsKey(rec.Plugs[j].Id))
                    {
                        rec_sub.addPlug(src_dict[rec.Plugs[j].Id]);
                    }
                    else if (ctrl_dict.ContainsKey(rec.Plugs[j].Id))
                    {
                        rec_sub.addPlug(ctrl_dict[rec.Plugs[j].Id]);
                    }
                }

                rec_sub.Nodes = getNodes(rec, ss);

                for (int j = 0; j < rec_sub.Nodes.Count; ++j)
                {
                    if (!node_ids_in_rec.Contains(rec_sub.Nodes[j].Id))
                    {
                        node_ids_in_rec.Add(rec_sub.Nodes[j].Id);
                    }
                }
            }

            //build node states
            Dictionary<long, NodeEvalState> node_states = new Dictionary<long, NodeEvalState>();

            List<IterNode> all_nodes = document.Graph.Nodes;
            List<IterNode> empty_nodes = new List<IterNode>();
            List<NodeParameter> empty_params = new List<NodeParameter>();

            // Same state mapping as in build, but decided by membership in the trimmed node sets
            // instead of by search results.
            for (int i = 0; i < all_nodes.Count; ++i)
            {
                bool x = false;
                IterNode node = all_nodes[i];

                if (!node_ids_in_rec.Contains(node.Id))
                {
                    //to avoid doubt this handles not depending on anything
                    if (!node_ids.Contains(node.Id) && !node_ids_in_ctrl.Contains(node.Id))
                    {
                        empty_nodes.Add(node);
                        node_states.Add(node.Id, NodeEvalState.NoEval);
                    }
                    else
                    {
                        node_states.Add(node.Id, NodeEvalState.NoDependents);
                    }
                }
                else
                {
                    //its this could depend on nothing but since we have 
                    //receivers that are not being evaluated here, we would like
                    //to propagate them as such
                    if (!node_ids.Contains(node.Id) && !node_ids_in_ctrl.Contains(node.Id))
                    {
                        node_states.Add(node.Id, NodeEvalState.DataProvider);

                        x = true;
                    }
                    else
                    {
                        node_states.Add(node.Id, NodeEvalState.Eval);

                        x = true;
                    }
                }

                // Only nodes inside some receiver's trimmed set have their inputs checked here.
                if (x)
                {
                    for (int p = 0; p < node.InParams.Length; ++p)
                    {
                        if (!node.InParams[p].isReadyForExecution())
                        {
                            empty_params.Add(node.InParams[p]);
                        }
                    }
                }
            }

            // No early return here: the error is added and the context below is still built.
            // Numbering is 1-based, so two missing inputs are listed as (1) and (2).
            if (empty_params.Count > 0)
            {
                string s = "The following input parameters do not provide data:";
                for (int i = 0; i < empty_params.Count; ++i)
                {
                    s += "\n(" + (i + 1) + ")" + empty_params[i].Name + " of node [" + empty_params[i].Owner.GHObject.Name + "]";
                }

                er.Messages.addError(s);
            }

            //build evaluation context
            ExternalParameterSourceData[] p_list = src_dict.Values.ToArray();
            ExternalParameterSourceData[] r_list = rec_dict.Values.ToArray();
            ExternalControllerSourceData[] c_list = ctrl_dict.Values.ToArray();

            EvaluationContext context = new EvaluationContext(document, p_list, r_list, c_list, node_states, empty_params);
            er.Context = context;

            return er;
        }

        /// <summary>
        /// Splits the endpoints into groups linked through plugs, with a breadth-first walk from
        /// each propagate not yet placed. propset, recset and ctrlset are shared by all walks, so
        /// each endpoint lands in at most one group. Example: propagate A plugs receiver R, R plugs
        /// A and controller C, and C plugs R and receiver S; starting at A gives one group with
        /// propagates {A}, controllers {C} and receivers {R, S}.
        /// </summary>
        private void buildEvalGroups()
        {
            HashSet<String> propset = new HashSet<string>();
            HashSet<String> recset = new HashSet<string>();
            HashSet<String> ctrlset = new HashSet<string>();

            List<EvaluationGroup> egroup = new List<EvaluationGroup>();

            //start with props
            foreach (ExternalSourceData es in propagate_data.Values)
            {
                if (!propset.Contains(es.Id))
                {
                    propset.Add(es.Id);
                    EvaluationGroup g = new EvaluationGroup();
                    egroup.Add(g);
                    g.propagates.Add(es);

                    Queue<ExternalSourceData> q = new Queue<ExternalSourceData>();
                    q.Enqueue(es);
                    while(q.Count!=0)
                    {
                        ExternalSourceData curr = q.Dequeue();
                        for(int i=0;i<curr.Plugs.Count;++i)
                        {
                            ExternalSourceData c_es = curr.Plugs[i];
                            // Plugs can lead from a receiver back to another propagate, so the
                            // group grows across all three kinds; any type other than Propagate or
                            // Controller counts as a receiver.
                            if(c_es.Type==ExternalSourceData.SourceType.Propagate)
                            {
                                if(!propset.Contains(c_es.Id))
                                {
                                    propset.Add(c_es.Id);
                                    g.propagates.Add(c_es);
                                    q.Enqueue(c_es);
                                }
                            }
                            else if(c_es.Type==ExternalSourceData.SourceType.Controller)
                            {
                                if(!ctrlset.Contains(c_es.Id))
                                {
                                    ctrlset.Add(c_es.Id);
                                    g.controllers.Add(c_es);
                                    q.Enqueue(c_es);
                                }
                            }
                            else
                            {
                                if(!recset.Contains(c_es.Id))
                                {
                                    recset.Add(c_es.Id);
                                    g.receiver.Add(c_es);
                                    q.Enqueue(c_es);
                                }
                            }
                        }
                    }
                }
            }

            // Receivers not reached from any propagate each get a group of their own. Controllers
            // join a group only when a walk started at a propagate reaches them.
            foreach (ExternalSourceData es in receiver_data.Values)
            {
                if (!recset.Contains(es.Id))
                {
                    EvaluationGroup g = new EvaluationGroup();
                    g.receiver.Add(es);
                    egroup.Add(g);
                }
            }

            eval_groups = egroup.ToArray();
        }

        /// <summary>
        /// Trims a source's node list to what matters for the given counterparts. First, for each
        /// target of a different type that source is connected to, it keeps the nodes both hold.
        /// Then it adds source's own nodes in one state: NoDependents for a propagate, DataProvider
        /// for any other type, read from this context's node_states. Example: propagate A with
        /// nodes {1,2,3}, connected receiver R with nodes {3,4}, node 1 NoDependents and node 2
        /// Eval; the result holds 3 and 1. source.Nodes must not repeat an Id, since dict.Add
        /// throws on a repeat.
        /// </summary>
        public List<IterNode> getNodes(ExternalSourceData source, List<ExternalSourceData> targets)
        {
            Dictionary<long, IterNode> dict = new Dictionary<long, IterNode>();
            List<IterNode> ns = source.Nodes;

            for (int j = 0; j < ns.Count; ++j)
            {
                dict.Add(ns[j].Id, ns[j]);
            }

            Dictionary<long, IterNode> to_ret = new Dictionary<long, IterNode>();

            for (int i = 0; i < targets.Count; ++i)
            {
                ExternalSourceData es = targets[i];

                //types are the same, we wont have connections between them, so don't continue.
                if (es.Type == source.Type)
                {
                    continue;
                }

                if (source.isConnectedTo(es.Id))
                {
                    List<IterNode> nodes = es.Nodes;

                    for (int j = 0; j < nodes.Count; ++j)
                    {
                        if (dict.ContainsKey(nodes[j].Id) && !to_ret.ContainsKey(nodes[j].Id))
                        {
                            to_ret.Add(nodes[j].Id, nodes[j]);
                        }
                    }
                }
            }

            // The state that pulls in extra nodes depends on the kind of source.
            if (source.Type == ExternalSourceData.SourceType.Propagate)
            {
                for (int i = 0; i < ns.Count; ++i)
                {
                    IterNode node = ns[i];
                    if (to_ret.ContainsKey(node.Id) || node_states[node.Id]!=NodeEvalState.NoDependents)
                    {
                        continue;
                    }

                    to_ret.Add(node.Id, node);
                }
            }
            else
            {
                for (int i = 0; i < ns.Count; ++i)
                {
                    IterNode node = ns[i];
                    if (to_ret.ContainsKey(node.Id) || node_states[node.Id] != NodeEvalState.DataProvider)
                    {
                        continue;
                    }

                    to_ret.Add(node.Id, node);
                }
            }           

            return to_ret.Values.ToList<IterNode>();
        }

        /// <summary>
        /// Returns the nodes a propagate and a receiver share, in the receiver's node order. An
        /// unknown id gives null. A propagate not plugged to the receiver gives an empty list,
        /// while a receiver not plugged back to the propagate gives null.
        /// </summary>
        public List<IterNode> getNodesBetween(String propId,String recId)
        {
            if (!propagate_data.ContainsKey(propId))
            {
                return null;
            }
            if (!receiver_data.ContainsKey(recId))
            {
                return null;
            }

            ExternalSourceData prop = propagate_data[propId];
            ExternalSourceData rec = receiver_data[recId];

            if (!prop.Plugs.Contains(rec))
            {
                return new List<IterNode>();
            }
            if (!rec.Plugs.Contains(prop))
            {
                return null;
            }

            // The propagate's node Ids go into a set so each receiver node is tested with one
            // lookup.
            HashSet<long> lnk = new HashSet<long>();            
            List<IterNode> n = new List<IterNode>();

            for(int i=0;i<prop.Nodes.Count;i++)
            {
                lnk.Add(prop.Nodes[i].Id);
            }

            for (int i = 0; i < rec.Nodes.Count; i++)
            {
                if (lnk.Contains(rec.Nodes[i].Id))
                {
                    n.Add(rec.Nodes[i]);
                }
            }

            return n;
        }

        public IteratorDocument Document
        {
            get
            {
                return document;
            }
        }

        /// <summary>
        /// Not used by the methods shown here; it holds whatever list was last assigned.
        /// </summary>
        public List<LightWeightDocument> LWDocuments
        {
            get
            {
                return docs;
            }
            set
            {
                docs = value;
            }
        }

       
        /// <summary>
        /// Indexes the dictionary directly, so an id not in this context throws
        /// KeyNotFoundException.
        /// </summary>
        public ExternalParameterSourceData GetReceiver(String id)
        {
            return receiver_data[id];
        }

        /// <summary>
        /// Each call builds a new array from the dictionary values.
        /// </summary>
        public ExternalParameterSourceData[] Receivers
        {
            get
            {
                return receiver_data.Values.ToArray<ExternalParameterSourceData>();
            }
        }

        

        /// <summary>
        /// Throws KeyNotFoundException for an id not in this context.
        /// </summary>
        public ExternalParameterSourceData GetPropagate(String id)
        {
            return propagate_data[id];
        }

        public ExternalParameterSourceData[] Propagates
        {
            get
            {
                return propagate_data.Values.ToArray<ExternalParameterSourceData>();
            }
        }


        /// <summary>
        /// Throws KeyNotFoundException for an id not in this context.
        /// </summary>
        public ExternalControllerSourceData GetController(String id)
        {
            return controller_data[id];
        }

        public ExternalControllerSourceData[] Controllers
        {
            get
            {
                return controller_data.Values.ToArray<ExternalControllerSourceData>();
            }
        }

        /// <summary>
        /// Returns the array held in the field, so changes made through it show up in this context.
        /// </summary>
        public EvaluationGroup[] EvalGroups
        {
            get
            {
                return eval_groups;
            }
        }

        /// <summary>
        /// The same list given to the constructor; buildEvaluation's check only covers nodes inside
        /// some receiver's trimmed set.
        /// </summary>
        public List<NodeParameter> EmptyParameters
        {
            get
            {
                return empty_parameters;
            }
        }

        /// <summary>
        /// The same dictionary given to the constructor; getNodes on this context reads its states.
        /// </summary>
        public Dictionary<long, NodeEvalState> NodeStates
        {
            get
            {
                return node_states;
            }
        }
    }
}
