/*
 * Builds the order in which graph nodes run for an evaluation context, using a Kahn-style
 * topological sort over nodes marked Evaluable. Seeds are the targets of the context's propagates
 * and controllers; a seed with no Evaluable predecessors starts the queue, and other nodes wait
 * until their count of unfinished Evaluable predecessors reaches zero. DataProvider predecessors
 * met along the way are collected separately and ordered with a depth-first traversal. build must
 * run before ExecutionOrder, DataProviderExecutionOrder or ToString are used, since all three rely
 * on lists it assigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;

namespace iterator
{
    /// <summary>
    /// Execution context is class responsible tor building execution path.
    /// It builds dependency tree from current assingments.
    /// Its informations are then used during executon process.
    /// </summary>
    public class ExecutionContext
    {
        EvaluationContext eval_context;
        /// <summary>
        /// Order for the DataProvider nodes found as predecessors of scheduled nodes; empty when
        /// none were found.
        /// </summary>
        List<iterator.graph.IterNode> data_providers_execution;
        List<iterator.graph.IterNode> execution;

        public EvaluationContext EvalContext
        {
            get { return this.eval_context; }
        }

        public List<iterator.graph.IterNode> ExecutionOrder
        {
            get { return this.execution; }
        }

        public List<iterator.graph.IterNode> DataProviderExecutionOrder
        {
            get { return this.data_providers_execution; }
        }
     
        /// <summary>
        /// Get all indenpendent inputs node is depended on. 
        /// There is no cycles, so its quick.
        /// independent nodes are all nodes that does not contIn anything and all node parameters are processed (data only nodes)
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        private int getDependents(iterator.graph.IterNode n, Dictionary<long, iterator.graph.IterNode> data_providers)
        {
            int count = 0;

            // back trace it
            var preds = n.getPredecessors();
            for (int i = 0; i < preds.Count; ++i)
            {
                var node = (iterator.graph.IterNode)preds[i];

                // Only Evaluable predecessors count toward the wait; DataProvider predecessors are
                // recorded once each in data_providers instead, and nodes in any other state are
                // ignored. A node with predecessors P1 Evaluable, P2 DataProvider and P3 in
                // neither state returns 1.
                if (eval_context.NodeStates[node.Id] == iterator.EvaluationContext.NodeEvalState.Evaluable)
                {
                    count++;
                }
                else if (eval_context.NodeStates[node.Id] == iterator.EvaluationContext.NodeEvalState.DataProvider)
                {
                    if (!data_providers.ContainsKey(node.Id))
                        data_providers.Add(node.Id, node);
                }
            }

            return count;
        }

        public void build(EvaluationContext eval)
        {
            eval_context = eval;
            Dictionary<long, iterator.graph.IterNode> data_providers = new Dictionary<long, iterator.graph.IterNode>();
            var g = eval.Document.Graph;
            var nodes = g.getNodes();
            // which nodes can be excuted thanks to current dependent tree
            Queue<iterator.graph.IterNode> independent_nodes = new Queue<iterator.graph.IterNode>();
            // Guards the seed loops so a node targeted by several propagates or controllers is
            // counted and queued once; without it dependents.Add would throw on the repeated Id.
            HashSet<long> scheduled_nodes = new HashSet<long>();
            var dependents = new System.Collections.Generic.Dictionary<long, int>();

            // get all ready to evaluate nodes
            var propagate_nodes = eval.Propagates;
            var control_nodes = eval.Controllers;

            // fill all independent nodes
            for (int i = 0; i < propagate_nodes.Length; ++i)
            {
                var propagate = propagate_nodes[i];
                var targets = eval.Document.GetPropagate(propagate.Id).Targets;
                for (int j = 0; j < targets.Count; j++)
                {
                    var node = targets[j].Owner;
                    // Seeds must be Evaluable; a seed with no Evaluable predecessors can run at
                    // once, while others keep their count and are queued later when it drops to
                    // zero.
                    if (eval.NodeStates[node.Id] == iterator.EvaluationContext.NodeEvalState.Evaluable && !scheduled_nodes.Contains(node.Id))
                    {
                        int indep = getDependents(node, data_providers);
                        if (indep == 0)
                        {
                            independent_nodes.Enqueue(node);
                            dependents.Add(node.Id, 0);
                        }
                        else
                            dependents.Add(node.Id, indep);
                        scheduled_nodes.Add(node.Id);
                    }
                }
            }

            // fill all controlling nodes
            for (int i = 0; i < control_nodes.Length; ++i)
            {
                var control = control_nodes[i];
                var targets = eval.Document.GetController(control.Id).Targets;
                for (int j = 0; j < targets.Count; ++j)
                {
                    // Controller targets are Grasshopper objects, so the graph node is looked up
                    // by their InstanceGuid rather than taken from a parameter owner.
                    var snode = eval.Document.Graph.getNodeByData(targets[j].InstanceGuid);
                    if (eval.NodeStates[snode.Id] == iterator.EvaluationContext.NodeEvalState.Evaluable && !scheduled_nodes.Contains(snode.Id))
                    {
                        int indep = getDependents(snode, data_providers);
                        if (indep == 0)
                        {
                            independent_nodes.Enqueue(snode);
                            dependents.Add(snode.Id, 0);
                        }
                        else
                            dependents.Add(snode.Id, indep);

                        scheduled_nodes.Add(snode.Id);
                    }
                }
            }
            List<iterator.graph.IterNode> exec = new List<iterator.graph.IterNode>();

            while (independent_nodes.Count != 0)
            {
                var node = independent_nodes.Dequeue();

                // A dequeued node should have no remaining Evaluable predecessors; if one does,
                // build reports on the Rhino command line and returns before ExecutionOrder and
                // DataProviderExecutionOrder are assigned.
                if (dependents[node.Id] != 0)
                {
                    Rhino.RhinoApp.WriteLine("Error. Node can not be sceduled.");
                    return;
                }
                exec.Add(node);
                // find all nodes that are dependent on this node and remove dependencies
                var successors = node.getSuccessors();
                var predecesor = node.getPredecessors();
                for (int i = 0; i < successors.Count; ++i)
                {
                    var snode = g.getNodeById(successors[i].Id);

                    // Successors that are not Evaluable are not scheduled, and nothing is followed
                    // onward from them.
                    if (eval.NodeStates[snode.Id] != iterator.EvaluationContext.NodeEvalState.Evaluable)
                        continue;

                    // A successor first met here gets its full predecessor count, then this visit
                    // takes one off. For a node with Evaluable predecessors A and B, the visit
                    // from A sets 2 and lowers it to 1, the visit from B lowers it to 0 and queues
                    // it. A node whose Evaluable predecessors are not all reached never gets to
                    // zero and stays out of the order.
                    if (!dependents.ContainsKey(snode.Id))
                        dependents.Add(snode.Id, getDependents(snode, data_providers));

                    dependents[snode.Id]--;

                    // node is ready to be executed
                    if (dependents[snode.Id] == 0)
                        independent_nodes.Enqueue(snode);
                }
            }

            // remember execution order
            execution = exec;

            // sort independent data nodes
            if (data_providers.Count == 0)
            {
                this.data_providers_execution = new List<graph.IterNode>();
            }
            else
            {
                List<iterator.graph.IterNode> independent_data_nodes = data_providers.Values.ToList();
                iterator.graph.Traversal traversal = new iterator.graph.Traversal();
                // The collected data providers are handed to Traversal.dfs_recurse together with
                // the graph to produce their order.
                this.data_providers_execution = traversal.dfs_recurse(independent_data_nodes, g, false);
            }

        }

        /// <summary>
        /// Lists node names as DataProv[...] and then Exec[...] on a second line, each name
        /// followed by a comma, including the last.
        /// </summary>
        public override string ToString()
        {
            string str = "DataProv[";

            for (int i= 0; i < this.data_providers_execution.Count; ++i)
                str +=  this.data_providers_execution[i].GHObject.Name + ",";

            str += "]\nExec[";
            for (int i = 0; i < this.execution.Count; ++i)
                str += this.execution[i].GHObject.Name + ",";
            str += "]";

            return str;
        }
    }
}
