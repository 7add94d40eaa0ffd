/*
 * Base for graph parameters that pair a Grasshopper IGH_Param with a role in the graph. Both the
 * wrapped parameter and its role stay mutable through properties. Optional defaults to the wrapped
 * parameter's own flag, and each subclass decides where its grip lies on the canvas.
 */
using System;
using Grasshopper.Kernel;
using System.Drawing;


namespace Octopus.Loop.graph
{
    public abstract class IterParameter
    {
        /// <summary>
        /// Input and Output mark a node's own sides. NodeParameter.GetGrip treats every value other
        /// than Input as an output side.
        /// </summary>
        public enum ParamType {Input = 0, Output = 1, Propagate = 2, Receiver = 3}

        /// <summary>
        /// Type of the param 
        /// </summary>
        protected ParamType param_type;

        /// <summary>
        /// Reference to a param
        /// </summary>
        protected IGH_Param param;


        public IterParameter(IGH_Param param, ParamType type)
        {
            param_type = type;
            this.param = param;
        }

        public ParamType ParameterType
        {
            get
            {
                return this.param_type;
            }
            set
            {
                this.param_type = value;
            }
        }

        public IGH_Param GHParam
        {
            get
            {
                return this.param;
            }
            set
            {
                this.param = value;
            }
        }

        /// <summary>
        /// Reads straight through to the wrapped parameter, so the value changes if GHParam is
        /// reassigned.
        /// </summary>
        public virtual bool Optional
        {
            get
            {
                return param.Optional;
            }
        }

        /// <summary>
        /// Returns the canvas point where links attach to this parameter.
        /// </summary>
        public abstract PointF GetGrip();
    }
}
