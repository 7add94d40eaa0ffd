/*
 * Runs queries against prepared evaluation units of a Grasshopper graph. execute handles one query
 * on the shared IteratorDocument. It loads the query's inputs and controller values into the
 * document's propagate parameters and controllers, recomputes each node in the unit's execution
 * order and reads the receivers' data into the query results. executeVector splits an array of
 * queries into contiguous ranges and hands each range to a SolveTask with its own lightweight
 * document. It runs all tasks but one on new threads and waits until each task reports that it is
 * solved.
 */
using Grasshopper.Kernel;
using iterator.graph;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace iterator
{
    public class GH_Solve : GH_SolveBase
    {
        private IteratorDocument document;        

        public GH_Solve()
        {
        }

        #region properties

        public IteratorDocument Document
        {
            get { return document; }
            set { document = value; }
        }

        #endregion properties

        public void executeVector(Query[] queries, int num_threads)
        {
            try
            {
                // The first query's evaluation context supplies the thread documents for the whole
                // batch; an empty array throws here and the catch logs it.
                EvaluationContext eval_cntx = queries[0].EvalUnit.EvaluationContext;
                Debug.Assert(eval_cntx != null);

                if (num_threads < 1) num_threads = 1;
                int BATCH_SIZE, REMAINDER;
                // Ranges are split evenly and the first REMAINDER tasks take one extra query. For
                // example, 10 queries on 3 threads give BATCH_SIZE 3, REMAINDER 1 and the ranges
                // [0,4), [4,7), [7,10).
                BATCH_SIZE = queries.Length / num_threads;
                REMAINDER = queries.Length % num_threads;
                
                List<LightWeightDocument> resource_docs = eval_cntx.LWDocuments;
                // Per-thread documents are prepared on first use and reused by later calls while
                // the context keeps them.
                if (resource_docs == null)
                    eval_cntx.Document.PrepareThreadData(eval_cntx, num_threads);

                resource_docs = eval_cntx.LWDocuments;
                Debug.Assert(resource_docs != null);

                // Each task needs its own document, so having fewer documents than threads aborts
                // the whole batch with a message.
                if (resource_docs.Count < num_threads)
                {
                    Rhino.RhinoApp.WriteLine("Not enough resource documents prepared.");
                    return;
                }

                int start_index = 0;
                SolveTask[] tasks = new SolveTask[num_threads];

                #region setup solve task
                for (int id = 0; id < num_threads; ++id)
                {
                    SolveTask task = new SolveTask(id, document, resource_docs[id]);
                    task.queries = queries;
                    task._startIndex = start_index;
                    start_index += BATCH_SIZE;
                    if (REMAINDER > 0)
                    {
                        ++start_index;
                        --REMAINDER;
                    }
                    task._endIndex = start_index;

                    tasks[id] = task;

                    
                    // The last task runs on the calling thread instead of a new one, so the caller
                    // does useful work before it waits.
                    if (id != (num_threads - 1))
                    {
                        Thread t = new Thread(new ParameterizedThreadStart(task.evaluateHandle));
                        t.Start();
                    }
                    
                }

                tasks[num_threads - 1].evaluate();

                int solved_tasks = 0;
                // Spins without sleeping until every task has set solved to 1.
                while (true)
                {
                    solved_tasks = 0;

                    for (int id = 0; id < num_threads; id++)
                    {
                        if (tasks[id].solved == 1)
                            solved_tasks++;
                    }

                    if (solved_tasks == num_threads)
                        break;
                }

                #endregion setup solve task

                for (int i = 0; i < num_threads; i++)
                {
                    Rhino.RhinoApp.WriteLine("time[" + i + "] " + tasks[i].exec_time);
                }
            }
            catch (Exception e)
            {
                Rhino.RhinoApp.WriteLine(e.ToString());
            }
        }
        
        /// <summary>
        /// Returns without work unless document is set and the query's unit is in the SOLVED state
        /// with an execution context.
        /// </summary>
        public void execute(Query query)
        {
            try
            {
                if ( document == null )
                {
                    Rhino.RhinoApp.WriteLine("error executing query. Document not set.");
                    return;
                }

                EvaluationUnit unit = query.EvalUnit;
                if (unit.State != EvaluationUnitState.SOLVED)
                    return;

                if (unit.ExecutionContext != null)
                {
                    #region apply data

                    string[] propagates = unit.Propagates;
                    // Query inputs are matched to unit.Propagates by position, so query.Inputs[j]
                    // must correspond to the j-th propagate id; controllers follow the same rule.
                    for (int j = 0; j < propagates.Length; j++)
                    {
                        QueryInput input = query.Inputs[j];
                        ExternalParameter prop = document.GetPropagate(propagates[j]);
                        input.applyData(prop.GHParam, true);
                    }

                    string[] controllers = unit.Controllers;
                    for (int j = 0; j < controllers.Length; j++)
                    {
                        QueryInput input = query.Controllers[j];
                        IterController c = document.GetController(controllers[j]);
                        input.applyControllerData(c);
                    }

                    #endregion apply data

                    List<IterNode> order = unit.ExecutionContext.ExecutionOrder;

                    #region execute execution order
                    for (int j = 0; j < order.Count; j++)
                    {
                        IterNode node = order[j];

                        // Both sides are cleared and the phase is reset to Blank, so CollectData
                        // and ComputeData work on fresh data from upstream rather than on the
                        // previous query's values.
                        for (int n = 0; n < node.InParams.Length; n++)
                        {
                            node.InParams[n].GHParam.ClearData(); //clear data
                        }

                        for (int n = 0; n < node.OutParams.Length; n++)
                        {
                            node.OutParams[n].GHParam.ClearData(); //clear data
                        }

                        node.GHObject.Phase = GH_SolutionPhase.Blank;
                        node.GHObject.CollectData();
                        node.GHObject.ComputeData();

                        // Nodes whose Type is not COMPONENT have their input parameters cleared
                        // again after computing.
                        if (node.Type != NodeType.COMPONENT)
                        {
                            for (int n = 0; n < node.InParams.Length; n++)
                            {
                                node.InParams[n].GHParam.ClearData(); //clear data
                            }
                        }
                    }

                    #endregion execute execution order

                    #region fetch results

                    // Receivers are matched to query.Results by position; each one collects from
                    // its sources only after the whole execution order has run.
                    string[] receivers = unit.Receivers;
                    for (int j = 0; j < receivers.Length; j++)
                    {
                        QueryResult output = query.Results[j];
                        ExternalParameter rec_param = document.GetReceiver(receivers[j]);
                        IGH_Param rec = rec_param.GHParam;

                        rec.ClearData(); //clear data
                        rec.CollectData(); //pulls data from outputs of source components.

                        output.result = rec.VolatileData;
                    }

                    #endregion fetch results

                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
