/*
 * A plain holder that ties a Grasshopper document object to one of its parameters and that
 * parameter's index, through public mutable fields.
 */
using Grasshopper.Kernel;

namespace Octopus.ghSharpNeatLib.Iterator
{
    public class NodeParamPair
    {
        public IGH_DocumentObject obj;
        public IGH_Param param;
        public int param_index;

        public NodeParamPair(IGH_DocumentObject o, IGH_Param p, int ind)
        {
            obj = o;
            param = p;
            param_index = ind;
        }
    }
}
