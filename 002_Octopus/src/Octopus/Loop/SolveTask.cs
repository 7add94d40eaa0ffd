/*
 * Evaluates one contiguous range of queries against a single LightWeightDocument, so several tasks
 * can run in parallel on separate documents. The creator fills queries, _startIndex and _endIndex
 * before calling evaluate or starting evaluateHandle on a thread, and reads solved and exec_time
 * afterwards. For each query it writes the inputs into the document's propagate parameters, solves
 * the unit's nodes in execution order and copies receiver data into the query's results.
 */
using System;
using System.Diagnostics;
using System.Threading;

using Rhino;

using Octopus.Loop.threading;
using Octopus.Loop.graph;

using Grasshopper.Kernel;

namespace Octopus.Loop
{
    public class SolveTask
    {
        public IteratorDocument document;
        public LightWeightDocument lw_doc;

        public int task_id;

        public Query[] queries;

        /// <summary>
        /// 0 until evaluate finishes its range or evaluateHandle catches an error, then 1;
        /// GH_Solve.executeVector polls it from another thread.
        /// </summary>
        public int solved;
        /// <summary>
        /// Wall-clock time of the range in milliseconds.
        /// </summary>
        public long exec_time;

        /// <summary>
        /// Half-open range [_startIndex, _endIndex) of indices into queries.
        /// </summary>
        public int _startIndex;
        public int _endIndex;

        public enum TaskState { SOLVED=0, UNSOLVED=1 };

        public SolveTask(int id, IteratorDocument doc, LightWeightDocument lw_doc)
        {
            this.document = doc;
            this.task_id = id;
            this.lw_doc = lw_doc;
            this.solved = 0;
        }

        /// <summary>
        /// Thread entry point; the argument is ignored. Errors are caught so a failing range still
        /// marks itself solved, while queries after the failing one keep their previous results.
        /// </summary>
        public void evaluateHandle(object threadContext)
        {
            try
            {
                this.evaluate();
            }
            catch (Exception e)
            {
                RhinoApp.WriteLine("error executing query. " + e.Message);
                solved = 1;
            }
        }

        public void evaluate()
        {
            // A missing document returns without setting solved or exec_time.
            if (document == null || lw_doc == null)
            {
                RhinoApp.WriteLine("error executing query. Document not set.");
                return;
            }

            Stopwatch wtch = new Stopwatch();
            wtch.Start();

            for (int i = _startIndex; i < _endIndex; i++)
            {
                var query = queries[i];

                try
                {
                    EvaluationUnit query_eval_unit = query.EvalUnit;

                    // Queries whose unit has no execution context are passed over and keep their
                    // previous results.
                    if(query_eval_unit.ExecutionContext != null)
                    {
                        String[] propagates = query_eval_unit.Propagates;

                        for (int j = 0; j < propagates.Length; j++)
                        {
                            // apply in coming data
                            QueryInput incoming = query.Inputs[j];

                            // Data goes into this task's lightweight document, found by the same
                            // propagate name that execute uses on the IteratorDocument.
                            var param = lw_doc.getPropagate(propagates[j]);
                            incoming.applyData(param, true);
                        }

                        var order = query_eval_unit.ExecutionContext.ExecutionOrder;

                        for (int j = 0; j < order.Count; j++)
                        {
                            IterNode n = order[j];
                            // Nodes are looked up by Id in this task's document, and each is
                            // cleared first so data from the previous query in the range does not
                            // carry over.
                            var obj = lw_doc.getObject(n.Id);
                            obj.ClearData();
                            obj.CollectData();
                            obj.ComputeData();
                        }

                        String[] receivers = query_eval_unit.Receivers;

                        for (int j = 0; j < receivers.Length; j++)
                        {
                            // apply in coming data
                            QueryResult incoming = query.Results[j];

                            var param = lw_doc.getReceiver(receivers[j]);
                            param.ClearData();
                            param.CollectData();

                            // A copy: the next query of the range clears and refills the receiver.
                            incoming.result = (Grasshopper.Kernel.Data.IGH_Structure)Activator.CreateInstance(param.VolatileData.GetType(), param.VolatileData, true);
                        }
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }

            wtch.Stop();

            exec_time = wtch.ElapsedMilliseconds;

            // Marks the range finished after exec_time is stored.
            solved = 1;
        }
    }
}
