/*
 * Abstract base that pairs a Grasshopper parameter with the role it plays for a graph node: Input,
 * Output, Propagate or Receiver. Subclasses supply GetGrip, the canvas point where links attach.
 * Optional reads the wrapped parameter directly, so param must be set before that property is
 * used.
 */
using Grasshopper.Kernel;

namespace iterator.graph
{
    public abstract class IterParameter
    {
        /// <summary>
        /// for input/output parameters or propagate
        /// </summary>
        protected ParamType param_type;

        /// <summary>
        /// Grasshopper Param
        /// </summary>
        protected IGH_Param param;

        public enum ParamType
        {
            Input,
            Output,
            Propagate,
            Receiver
        }

        public IterParameter(IGH_Param param, ParamType type)
        {
            this.param_type = type;
            this.param = param;
        }

        #region properties

        public ParamType ParameterType
        {
            get { return param_type; }
            set { this.param_type = value; }
        }

        public IGH_Param GHParam
        {
            get { return param; }
            set { param = value; }
        }

        public virtual bool Optional
        {
            get
            {
                return param.Optional;
            }
        }

        #endregion


        /// <summary>
        /// Returns the canvas point where links to this parameter are drawn.
        /// </summary>
        public abstract System.Drawing.PointF GetGrip();
    }
}
