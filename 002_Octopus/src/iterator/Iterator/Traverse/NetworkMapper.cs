/*
 * Declares a mapper class whose parameterless constructor does nothing and which holds no state.
 */
using Grasshopper.Kernel;

using iterator.graph;
using iterator.graph.marker;
using iterator.aux_ctrl;
using iterator.Iterator.Traverse.Graph.assoc;

namespace iterator.Iterator.traverse
{
    public class NetworkMapper
    {
        public NetworkMapper()
        {

        }
    }
}
