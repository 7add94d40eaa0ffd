/*
 * Stands in for an external parameter inside the loop graph, reusing its Grasshopper parameter,
 * type and index. It lists the node parameters it is wired to and mirrors each link in the
 * Grasshopper Sources lists. It also holds a grip point that IterSurrogateLayout sets and reads
 * when drawing wires.
 */
using System;
using System.Collections.Generic;

using System.Drawing;
using Octopus.Loop.graph;

namespace Octopus.Loop
{
    public class SurrogateParameter : IterParameter
    {
        protected PointF grip;
        protected List<NodeParameter> targets;

        protected int index;
        protected ExternalParameter parent;

        protected bool feedbacker;
        protected bool append;

        /// <summary>
        /// Index is copied once from the parent, so later changes to either side are not shared.
        /// </summary>
        public SurrogateParameter(ExternalParameter parent, bool feedback)
            : base(parent.GHParam, parent.ParameterType)
        {
            this.parent = parent;
            this.index = parent.Index;
            grip = new PointF();
            targets = new List<NodeParameter>();
            feedbacker = feedback;
        }

        /// <summary>
        /// A duplicate returns false without touching Sources. For a propagate, the node's
        /// Grasshopper parameter becomes a source of this one; for a receiver, this parameter
        /// becomes a source of the node's. Any other parameter type is only listed.
        /// </summary>
        public bool addTarget(NodeParameter param)
        {
            if (targets.Contains(param))
            {
                return false;
            }
            targets.Add(param);
            if (ParameterType == IterParameter.ParamType.Propagate)
            {
                GHParam.Sources.Add(param.GHParam);
            }
            else if (ParameterType == IterParameter.ParamType.Receiver)
            {
                param.GHParam.Sources.Add(GHParam);
            }
            return true;
        }

        /// <summary>
        /// Undoes addTarget: the Sources entry it added on either side is removed.
        /// </summary>
        public bool removeTarget(NodeParameter param)
        {
            if (!targets.Contains(param))
            {
                return false;
            }
            targets.Remove(param);
            if (ParameterType == IterParameter.ParamType.Propagate)
            {
                GHParam.Sources.Remove(param.GHParam);
            }
            else if (ParameterType == IterParameter.ParamType.Receiver)
            {
                param.GHParam.Sources.Remove(GHParam);
            }
            return true;
        }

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

        public bool Feedback
        {
            get
            {
                return feedbacker;
            }
            set
            {
                feedbacker = value;
            }
        }

        public bool AppendData
        {
            get
            {
                return append;
            }
            set
            {
                append = value;
            }
        }

        public ExternalParameter Parent
        {
            get
            {
                return parent;
            }
        }

        /// <summary>
        /// Reads the type from the base class's param field, as Name does for the name.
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

        /// <summary>
        /// The grip is a plain stored point; IterSurrogateLayout moves it whenever its pivot
        /// changes.
        /// </summary>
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
