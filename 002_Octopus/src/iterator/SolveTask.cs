/*
 * Evaluates one contiguous range of a shared query array on a private lightweight document, so
 * several tasks can run in parallel. For each query it writes the inputs into that document's
 * propagate parameters, recomputes the objects of the unit's execution order, looked up by node
 * id, and stores copies of the receivers' data in the query results. When the range is done it
 * records the elapsed time and sets solved to 1, which GH_Solve.executeVector polls to know the
 * task has finished.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using iterator.graph;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace iterator
{
    public class SolveTask
    {
        public IteratorDocument document;
        public LightWeightDocument lw_doc;
        public int task_id;
        public Query[] queries;
        /// <summary>
        /// Completion flag: 0 while pending, 1 after evaluate has finished its range.
        /// </summary>
        public int solved;
        public long exec_time;
        /// <summary>
        /// Half-open range [_startIndex, _endIndex) of the queries this task handles; the ranges
        /// executeVector assigns to different tasks do not overlap.
        /// </summary>
        public int _startIndex;
        public int _endIndex;

        public SolveTask(int id, IteratorDocument doc, LightWeightDocument lw_doc)
        {
            document = doc;
            task_id = id;
            this.lw_doc = lw_doc;
            solved = 0;
        }

        /// <summary>
        /// Matches the ParameterizedThreadStart signature for starting a thread; the argument is
        /// ignored.
        /// </summary>
        public void evaluateHandle(Object threadContext)
        {
            evaluate();
        }

        public void evaluate()
        {
            // This early return leaves solved at 0.
            if ( document == null || lw_doc == null)
            {
                Rhino.RhinoApp.WriteLine("error executing query. Document not set.");
                return;
            }

            Stopwatch watch = new Stopwatch();
            watch.Start();

            for (int i = _startIndex; i < _endIndex; ++i)
            {
                Query query = queries[i];
                try
                {
                    EvaluationUnit unit = query.EvalUnit;

                    // Unlike GH_Solve.execute, this does not check the unit's state or apply
                    // controller values; only propagates are written.
                    if (unit.ExecutionContext != null)
                    {
                        #region apply data

                        string[] propagates = unit.Propagates;
                        for (int j = 0; j < propagates.Length; j++)
                        {
                            QueryInput input = query.Inputs[j];
                            IGH_Param prop = lw_doc.getPropagate(propagates[j]);
                            input.applyData(prop, true);
                        }

                        #endregion apply data
                
                        List<IterNode> order = unit.ExecutionContext.ExecutionOrder;

                        #region execute execution order
                        for (int j = 0; j < order.Count; j++)
                        {
                            // Objects come from this task's own lightweight document by node id
                            // rather than from IterNode.GHObject, so tasks do not touch each
                            // other's objects.
                            IGH_ActiveObject obj = lw_doc.getObject(order[j].Id);
                            obj.ClearData();
                            obj.CollectData();
                            obj.ComputeData();
                        }

                        #endregion execute execution order

                        #region fetch results

                        string[] receivers = unit.Receivers;
                        for (int j = 0; j < receivers.Length; j++)
                        {
                            QueryResult output = query.Results[j];
                            IGH_Param rec = lw_doc.getReceiver(receivers[j]);

                            rec.ClearData(); //clear data
                            rec.CollectData(); //pulls data from outputs of source components.

                            // A copy: the next query of the range clears and refills the receiver.
                            output.result = (IGH_Structure)Activator.CreateInstance(rec.VolatileData.GetType(), rec.VolatileData, true);
                        }

                        #endregion fetch results
                    }
                }
                catch (Exception e)
                {
                    // The error is logged so the remaining queries still run and solved is set.
                    Rhino.RhinoApp.WriteLine("error executing query: " + e.Message);
                }
            }

            watch.Stop();
            // Elapsed milliseconds for the whole range, including any queries that failed.
            exec_time = watch.ElapsedMilliseconds;
            solved = 1;
        }

        public enum TaskState
        {
            SOLVED, UNSOLVED
        }
    }
}
