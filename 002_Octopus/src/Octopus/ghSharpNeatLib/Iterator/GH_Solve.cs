/*
 * Runs prepared queries against an iterator document. execute handles one query on the shared
 * Grasshopper document: it writes the propagate inputs and controller values, then steps through
 * the unit's execution order, clearing, collecting and computing each node, and finally reads the
 * receiver data into the query results. executeVector splits an array of queries into contiguous
 * ranges over SolveTask instances, each bound to its own lightweight document. It runs all but the
 * last range on new threads and the last on the caller, then polls until every task reports
 * solved. Document must be set before either method is used.
 */
using System;
using System.Collections.Generic;

using Rhino;

namespace Octopus.ghSharpNeatLib.Iterator
{
    ///<summary>
    /// Python components put all the frosting on the user queries and prepare
    /// the data for a direct Solve executions. This means that parameter values and the
    /// execution order  is already prepared for the solving process. 
    ///</summary>
    public class GH_Solve : GH_SolveBase
    {
        /// <summary>
        /// Used by execute and handed to each SolveTask; execute logs and returns when it is null.
        /// </summary>
        private IteratorDocument document;

        public GH_Solve()
        {
        }

        public IteratorDocument Document{
            get { return document; }
            set { document = value; }
        }

        /// <summary>
        /// All queries are taken to share the evaluation context of queries[0]. An empty array
        /// throws at that index, and the exception is caught and logged below.
        /// </summary>
        public void executeVector( Query[] queries, int num_threads ){
            try
            {
                EvaluationContext context = queries[0].EvalUnit.EvaluationContext;

                if( num_threads < 1 )
                    num_threads = 1;

                // Ranges are spread so the first extra tasks get one more query each. For example,
                // 10 queries on 3 threads gives load 3 and extra 1, so the ranges are [0,4), [4,7)
                // and [7,10).
                int load = queries.Length / num_threads;
                int extra = queries.Length % num_threads;

                List<LightWeightDocument> resource_docs = context.LWDocuments;
                // Thread documents are prepared lazily when none exist; the list is read again
                // below because preparation fills context.LWDocuments.
                if( resource_docs == null )
                    context.Document.PrepareThreadData( context, num_threads );

                resource_docs = context.LWDocuments;
                // One lightweight document is needed per thread; with too few, no query runs.
                if (resource_docs.Count < num_threads)
                {
                    RhinoApp.WriteLine("Not enough resource documents prepared.");
                    return;
                }

                int start_load = 0;

                SolveTask[] tasks = new SolveTask[num_threads];

                for (int i = 0; i < num_threads; i++)
                {
                    SolveTask st = new SolveTask( i, document, resource_docs[i] );
                    st.queries = queries;

                    st._startIndex = start_load;
                    start_load += load;
                    if( extra > 0 ){
                        start_load++;
                        extra--;
                    }
                    st._endIndex = start_load;

                    tasks[i] = st;

                    // the last chunk we always calculate in the host thread
                    if (i != (num_threads-1))
                    {
                        // Each worker starts as soon as its task is set up; the last task is not
                        // started here.
                        System.Threading.Thread t = new System.Threading.Thread(st.evaluateHandle);
                        t.Start();
                    }
                    
                }

                // The host thread runs the last range synchronously while the workers run theirs.
                tasks[num_threads-1].evaluate();

                // Busy-waits, counting tasks whose solved flag is nonzero, until the count reaches
                // num_threads.
                int do_wait = 0;
                do
                {
                    do_wait = 0;

                    for( int i = 0; i < num_threads; i++ ){
                        if (tasks[i].solved != 0)
                        {
                            do_wait++;
                        }
                    }
                } while (do_wait != num_threads);

                for (int i = 0; i < num_threads; i++)
                {
                    // Logs each task's elapsed milliseconds, as measured by SolveTask.
                    RhinoApp.WriteLine("time[" + i + "] " + tasks[i].exec_time);
                }
            }
            catch (Exception e)
            {
                // Any failure in the vector run is logged, not rethrown.
                RhinoApp.WriteLine(e.ToString());
            }
        }

    	///<summary>
        /// Executes a single query on the document: injects the propagate and
        /// controller data, solves the execution order and collects the receivers.
        ///</summary>
		public void execute(Query query)
		{
            try
            {
                if( document == null ){
                    RhinoApp.WriteLine("error executing query. Document not set.");
                    return;
                }

                EvaluationUnit evalUnit = query.EvalUnit;

                // A unit that is not Ready is skipped without any message.
                if( (int)evalUnit.State != (int)EvaluationUnit.UnitState.Ready )
                    return;

                if (evalUnit.ExecutionContext != null)
                {
                    // inject propagates data
                    string[] propagates = evalUnit.Propagates;
                    // propagates[i] pairs with query.Inputs[i] by index, so the two arrays must
                    // line up.
                    for (int i = 0; i < propagates.Length; i++)
                    {
                        QueryInput queryProvider = query.Inputs[i];

                        //data[i] is a query id
                        ExternalParameter propagate =  document.GetPropagate(propagates[i]);
                        queryProvider.applyData(propagate.GHParam, true);
                    }

                    string[] controllers = evalUnit.Controllers;
                    // Controllers pair with query.Controllers[i] in the same index order.
                    for (int i = 0; i < controllers.Length; i++)
                    {
                        QueryInput queryProvider = query.Controllers[i];

                        IterController c = document.GetController(controllers[i]);
                        queryProvider.applyControllerData(c);
                    }

                    var orders = evalUnit.ExecutionContext.ExecutionOrder;
                    for (int i = 0; i < orders.Count; i++)
                    {
                        graph.IterNode curr_node = orders[i];

                        // Inputs and outputs are cleared first, so no data from the previous query
                        // is reused.
                        for (int j = 0; j < curr_node.InParams.Length; j++)
                        {
                            curr_node.InParams[j].GHParam.ClearData();
                        }

                        for (int j = 0; j < curr_node.OutParams.Length; j++)
                        {
                            curr_node.OutParams[j].GHParam.ClearData();
                        }

                        // So all the inputs that are not external or needed for Preview should be overwritten by now 
                        // solve the next component in the path of execution
                        // collect data on the inputs
                        curr_node.GHObject.Phase = Grasshopper.Kernel.GH_SolutionPhase.Blank;

                        // With the phase reset to Blank, the node pulls data from its sources and
                        // then computes its outputs.
                        curr_node.GHObject.CollectData();
                        curr_node.GHObject.ComputeData();

                        //clear propagates
                        if (curr_node.Type != graph.IterNode.NodeType.PARAM)
                        {
                            // Parameter nodes keep their collected data; for other nodes, the
                            // input data is dropped once the outputs exist.
                            for (int j = 0; j < curr_node.InParams.Length; j++)
                            {
                                curr_node.InParams[j].GHParam.ClearData();
                            }
                        }
                    }

                    //prepare receivers
                    String[] receivers = evalUnit.Receivers;
                    // receivers[i] fills query.Results[i], and each receiver is cleared and
                    // recollected so it reflects this solution.
                    for (int i = 0; i < receivers.Length; i++)
                    {
                        QueryResult result = query.Results[i];

                        ExternalParameter receiver = document.GetReceiver(receivers[i]);
                        receiver.GHParam.ClearData();

                        receiver.GHParam.CollectData();

                        result.result = receiver.GHParam.VolatileData;
                    }
                } //end of data injection && collection for query
            }
            catch (Exception e)
            {
                // Unlike executeVector, errors here reach the caller.
                throw e;
            }
		}
    }

    /// <summary>
    /// Exception that carries only a message.
    /// </summary>
    public class IteratorException : Exception{
        public IteratorException( string msg ) : base(msg){ }
    }
}
