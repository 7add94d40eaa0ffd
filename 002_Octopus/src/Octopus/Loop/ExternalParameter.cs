/*
 * Represents a parameter outside the node graph that is linked to a set of node parameters, either
 * feeding them (Propagate) or reading from them (Receiver). AddTarget and RemoveTarget keep the
 * target list duplicate-free and, depending on the parameter type, mirror each link into the
 * Grasshopper Sources and Recipients lists of both sides so the wires point the right way. A grip
 * point, an index and a list of surrogate parameters are also stored for callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Octopus.Loop.graph;
using Grasshopper.Kernel.Special;
using System.Runtime.Serialization.Formatters.Binary;
using Octopus.Loop.ViewModel;
using Microsoft.Win32;
using Octopus.Loop.QueryStructure;

using octo_util = Octopus.Framework.Util.Util;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Rhino;
using System.Drawing;


namespace Octopus.Loop
{
    public class ExternalParameter:IterParameter
    {
        private PointF grip;

        // Params, to which this external parameter will feed
        private List<NodeParameter> targets;

        private string id;
        private int index;

        private List<SurrogateParameter> surrogates;

        public ExternalParameter(string id, IGH_Param param, IterParameter.ParamType type) :
            base(param, type)
        {
            this.id = id;
            grip = new PointF();
            targets = new List<NodeParameter>();
            surrogates = new List<SurrogateParameter>();
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Returns false and changes nothing when the target is already present. For a Propagate
        /// the external parameter becomes a source of the target; for a Receiver the target becomes
        /// a source of the external parameter. With updateTarget false, or for any other parameter
        /// type, only the internal target list changes.
        /// </summary>
        public bool AddTarget(NodeParameter param, bool updateTarget = true)
        {
            if (targets.Contains(param))
            {
                return false;
            }
            targets.Add(param);

            if (ParameterType == IterParameter.ParamType.Propagate)
            {
                if (updateTarget)
                {
                    // Have to update direction of the arrows for other parameters.
                    this.param.Recipients.Add(param.GHParam);
                    param.GHParam.Sources.Add(this.GHParam);
                }
            }
            else if (ParameterType == IterParameter.ParamType.Receiver)
            {
                if (updateTarget)
                {
                    // Have to update direction of the arrows for other parameters.
                    this.GHParam.Sources.Add(param.GHParam);
                    param.GHParam.Recipients.Add(this.GHParam);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false when the parameter is not a target. The external parameter's own Sources
        /// or Recipients entry is removed in every case; updateTarget only decides whether the
        /// target's matching entry is removed too.
        /// </summary>
        public bool RemoveTarget(NodeParameter param, bool updateTarget = true)
        {
            if (!targets.Contains(param))
            {
                return false;
            }
            targets.Remove(param);

            if (ParameterType == IterParameter.ParamType.Propagate)
            {
                this.GHParam.Recipients.Remove(param.GHParam);
                if (updateTarget)
                {
                    param.GHParam.Sources.Remove(this.GHParam);
                }
            }
            else if (ParameterType == IterParameter.ParamType.Receiver)
            {
                this.GHParam.Sources.Remove(param.GHParam);
                if (updateTarget)
                {
                    param.GHParam.Recipients.Remove(this.GHParam);
                }
            }

            return true;
        }


        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        /// <summary>
        /// Live list; callers add and remove surrogates on it directly.
        /// </summary>
        public List<SurrogateParameter> Surrogates
        {
            get { return surrogates; }
        }

        public Type DataType
        {
            get { return param.Type; }
        }

        public List<NodeParameter> Targets
        {
            get { return this.targets; }
        }

        /// <summary>
        /// The grip stays at the origin (a default PointF) until setGrip is called.
        /// </summary>
        public override PointF GetGrip()
        {
            return grip;
        }

        public virtual void setGrip(PointF pt)
        {
            grip = pt;
        }

        /// <summary>
        /// Reads and writes the wrapped Grasshopper parameter's Name, so renaming here renames that
        /// parameter.
        /// </summary>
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
