/*
 * Runs iterator queries by writing each query's inputs into the propagate parameters, solving the
 * objects of its evaluation unit in execution order, and reading the receiver parameters back into
 * the query's results. execute does this for one query directly on the IteratorDocument's objects
 * and returns with a message until the Document property is set. executeVector splits an array of
 * queries into contiguous ranges and hands each range to a SolveTask working on its own
 * LightWeightDocument from the evaluation context.
 */
using System;

using System.Threading;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

using Rhino;

using Octopus.Loop.graph;

namespace Octopus.Loop
{
    public class GH_Solve : GH_SolveBase
    {
        private IteratorDocument document;

        public GH_Solve()
          : base()
        {
        }

        public IteratorDocument Document
        {
            get { return document; }
            set { document = value; }
        }

        /// <summary>
        /// All queries share the first query's evaluation context, so an empty array throws here
        /// and ends in the catch below.
        /// </summary>
        public void executeVector(Query[] queries, int num_threads)
        {
            try{
                EvaluationContext context = queries[0].EvalUnit.EvaluationContext;

                if (num_threads < 1)
                    num_threads = 1;

                // Ranges differ in size by at most one: 10 queries on 3 threads give a size of 3
                // with 1 left over, so the tasks cover [0,4), [4,7) and [7,10). Leftovers go to
                // the lowest task indices.
                int t_tasksize = queries.Length / num_threads;
                int t_left = queries.Length % num_threads;

                var lw_documents = context.LWDocuments;

                // Thread data is prepared on first use and reused afterwards; if fewer documents
                // exist than threads, nothing is solved.
                if (lw_documents == null)
                {
                    context.Document.PrepareThreadData(context, num_threads);
                }

                lw_documents = context.LWDocuments;

                if (lw_documents.Count < num_threads)
                {
                    RhinoApp.WriteLine("Not enough resource documents prepared.");
                    return;
                }

                int t_start = 0;
                SolveTask[] tasks = new SolveTask[num_threads];

                // iterate last task first on main thread and others on new threads
                for (int i = 0; i < num_threads; i++)
                {
                    var task = new SolveTask(i, this.document, lw_documents[i]);
                    task.queries = queries;
                    task._startIndex = t_start;
                    t_start += t_tasksize;
                    if (t_left != 0)
                    {
                        t_start += 1;
                        t_left -= 1;
                    }
                    task._endIndex = t_start;

                    tasks[i] = task;

                    // Every task but the last runs on its own thread; the last runs on the calling
                    // thread, which blocks until its range is done.
                    if(i != num_threads-1)
                    {
                        Thread thread = new Thread(task.evaluateHandle);
                        thread.Start();
                    }
                }

                tasks[num_threads-1].evaluate();

                // Spins until every task has set solved; evaluateHandle sets it even when a worker
                // throws, so such a worker still counts as finished.
                int solved;
                do{
                    solved = 0;

                    for(int i = 0; i < num_threads; i++)
                    {
                        if (tasks[i].solved != 0)
                            solved += 1;
                    }
                }
                while(solved != num_threads);

                for (int i = 0; i < num_threads; i++)
                {
                    RhinoApp.WriteLine("time[" + i + "] " + tasks[i].exec_time);
                }
            }
            catch(Exception e)
            {
                RhinoApp.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Units that are DIRTY or have no execution context return without touching query.Results.
        /// </summary>
        public void execute(Query query)
        {
            try
            {
                if (document == null)
                {
                    RhinoApp.WriteLine("error executing query. Document not set.");
                    return;
                }

                EvaluationUnit query_eval_unit = query.EvalUnit;

                if (query_eval_unit.State == EvaluationUnit.UnitState.DIRTY)
                    return;

                if (query_eval_unit.ExecutionContext == null)
                {
                    return;
                }

                // propagate inputs

                String[] propagates = query_eval_unit.Propagates;

                // Propagates[i] names the external parameter that takes query.Inputs[i], so Inputs
                // must hold at least as many entries in the same order; controllers below are
                // paired the same way.
                for (int i = 0; i < propagates.Length; i++)
                {
                    // apply in coming data
                    QueryInput incoming = query.Inputs[i];

                    ExternalParameter param = document.GetPropagate(propagates[i]);
                    incoming.applyData(param.GHParam, true);
                }

                String[] controllers = query_eval_unit.Controllers;

                for (int i = 0; i < controllers.Length; i++)
                {
                    QueryInput incoming = query.Controllers[i];

                    IterController con = document.GetController(controllers[i]);
                    incoming.applyControllerData(con);
                }

                var order = query_eval_unit.ExecutionContext.ExecutionOrder;

                // Each node's parameters are cleared and its phase reset to Blank before
                // CollectData and ComputeData run, so it is solved again from what earlier nodes
                // in the order produced.
                for (int i = 0; i < order.Count; i++)
                {
                    IterNode n = order[i];

                    RhinoApp.WriteLine(">> " + n.EvalState + " " + n.GHObject);

                    for (int j = 0; j < n.InParams.Length; j++)
                    {
                        n.InParams[j].GHParam.ClearData();
                    }

                    for (int j = 0; j < n.OutParams.Length; j++)
                    {
                        n.OutParams[j].GHParam.ClearData();
                    }

                    n.GHObject.Phase = GH_SolutionPhase.Blank;

                    n.GHObject.CollectData();

                    n.GHObject.ComputeData();

                    // For nodes of a defined type the inputs are cleared again after computing,
                    // leaving only their outputs holding data.
                    if (n.Type != IterNode.NodeType.UNDEFINED)
                    {
                        for (int j = 0; j < n.InParams.Length; j++)
                        {
                            n.InParams[j].GHParam.ClearData();
                        }
                    }
                }

                String[] receivers = query_eval_unit.Receivers;

                for (int i = 0; i < receivers.Length; i++)
                {
                    // apply in coming data
                    QueryResult incoming = query.Results[i];

                    ExternalParameter param = document.GetReceiver(receivers[i]);

                    // Receivers are cleared and recollected so they take the values just computed,
                    // and that data becomes the query's result.
                    param.GHParam.ClearData();
                    param.GHParam.CollectData();

                    incoming.result = param.GHParam.VolatileData;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }

    /// <summary>
    /// Exception carrying only a message.
    /// </summary>
    public class IteratorException : System.Exception
    {
      public IteratorException(string msg) : base(msg) { }
    }

    public abstract class GH_SolveBase
    {
        protected GH_SolveBase()
        {
        }
    }

}
