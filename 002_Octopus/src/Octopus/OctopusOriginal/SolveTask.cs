/*
 * SolveTask runs a stored range of queries against its IteratorDocument, one at a time in order,
 * and sets solved to 1 only after the whole range has completed without throwing.
 */
using Grasshopper.Kernel.Data;
using Grasshopper.GUI.Canvas;
using Octopus.OctopusOriginal.graph;

namespace Octopus.OctopusOriginal
{
    public class SolveTask
    {
        public IteratorDocument _doc;
        public int task_id;
        public Query[] _query;
        public enum TaskState
        {
            SOLVED,
            UNSOLVED
        };
        public int solved;
        public int _startIndex;
        public int _endIndex;

        public SolveTask(int id, IteratorDocument doc)
        {
            _doc = doc;
            task_id = id;
        }

        /// <summary>
        /// Has the single-object callback shape used for thread-pool work; the context is ignored,
        /// so _query, _startIndex and _endIndex must already be set before it runs.
        /// </summary>
        public void evaluateHandle(object threadContext)
        {
            evaluate();
        }

        public void evaluate(Query[] queries)
        {
            _query = queries;
            _startIndex = 0;
            _endIndex = queries.Length;
            evaluate();
        }
        public void evaluate(Query query)
        {
            _query = new Query[] { query };
            _startIndex = 0;
            _endIndex = 1;
            evaluate();
        }
        public void evaluate()
        {
            // The range is half-open: the query at _endIndex itself is not evaluated.
            for (int i = _startIndex; i < _endIndex; i++)
            {
                _doc.evaluate(_query[i]);
            }

            solved = 1;
        }

    }
}
