/*
 * Stands in for an ExternalParameter inside the iterator graph, wrapping the same Grasshopper
 * parameter and type. It keeps a list of node parameters and wires each one into Grasshopper's
 * Sources lists in a direction set by the parameter type. It also holds the grip point that
 * IterSurrogateLayout updates and uses as the start of drawn wires.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Octopus.ghSharpNeatLib.Iterator.graph;
using System.Drawing;

namespace Octopus.ghSharpNeatLib.Iterator
{
    public class SurrogateParameter : IterParameter
    {

        PointF grip;
        List<NodeParameter> targets;
        int index;
        ExternalParameter parent;
        bool feedbacker;
        bool append;

        /// <summary>
        /// The index is copied from the parent once; later changes to the parent's index are not
        /// reflected here.
        /// </summary>
        public SurrogateParameter(ExternalParameter parent, bool feedback) : base(parent.GHParam, parent.ParameterType) {
            this.parent = parent;
            index = parent.Index;
            grip = new PointF();
            targets = new List<NodeParameter>();
            feedbacker = feedback;
        }

        /// <summary>
        /// Duplicates are rejected and leave Sources untouched. For a Propagate, the target's
        /// parameter becomes a source of this parameter. For a Receiver, this parameter becomes a
        /// source of the target's parameter. Any other type only records the target.
        /// </summary>
        public bool addTarget(NodeParameter param) {
            if (targets.Contains(param)) {
                return false;
            }

            targets.Add(param);
            if (ParameterType == ParamType.Propagate) {
                GHParam.Sources.Add(param.GHParam);
            }
            else if (ParameterType == ParamType.Receiver) {
                param.GHParam.Sources.Add(GHParam);
            }
            return true;
        }

        /// <summary>
        /// Undoes addTarget: the Sources entry it made for each type is removed.
        /// </summary>
        public bool removeTarget(NodeParameter param) {
            if ( !targets.Contains(param) ) {
                return false;
            }

            targets.Remove(param);
            if (ParameterType == ParamType.Propagate) {
                GHParam.Sources.Remove(param.GHParam);
            }
            else if (ParameterType == ParamType.Receiver) {
                param.GHParam.Sources.Remove(GHParam);
            }
            return true;
        }

        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        public bool Feedback
        {
            get { return feedbacker; }
            set { feedbacker = value; }
        }

        public bool AppendData
        {
            get { return append; }
            set { append = value; }
        }

        public ExternalParameter Parent
        {
            get { return parent; }
        }

        /// <summary>
        /// Reads the type of the wrapped base-class parameter.
        /// </summary>
        public Type DataType
        {
            get { return param.Type; }
        }

        public List<NodeParameter> Targets
        {
            get { return targets; }
        }

        public override PointF GetGrip() {
            return grip;
        }

        public virtual void setGrip(PointF pt) {
            grip = pt;
        }

        /// <summary>
        /// Reads and writes the wrapped parameter's own name, so a rename also shows on that
        /// Grasshopper parameter.
        /// </summary>
        public string Name
        {
            get { return param.Name; }
            set { param.Name = value; }
        }
    }
}
