using Octopus.ghSharpNeatLib.Iterator.graph.marker;

namespace Octopus.ghSharpNeatLib.Iterator.graph
{
    // Provides naming for generic typed Graph, results in less code
    // View class Edge<TNODE, TLABEL> for further documentation
    public abstract class IEdge
    {
        /// <summary>
        /// Non-generic base so code can handle edges without knowing the node and label types.
        /// </summary>
        public abstract INode getSource();
        public abstract INode getTarget();
        public abstract bool structEqual(IEdge e);
    }
}
