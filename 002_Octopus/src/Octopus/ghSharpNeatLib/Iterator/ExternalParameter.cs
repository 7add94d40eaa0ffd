using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;

using System.Drawing;
using Octopus.ghSharpNeatLib.Iterator.graph;

namespace Octopus.ghSharpNeatLib.Iterator
{
    //ExternalParameter is initialized when we assign NodeParameters to external parameters
    //Support multichannel parameters
    public class ExternalParameter : IterParameter
    {
        private PointF grip;                            // grip of the parameter at the external side (parameter itself at internal nodes)
        private List<NodeParameter> targets; // internally we keep track of which parameters are interested in this external parameter;
        private string id;

        /// <summary>
        /// A value of -1 means single channel. The constructor does not set it, so it starts at 0.
        /// </summary>
        private int index; // which channel corresponds to this external parameter, -1:means its the only channel used
        private List<SurrogateParameter> surrogates;// parameters created by the external component to aliviate the internal design

        public ExternalParameter(string id, IGH_Param param,IterParameter.ParamType type): base(param,type)
        {
            this.id = id;
            grip = new PointF();   // by default set as it's the external parameter
            targets = new List<NodeParameter>();
            surrogates = new List<SurrogateParameter>();
        }

        /// <summary>
        /// Label that identifies uniquely this external parameter
        /// </summary>
        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        /// <summary>
        /// Connects an external parameter to an internal node parameter
        /// </summary>
        public bool AddTarget(NodeParameter param,bool updateTarget = true)
        {
            // A target already present is left as is and false is returned, so the wires are never
            // doubled.
            if (targets.Contains(param))
                return false;

            targets.Add(param);
            // Propagates feed data into the target, so the external param becomes its source;
            // receivers take data out of the target, so the wiring runs the other way.
            if (ParameterType == ParamType.Propagate)
            {
                // Passing updateTarget false records the target without touching the Grasshopper
                // wires.
                if (updateTarget)
                {
                    base.param.Recipients.Add(param.GHParam);
                    param.GHParam.Sources.Add(GHParam);
                }
            }
            else if (ParameterType == ParamType.Receiver)
            {
                if (updateTarget)
                {
                    GHParam.Sources.Add(param.GHParam);
                    param.GHParam.Recipients.Add(GHParam);
                }
            }
            return true;
        }

        public bool RemoveTarget(NodeParameter param,bool updateTarget = true)
        {
            if (!targets.Contains(param))
                return false;

            targets.Remove(param);
            // Unlike AddTarget, the external param's own side is always unwired, and updateTarget
            // only decides whether the node param's side is unwired too.
            if (ParameterType == ParamType.Propagate)
            {
                GHParam.Recipients.Remove(param.GHParam);
                if (updateTarget)
                {
                    param.GHParam.Sources.Remove(GHParam);
                }
            }
            else if (ParameterType == ParamType.Receiver)
            {
                GHParam.Sources.Remove(param.GHParam);
                if (updateTarget)
                {
                    param.GHParam.Recipients.Remove(GHParam);
                }
            }
            return true;
        }

        /// <summary>
        /// Index for multichannel params (optional)
        /// </summary>
        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
            }
        }

        /// <summary>
        /// Optionaly an external has surrogate active parameters that do internal branching
        /// This are wildly assumed to be multichnnel
        /// </summary>
        public List<SurrogateParameter> Surrogates
        {
            get
            {
                return surrogates;
            }
        }

        /// <summary>
        /// Returns the datatype of the external paramter
        /// </summary>
        public Type DataType
        {
            get
            {
                return param.Type;
            }
        }

        public List<NodeParameter> Targets
        {
            get
            {
                return targets;
            }
        }

        public override PointF GetGrip()
        {
            return grip;
        }

        public virtual void setGrip(PointF pt)
        {
            grip = pt;
        }

        public string Name
        {
            get
            {
                return param.Name;
            }
            set
            {
                param.Name = value;
            }
        }
    }
}
