using System;

using GH_IO.Serialization;
using Rhino;
using System.Diagnostics;

using Grasshopper.Kernel;
using Grasshopper;
using Grasshopper.Kernel.Data;

using Octopus.ghSharpNeatLib.Iterator.graph;

namespace Octopus.ghSharpNeatLib.Iterator
{
    /// <summary>
    /// Runs one contiguous slice of a shared query array on a single lightweight document. solved
    /// switches to 1 only after the whole slice has finished.
    /// </summary>
    public class SolveTask
    {
        /// <summary>
        /// TaskState
        /// </summary>
        public enum TaskState
        {
            SOLVED   = 0,
            UNSOLVED = 1
        }

        /*Fields*/
        public IteratorDocument document;
        public LightWeightDocument lw_doc;
        public int task_id;
        public Query[] queries;
        public int solved;
        public long exec_time;
        public int _startIndex;
        public int _endIndex;


        public SolveTask(int id, IteratorDocument doc, LightWeightDocument lw_doc)
        {
            document = doc;
            task_id = id;
            this.lw_doc = lw_doc;
            solved = 0;
        }

        #region Methods
        /// <summary>
        /// Matches the ParameterizedThreadStart signature so the method can be passed to a Thread.
        /// The thread context argument is ignored.
        /// </summary>
        public void evaluateHandle(object threadContext)
        {
            evaluate();
        }

        /// <summary>
        /// Executes the queries in the range [_startIndex, _endIndex)
        /// on the thread document of this task.
        /// </summary>
        public void evaluate()
        {
            // When this returns early, solved stays 0, so a caller waiting on solved would keep
            // waiting.
            if (document == null || lw_doc == null)
            {
                RhinoApp.WriteLine("error executing query. Document not set.");
                return;
            }

            // start time
            Stopwatch que_watch = new Stopwatch();
            que_watch.Start();

            /* Execute the queries*/
            for (int q_i = _startIndex; q_i < _endIndex; q_i++ )
            {
                Query query = queries[q_i];

                try
                {
                    EvaluationUnit evalUnit = query.EvalUnit;

                    if (evalUnit.ExecutionContext != null)
                    {
                        // inject propagates data
                        string[] propagates = evalUnit.Propagates;
                        for (int i = 0; i < propagates.Length; i++)
                        {
                            QueryInput queryProvider = query.Inputs[i];

                            //data[i] is a query id
                            IGH_Param propagate = lw_doc.getPropagate(propagates[i]);
                            queryProvider.applyData(propagate, true);
                        }

                        //Solve execution order nodes
                        var orders = evalUnit.ExecutionContext.ExecutionOrder;
                        for (int i = 0; i < orders.Count; i++)
                        {
                            IterNode curr_node = orders[i];
                            // Objects are looked up in this task's own document by node Id, which
                            // keeps threads from touching each other's data.
                            IGH_ActiveObject obj = lw_doc.getObject(curr_node.Id);
                            // Clearing before collecting makes each query compute from freshly
                            // injected propagate values only.
                            obj.ClearData();
                            obj.CollectData();
                            obj.ComputeData();
                        }

                        //prepare receivers
                        String[] receivers = evalUnit.Receivers;
                        for (int i = 0; i < receivers.Length; i++)
                        {
                            QueryResult result = query.Results[i];

                            IGH_Param receiver = lw_doc.getReceiver(receivers[i]);
                            receiver.ClearData();
                            receiver.CollectData();

                            // A copy: the next query of the range clears and refills the receiver.
                            result.result = (IGH_Structure)Activator.CreateInstance(receiver.VolatileData.GetType(), receiver.VolatileData, true);
                        }

                    } //end of data injection && collection for query
                }
                catch (Exception e)
                {
                    // The error is logged so the remaining queries still run and solved is set.
                    RhinoApp.WriteLine("error executing query: " + e.Message);
                }
            } // end of the NEAT::Query loop
            
            


            que_watch.Stop();
            this.exec_time = que_watch.ElapsedMilliseconds;

            // The NEAT::Query has been executed at this point
            solved = 1;
        }

        #endregion

    }
}
