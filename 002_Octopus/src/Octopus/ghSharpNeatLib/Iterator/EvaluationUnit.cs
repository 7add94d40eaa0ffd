/*
 * Holds a named, colored unit made of propagate, receiver and controller identifiers, together
 * with a readiness state. When it is given an EvaluationContext, it rebuilds per-node messages
 * that list inputs without data. ExecutionContext.build takes an EvaluationContext and produces
 * two orders. The first is a topological order of nodes in the Eval state, seeded from the targets
 * of propagates and controllers. The second is a depth-first order of the DataProvider
 * predecessors met along the way. getDependents is used both while seeding and in the main loop,
 * and it fills the data-provider set as a side effect, so build must run before the orders or
 * ToString are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Octopus.ghSharpNeatLib;

using System.Drawing;
using Octopus.ghSharpNeatLib.Iterator.graph;

namespace Octopus.ghSharpNeatLib.Iterator
{
    // An evaluation unit is in charge of converting the grasshopper document into a structure suitable for neat evaluation
    public class EvaluationUnit
    {
        private string name;
        private string description;
        /// <summary>
        /// The Add methods keep these identifier lists free of duplicates, but the constructor
        /// copies its arrays as given without that check.
        /// </summary>
        private List<string> propagates;
        private List<string> receivers;
        private List<string> controllers;
        private EvaluationContext eval_ctx;
        private ExecutionContext exec_ctx;

        private Color color;
        public enum UnitState { Ready, NotReady, Warning, Error};
        /// <summary>
        /// Starts as NotReady and is only changed through the State setter; nothing in this class
        /// moves it on its own.
        /// </summary>
        private UnitState unit_state;

        /// <summary>
        /// Keyed by the Id of the node that owns an empty parameter; the whole dictionary is
        /// replaced each time EvaluationContext is set.
        /// </summary>
        private Dictionary<long, List<string>> per_node_messages;
        private RuntimeMessageContainer messages = null;

        private bool async;

        /// <summary>
        /// The arrays are copied into new lists, so later edits to the caller's arrays do not reach
        /// the unit; no evaluation context is attached yet.
        /// </summary>
        public EvaluationUnit(string name,string description,bool async, Color color, string[] props, string[] recs, string[] ctrs)
        {
            this.name = name;
            this.description = description;
            propagates = new List<string>(props);
            receivers = new List<string>(recs);
            controllers = new List<string>(ctrs);
            this.color = color;
            messages = new RuntimeMessageContainer();
            State = UnitState.NotReady;
            eval_ctx = null;
            per_node_messages = new Dictionary<long,List<string>>();
            this.async = async;
        }

        public Query fabricateQuery()
        {
            return new Query(this);
        }

        public Query fabricateVectorQuery()
        {
            return null;
        }

        /// <summary>
        /// Appends, because passing Count as the index falls into the "index &gt;= Count" branch
        /// below.
        /// </summary>
        public void AddPropagate(string propagate)
        {
            AddPropagate(propagate, propagates.Count);
        }

        /// <summary>
        /// A duplicate throws before the list changes. The index is clamped rather than rejected:
        /// with ["a","b"], index -3 puts the item at the front and index 5 appends it.
        /// </summary>
        public void AddPropagate(string propagate, int index)
        {
            if (propagates.Contains(propagate))
            {
                throw new ArgumentException("Evaluation unit already contains propagate[" + propagate + "]");
            }

            if (index < 0) 
            { 
                propagates.Insert(0, propagate); 
            }
            else
            {
                if (index >= propagates.Count)
                    propagates.Add(propagate);
                else
                    propagates.Insert(index, propagate);
            }
        }

        /// <summary>
        /// Removing a name that is not present is silently ignored.
        /// </summary>
        public void RemovePropagate(string propagate)
        {
            propagates.Remove(propagate);
        }

        public void AddReceiver(string receiver)
        {
            AddReceiver(receiver,receivers.Count);
        }

        /// <summary>
        /// Same duplicate and clamping rules as AddPropagate, applied to receivers.
        /// </summary>
        public void AddReceiver(string receiver, int index)
        {
            if (receivers.Contains(receiver))
            {
                throw new ArgumentException("Evaluation unit already contains receiver[" + receiver + "]");
            }
            if (index < 0) 
            { 
                receivers.Insert(0, receiver);
            }
            else
            {
                if (index >= receivers.Count)
                    receivers.Add(receiver);
                else
                    receivers.Insert(index, receiver);
            }
        }

        public void RemoveReceiver(string receiver)
        {
            receivers.Remove(receiver);
        }

        /// <summary>
        /// Controllers have no positional insert; they are always appended after the duplicate
        /// check.
        /// </summary>
        public void AddController(string controller)
        {
            if (controllers.Contains(controller))
            {
                throw new ArgumentException("Evaluation unit already contains controller[" + controller + "]");
            }
            controllers.Add(controller);
        }

        public void RemoveController(string controller)
        {
            controllers.Remove(controller);
        }

        public RuntimeMessageContainer Messages
        {
            get { return messages; }
            set { this.messages = value; }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        public bool Async
        {
            get
            {
                return async;
            }
        }

        /// <summary>
        /// Returns a fresh array, so changes to it do not affect the unit; use the Add and Remove
        /// methods instead.
        /// </summary>
        public string[] Propagates
        {
            get
            {
                return propagates.ToArray();
            }
        }

        public string[] Receivers
        {
            get
            {
                return receivers.ToArray();
            }
        }

        public string[] Controllers
        {
            get
            {
                return controllers.ToArray();
            }
        }

        public Color UnitColor
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }
        public UnitState State
        {
            get
            {
                return unit_state;
            }
            set{
                unit_state = value;
            }
        }

        /// <summary>
        /// Returns the live dictionary, but a reference held across a later EvaluationContext
        /// assignment becomes stale because that setter swaps in a new dictionary.
        /// </summary>
        public Dictionary<long,List<string>> NodeDebugData
        {
            get{
                return per_node_messages;
            }
        }

        public EvaluationContext EvaluationContext
        {
            get
            {
                return eval_ctx;
            }
            set
            {
                // Assigning the context always rebuilds the messages; assigning null leaves an
                // empty dictionary.
                eval_ctx = value;
                BuildPerNodeMessages(eval_ctx);
            }
        }

        private void BuildPerNodeMessages(EvaluationContext eval)
        {
            // Starts from a new dictionary, so messages from a previous context never carry over.
            per_node_messages = new Dictionary<long, List<string>>();
            if (eval == null)
                return;
            var empty_params = eval.EmptyParameters;
            for (int i = 0; i < empty_params.Count; ++i)
            {
                NodeParameter param = empty_params[i];
                List<string> messages = null;
                // TryGetValue leaves messages null when the owner has no entry yet, which triggers
                // the creation below.
                per_node_messages.TryGetValue(param.Owner.Id, out messages);
                if (messages == null)
                {
                    messages = new List<string>();
                    // An entry is created even when GHParam is null, so a node can appear with an
                    // empty message list. Two empty parameters on node 7 give one key, 7, with two
                    // messages.
                    per_node_messages.Add(param.Owner.Id,messages);
                }
                if (param.GHParam != null)
                    messages.Add("Input parameter " + param.GHParam.NickName + "(" + param.Name + ") does not contain data.");
            }
        }

        public ExecutionContext ExecutionContext
        {
            get
            {
                return exec_ctx;
            }
            set
            {
                exec_ctx = value;
            }
        }
    }

    // The execution context is in charge of generating the execution order for the tagged object
    // its starts from the given components and scheduled all the needed ones forward
    public class ExecutionContext
    {
        /// <summary>
        /// Set by build and read by getDependents, so build must assign it before any dependency
        /// counting.
        /// </summary>
        private EvaluationContext eval_context; // the evaluations context for this execution order

        /// <summary>
        /// Both lists stay null until build succeeds, and ToString dereferences them.
        /// </summary>
        private List<IterNode> data_providers_execution;
        private List<IterNode> execution;

        public ExecutionContext()
        {
        }

        public EvaluationContext EvalContext
        {
            get
            {
                return eval_context;
            }
        }

        public List<IterNode> ExecutionOrder
        {
            get
            {
                return execution;
            }
        }

        public List<IterNode> DataProviderExecutionOrder
        {
            get
            {
                return data_providers_execution;
            }
        }

        /**
         * Computes the # of predecessors of the given NODE that are ACTIVE
         * Stores in data_providers the DATA PROVIDERS
         */
        private int getDependents(IterNode n,Dictionary<long,IterNode> data_providers)
        {
            // we find all the inputs, and see that they are either coming from a controller/propagate or a data_provider
            // otherwise discard
            int pred_active_count = 0;

            // Counts the predecessors in the Eval state and records each DataProvider predecessor
            // once; predecessors in any other state are ignored. With predecessors A (Eval), B
            // (DataProvider) and C (other), the method returns 1 and adds B.
            var preds = n.getPredecessors();
            for (int i = 0; i < preds.Count; ++i)
            {
                IterNode pred = (IterNode)preds[i];
                // evaluate the state of the node
                if (eval_context.NodeStates[pred.Id] == EvaluationContext.NodeEvalState.Eval)
                {
                    pred_active_count++;
                    continue; // this predecessor has to be executed first
                }
                // as a data provider it must be sceduled before
                if (eval_context.NodeStates[pred.Id] == EvaluationContext.NodeEvalState.DataProvider && !data_providers.ContainsKey(pred.Id))
                {
                    data_providers.Add(pred.Id, pred);
                }
            }
            return pred_active_count;
        }

        /**
         * Initialized the execution context with the given eval_ctx
         */
        public void build(EvaluationContext eval)
        {
            // Assigned first because every getDependents call below reads it.
            eval_context = eval;
            
            Dictionary<long, IterNode> data_providers = new Dictionary<long, IterNode>(); // list of data providers used

            var graph = eval.Document.Graph;
            var nodes = graph.getNodes();
            // one node is sceduled the moment the its dependencies are zero
            // we start with the nodes that get executed the first
            Queue<IterNode> to_be_scheduled = new Queue<IterNode>();
            // already_scheduled stops a node targeted by several propagates or controllers from
            // being seeded twice. waiting_for holds each node's count of Eval predecessors not yet
            // emitted.
            var already_scheduled = new HashSet<long>();
            var waiting_for = new Dictionary<long, int>();

            // find initial nodes
            ExternalSourceData[] props = eval.Propagates;
            ExternalSourceData[] ctrls = eval.Controllers;

            // Propagate targets are node parameters, so the node is reached through Owner; only
            // Eval nodes are seeded, and those with no Eval predecessors are queued at once.
            foreach(ExternalSourceData prop in props)
            {
                var rec_targets = eval.Document.GetPropagate(prop.Id).Targets;
                for (int j = 0; j < rec_targets.Count; ++j)
                {
                    IterNode trg = rec_targets[j].Owner;
                    if (eval.NodeStates[trg.Id] == EvaluationContext.NodeEvalState.Eval && !already_scheduled.Contains(trg.Id))
                    {
                        int dependents = getDependents(trg, data_providers);
                        if (dependents == 0)
                        {
                            to_be_scheduled.Enqueue(trg);
                            waiting_for.Add(trg.Id, 0);
                        }
                        else
                            waiting_for.Add(trg.Id, dependents);
                        already_scheduled.Add(trg.Id);
                    }
                }
            }

            // Controller targets are document objects, so each one is mapped to its graph node
            // through InstanceGuid before the same seeding rule is applied.
            foreach (ExternalSourceData ctrl in ctrls)
            {
                var sctr_targets = eval.Document.GetController(ctrl.Id).Targets;
                for (int j = 0; j < sctr_targets.Count; ++j)
                {
                    var target = eval.Document.Graph.getNodeByData(sctr_targets[j].InstanceGuid);
                    if (eval.NodeStates[target.Id] == EvaluationContext.NodeEvalState.Eval && !already_scheduled.Contains(target.Id))
                    {
                        int dependents = getDependents(target, data_providers);
                        if (dependents == 0)
                        {
                            to_be_scheduled.Enqueue(target);
                            waiting_for.Add(target.Id, 0);
                        }
                        else
                            waiting_for.Add(target.Id, dependents);
                        already_scheduled.Add(target.Id);
                    }
                }
            }
            List<IterNode> execution_order = new List<IterNode>();

            // Each dequeued node is emitted, and the counter of each Eval successor is decreased;
            // when a counter reaches zero, that successor is queued. If X has Eval predecessors P
            // and Q, X starts at 2, drops to 1 after P and to 0 after Q, and is then queued. An
            // Eval node whose counter never reaches zero, for example one on a cycle, is never
            // added.
            while (to_be_scheduled.Count != 0)
            {
                IterNode s = to_be_scheduled.Dequeue();
                // On this path the method returns before execution and data_providers_execution
                // are assigned, while eval_context has already changed.
                if (waiting_for[s.Id] != 0)
                {
                    Rhino.RhinoApp.WriteLine("Error. Node can not be sceduled.");
                    return;
                }

                execution_order.Add(s);
                var preds = s.getPredecessors();
                var succ = s.getSuccessors();
                for (int j = 0; j < succ.Count; ++j)
                {
                    var target = graph.getNodeById(succ[j].Id);
                    if (eval.NodeStates[target.Id] == EvaluationContext.NodeEvalState.Eval) // only active nodes get executed
                    {
                        if (!waiting_for.ContainsKey(target.Id))
                        {
                            // A successor seen for the first time gets its full Eval-predecessor
                            // count, which the next line then decreases for the node just emitted.
                            waiting_for.Add(target.Id, getDependents(target, data_providers));
                        }
                        int dep = waiting_for[target.Id] - 1;
                        waiting_for[target.Id] = dep;
                        if (dep == 0)
                            to_be_scheduled.Enqueue(target);
                    }
                }
            }
            execution = execution_order;
            // With no data providers the order is an empty list rather than null, so callers can
            // iterate it safely.
            if (data_providers.Count == 0)
            {
                data_providers_execution = new List<IterNode>();
                return;
            }
            List<IterNode> datap = data_providers.Values.ToList();
            Traversal tx = new Traversal();
            // The data providers collected during counting are ordered by a depth-first traversal
            // over the whole graph.
            data_providers_execution = tx.dfs_recurse<IterNode>(datap, graph, false);
        }

        /// <summary>
        /// Lists data-provider names, then execution names, each followed by a comma; this needs
        /// build to have completed, otherwise Count is read on null.
        /// </summary>
        public override string ToString()
        {
            string res = "DataProv[";
            for (int i = 0; i < data_providers_execution.Count; ++i)
            {
                res = res + data_providers_execution[i].GHObject.Name + ",";
            }
            res = res + "]\nExec[";
            for (int i = 0; i < execution.Count; ++i)
            {
                res = res + execution[i].GHObject.Name + ",";
            }
            res = res + "]";
            return res;
        }
    }
}
