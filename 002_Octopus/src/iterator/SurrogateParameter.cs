/*
 * Stands in for an external parameter on the iterator canvas and links it to node parameters.
 * addTarget and removeTarget keep the target list and the Grasshopper source wiring in step. For a
 * propagate, each node is a source of this parameter; for a receiver, this parameter is a source
 * of each node.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using iterator.graph;
using System.Drawing;

namespace iterator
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
        /// Index is copied from the parent once; later changes to the parent's index are not
        /// followed.
        /// </summary>
        public SurrogateParameter(ExternalParameter parent, bool feedback) :  base (parent.GHParam, parent.ParameterType) {
            this.parent = parent;
            index = parent.Index;
            grip = new PointF();
            targets = new List<NodeParameter>();
            feedbacker = feedback;
        }

        public bool addTarget(NodeParameter param) {
            // A duplicate is rejected before any wiring, so this method never adds a node as a
            // source twice; for parameter types other than propagate or receiver, only the list
            // changes.
            if (targets.Contains(param)) return false;
            targets.Add(param);
            if(ParameterType == ParamType.Propagate){
                GHParam.Sources.Add(param.GHParam);
            }else if(ParameterType == ParamType.Receiver){
                param.GHParam.Sources.Add(GHParam);
            }
            return true;
        }

        public bool removeTarget(NodeParameter param) {
            if (!targets.Contains(param)) return false;
            targets.Remove(param);
            if (ParameterType == ParamType.Propagate) {
                // This undoes addTarget, which added the node to this param's sources.
                GHParam.Sources.Remove(param.GHParam);
            } else if (ParameterType == ParamType.Receiver) {
                param.GHParam.Sources.Remove(GHParam);
            }
            return true;
        }

        public int Index {
            get { return index; }
            set { index = value; }
        }

        public Boolean Feedback {
            get { return feedbacker; }
            set { feedbacker = value; }
        }

        public Boolean AppendData {
            get { return append; }
            set { append = value; }
        }
        public ExternalParameter Parent {
            get { return parent; }
        }

        /// <summary>
        /// DataType and Name read through to the underlying parameter held by the base class, and
        /// setting Name renames that parameter.
        /// </summary>
        public Type DataType{
            get { return param.Type;}
        }

        public List<NodeParameter> Targets {
            get { return targets; }
        }

        public override PointF GetGrip() {
            return grip;
        }

        public virtual void setGrip(PointF pt) {
            grip = pt;
        }

        public String Name {
            get { return param.Name; }
            set { param.Name = value; }
        }
    }
}
