using Grasshopper.Kernel;
using System.Drawing;

namespace Octopus.ghSharpNeatLib.Iterator.graph
{
    /// <summary>
    /// Serves as a wrapper for GH_Param instances.
    /// Provide the definition of an input parameter, and an output parameter
    /// corresponding to the definition in the component class.
    /// A parameter is not a Node.
    /// </summary>
    public abstract class IterParameter
    {
        /// <summary>
        /// Only Input and Output are used by node slots here.
        /// </summary>
        public enum ParamType { Input, Output, Propagate, Receiver };

        protected ParamType param_type;
        protected IGH_Param param;


        public abstract PointF GetGrip();

        /// <summary>
        /// A null parameter is accepted here but breaks Optional and most callers.
        /// </summary>
        public IterParameter(IGH_Param param, ParamType type)
        {
            this.param_type = type;
            this.param = param;
        }

        public ParamType ParameterType { get { return param_type; } set { param_type = value; } }
        public IGH_Param GHParam { get { return param; } set { param = value; } }
        /// <summary>
        /// Reads the wrapped host parameter on every call, so it follows changes made on the
        /// canvas.
        /// </summary>
        public virtual bool Optional { get { return param.Optional; } }
    }
}
