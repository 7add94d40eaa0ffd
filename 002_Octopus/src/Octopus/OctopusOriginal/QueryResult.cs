/*
 * Pairs an integer index with one result object, which is null until setResult is called and
 * replaced by each later call.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

namespace Octopus.OctopusOriginal
{
    internal class QueryResult
    {
        public int _index;
        public object _result;

        public QueryResult(int indx)
        {
            _index = indx;
        }

        public void setResult(object data)
        {
            _result = data;
        }

        public object getResult()
        {
            return _result;
        }
    }
}
