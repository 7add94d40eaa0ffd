using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Loop.graph;
using Octopus.Loop.QueryStructure;
using Rhino;

namespace Octopus.Loop
{
    public class ExecutionContext
    {
        private EvaluationContext eval_context;
        private List<IterNode> data_providers_execution;
        private List<IterNode> execution;

        public ExecutionContext()
        {
        }

        public EvaluationContext EvalContext
        {
            get { return eval_context; }
        }

        public List<IterNode> ExecutionOrder
        {
            get { return execution; }
        }

        public List<IterNode> DataProviderExecutionOrder
        {
            get { return data_providers_execution; }
        }

        // Evaluate number of non data provider direct unexecuted (of motified) predecessors of node n.
        // also accumulate data providers that are predecessors of node n
        private int getDependents(IterNode n, Dictionary<long, IterNode> data_providers)
        {
            int num_deps = 0; ;

            // Determine dependents.  Dependent is a node whose either data was modified or that should be recalculated.
            // Only nodes or predecessors that are non-executed will count.
            List<INode> node_preds = n.getPredecessors();
            for (int i = 0; i < node_preds.Count; i++)
            {
                IterNode j_pred = (IterNode)node_preds[i];

                // Execute only nodes that were modified or not executed.
                if (eval_context.NodeStates[j_pred.Id] == EvaluationContext.NodeEvalState.Modified)
                {
                    num_deps = num_deps + 1;
                }
                else if (eval_context.NodeStates[j_pred.Id] == EvaluationContext.NodeEvalState.DataProvider && !data_providers.ContainsKey(j_pred.Id))
                {
                    // If node is not executed then it is data provider and this predecessor will not contribute to executable dependent count.
                    data_providers.Add(j_pred.Id, j_pred);
                }
            }

            return num_deps;
        }

        /// <summary>
        /// Builds two orders: modified nodes reached from the propagate and controller targets,
        /// sorted so that each runs after its modified predecessors, and a breadth-first order over
        /// the data providers found along the way.
        /// </summary>
        public void build(EvaluationContext eval)
        {
            eval_context = eval;
            Dictionary<long, IterNode> data_providers = new Dictionary<long, IterNode>();
            Graph<IterNode, IterEdge, double> g = eval.Document.Graph;
            List<IterNode> allnodes = g.getNodes();
            Queue<IterNode> schedule_queue = new Queue<IterNode>();
            HashSet<long> visited = new HashSet<long>();
            Dictionary<long, int> virtual_execution = new Dictionary<long, int>();

            // Iterate over propagates and along their targets.
            // Place all nodes that have no dependents left at the end of queue.
            ExternalSourceData[] pros = eval.Propagates;
            ExternalSourceData[] cons = eval.Controllers;
            for (int i = 0; i < pros.Length; i++)
            {
                ExternalSourceData pro_param = pros[i];
                List<NodeParameter> pro_targets = eval.Document.GetPropagate(pro_param.Id).Targets;

                // For each target
                for (int j = 0; j < pro_targets.Count; j++)
                {
                    IterNode j_node = pro_targets[j].Owner;

                    // If node not executed or changed, then it needs to be scheduled.
                    if (eval.NodeStates[j_node.Id] == EvaluationContext.NodeEvalState.Modified && !visited.Contains(j_node.Id))
                    {

                        // Determine dependents.  Dependent is a node whose either data was modified or that should be recalculated.
                        // Only nodes or predecessors that are non-executed will count.
                        // While we are at it accumulate data providers that are ancestors included into the execution graph
                        int num_deps = getDependents(j_node, data_providers);
                        if (num_deps == 0)
                        {
                            schedule_queue.Enqueue(j_node);
                            virtual_execution.Add(j_node.Id, 0);
                        }
                        else
                        {
                            virtual_execution.Add(j_node.Id, num_deps);
                        }

                        visited.Add(j_node.Id);
                    }
                }
            }

            for (int i = 0; i < cons.Length; i++)
            {
                ExternalSourceData pro_param = cons[i];
                List<IGH_DocumentObject> pro_targets = eval.Document.GetController(pro_param.Id).Targets;

                // For each target
                for (int j = 0; j < pro_targets.Count; j++)
                {
                    // Controller targets are document objects, not node parameters, so the graph
                    // node is looked up by the object's instance id.
                    IterNode j_node = eval.Document.Graph.getNodeByData(pro_targets[j].InstanceGuid);

                    // If node not executed or changed, then it needs to be scheduled.
                    if (eval.NodeStates[j_node.Id] == EvaluationContext.NodeEvalState.Modified && !visited.Contains(j_node.Id))
                    {
                        // Determine dependents.  Dependent is a node whose either data was modified or that should be recalculated.
                        // Only nodes or predecessors that are non-executed will count.
                        int num_deps = getDependents(j_node, data_providers);
                        if (num_deps == 0)
                        {
                            schedule_queue.Enqueue(j_node);
                            virtual_execution.Add(j_node.Id, 0);
                        }
                        else
                        {
                            virtual_execution.Add(j_node.Id, num_deps);
                        }

                        visited.Add(j_node.Id);
                    }

                }
            }
            // Topological sorting.
            List<IterNode> sorted_topo = new List<IterNode>();
            while (schedule_queue.Count != 0)
            {
                IterNode j = schedule_queue.Dequeue();
                // A node is dequeued only after its count of modified predecessors falls to zero;
                // a nonzero count here means the queue and the counts disagree, and the build
                // stops with the execution order left unset.
                if (virtual_execution[j.Id] != 0)
                {
                    RhinoApp.WriteLine("Error. Node can not be sceduled.");
                    return;
                }

                sorted_topo.Add(j);

                List<INode> j_preds = j.getPredecessors();
                List<INode> j_succ = j.getSuccessors();
                for (int l = 0; l < j_succ.Count; l++)
                {
                    INode l_node_next = j_succ[l];
                    IterNode l_node = (IterNode)g.getNodeById(l_node_next.Id);

                    // Schedule only modified nodes (i.e. execute them)
                    if (eval.NodeStates[l_node.Id] != EvaluationContext.NodeEvalState.Modified)
                    {
                        continue;
                    }

                    // A modified successor reached only through the sort was not a direct target,
                    // so its count of modified predecessors is worked out now, before the
                    // decrement for the node just taken.
                    if (!virtual_execution.ContainsKey(l_node.Id))
                    {
                        // Node must be executed but it is either data provider or unselected data provider ancestor
                        virtual_execution.Add(l_node.Id, getDependents(l_node, data_providers));
                    }

                    // Each sorted predecessor removes one pending dependency. For example, a node
                    // with two modified predecessors starts at 2, drops to 1 after the first is
                    // sorted, and is queued when the second brings it to 0.
                    int del = virtual_execution[l_node.Id] - 1;
                    virtual_execution[l_node.Id] = del;

                    if (del == 0)
                    {
                        schedule_queue.Enqueue(l_node);
                    }
                }

            }

            execution = sorted_topo;
            // With no data providers there is nothing to re-run before the execution order, so the
            // list is left empty instead of null.
            if (data_providers.Count == 0)
            {
                // Data providers are constants. Do not execute anything again.
                data_providers_execution = new List<IterNode>();
                return;
            }

            // Perform BFS traversal.
            List<IterNode> dp = data_providers.Values.ToList();
            Traversal bfs = new Traversal();
            data_providers_execution = bfs.dfs_recurse<IterNode>(dp, g, false);
        }

        /// <summary>
        /// Fails if build has not yet set both lists.
        /// </summary>
        public override string ToString()
        {
            string v = "DataProv[";
            for (int i = 0; i < data_providers_execution.Count; i++)
            {
                v = v + data_providers_execution[i].GHObject.Name + ",";
            }
            v = v + "]\nExec[";
            for (int i = 0; i < execution.Count; i++)
            {
                v = v + ((IterNode)execution[i]).GHObject.Name + ",";
            }

            v = v + "]";
            return v;
        }
    }
};
