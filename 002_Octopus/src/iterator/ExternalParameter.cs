/*
 * Wraps a Grasshopper parameter as a Propagate or Receiver that links to node parameters, either
 * feeding them or collecting from them. Its target list is kept alongside the Grasshopper Sources
 * and Recipients wiring, which AddTarget and RemoveTarget update on one or both sides depending on
 * the updateTarget flag. It also carries a string id, an ordering index, a grip point and a list
 * of surrogates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;

namespace iterator
{
    public class ExternalParameter : iterator.graph.IterParameter
    {
        System.Drawing.PointF grip;

        List<iterator.graph.NodeParameter> targets;
        /// <summary>
        /// Id of parameter (unique), this id is fixed (independent of connected node)
        /// </summary>
        string id;
        /// <summary>
        /// Index of this parameter in gh document (as input or output). Ensures order of parameters in all processes.
        /// </summary>
        int index;

        List<SurrogateParameter> surrogates;

        public ExternalParameter(string id, IGH_Param param, iterator.graph.IterParameter.ParamType type) 
            : base(param, type)
        {
            this.id = id;
            this.grip = new System.Drawing.PointF();

            targets = new List<iterator.graph.NodeParameter>();
            surrogates = new List<SurrogateParameter>();
        }

        public string Id { get { return this.id; } set { id = value; } }

        public bool AddTarget(iterator.graph.NodeParameter param, bool updateTarget=true)
        {
            // Adding an existing target returns false and touches no wiring. For a Propagate the
            // target becomes a recipient of this parameter and lists it as a source; a Receiver is
            // wired the opposite way. With updateTarget false, or for any other parameter type,
            // only the targets list changes.
            if (targets.Contains(param)) return false;
            
            targets.Add(param);

            // update grasshopper objects
            if (ParameterType == ParamType.Propagate)
            {
                if (updateTarget)
                {
                    this.param.Recipients.Add(param.GHParam);
                    param.GHParam.Sources.Add(this.GHParam);
                }
            }
            else if (ParameterType == ParamType.Receiver)
            {
                if (updateTarget)
                {
                    this.GHParam.Sources.Add(param.GHParam);
                    param.GHParam.Recipients.Add(this.GHParam);
                }
            }
            return true;
        }

        public bool RemoveTarget(iterator.graph.NodeParameter param, bool updateTarget = true)
        {
            if (!targets.Contains(param)) return false;
            targets.Remove(param);

            // update grassopper objects
            if (ParameterType == ParamType.Propagate)
            {
                // Unlike AddTarget, this parameter's own side of the Grasshopper link is removed
                // even when updateTarget is false; the flag only controls the target's side.
                this.GHParam.Recipients.Remove(param.GHParam);
                if (updateTarget)
                {
                    param.GHParam.Sources.Remove(this.GHParam);
                }
            }
            else if (ParameterType == ParamType.Receiver)
            {
                this.GHParam.Sources.Remove(param.GHParam);
                if (updateTarget)
                    param.GHParam.Recipients.Remove(this.GHParam);
            }

            return true;
        }

        public int Index
        {
            get { return this.index; }
            set { this.index = value; }
        }

        public List<SurrogateParameter> Surrogates { get { return surrogates; } }

        public Type DataType { get { return param.Type; } }
        public List<iterator.graph.NodeParameter> Targets { get { return targets; } }

        public override System.Drawing.PointF GetGrip()
        {
            return grip;
        }

        public virtual void setGrip(System.Drawing.PointF pt)
        {
            grip = pt;
        }

        /// <summary>
        /// Reads and writes the name on the wrapped Grasshopper parameter, so renaming here renames
        /// it there too.
        /// </summary>
        public string Name
        {
            get { return param.Name; }
            set
            {
                param.Name = value;
            }
        }
    }
}
