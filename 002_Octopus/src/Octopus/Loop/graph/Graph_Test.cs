/*
 * Declares an empty class that has only a no-argument constructor.
 */
using Grasshopper.Kernel;
using Octopus.Loop.graph;
using Octopus.Loop.graph.marker;
using Rhino.Commands;
using Rhino.DocObjects;

namespace Octopus.Loop.graph
{
    public class Graph_Test
    {
        public Graph_Test()
        {
        }
    }
}
