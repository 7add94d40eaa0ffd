/*
 * Plain holder tying a Grasshopper document object to one of its parameters and that parameter's
 * index.
 */
using Grasshopper.Kernel;

namespace Octopus.Loop
{
    public class NodeParamPair
    {
        public IGH_DocumentObject obj;
        public IGH_Param param;
        public int param_index;

        public NodeParamPair(IGH_DocumentObject o, IGH_Param p, int ind)
        {
            this.obj = o;
            this.param = p;
            this.param_index = ind;
        }
    }
}
