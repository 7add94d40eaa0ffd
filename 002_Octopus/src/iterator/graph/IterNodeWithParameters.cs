/*
 * Wraps one Grasshopper object, either a component or a floating parameter, as a graph node, and
 * mirrors its inputs and outputs as NodeParameter arrays. The constructor classifies the object,
 * builds both parameter arrays, and then creates a NodeLayout that reads geometry from the same
 * object. The edge overrides keep the graph and Grasshopper in step: adding or removing an
 * incoming IterEdge also adds or removes the matching source link on the component input. Outside
 * code stores the evaluation state on the node, and NodeLayout and NodeParameter read it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;

namespace iterator.graph
{
  public class IterNode : Node<IterEdge>, IteratorObject
    {
        /// <summary>
        /// The wrapped Grasshopper object, fixed at construction; all layout and link operations
        /// act on it.
        /// </summary>
        private IGH_ActiveObject grasshopper_object;

        /// <summary>
        /// Evaluation state assigned from outside through EvalState; it holds the enum's default
        /// until then.
        /// </summary>
        private EvaluationContext.NodeEvalState eval_state;

        /// <summary>
        /// Set to COMPONENT or PARAM by the constructor; for any other object it keeps its default,
        /// PARAM, the first enum member.
        /// </summary>
        private NodeType type;

        /// <summary>
        /// Entry i wraps Grasshopper input i, so the array position equals each NodeParameter's
        /// Index, which edges use for lookup.
        /// </summary>
        private NodeParameter[] input_params;
        private NodeParameter[] output_params;

        private NodeLayout layout = null;

        private CodeData code;

      public IterNode(long id, IGH_ActiveObject obj)
   :base(id, obj.InstanceGuid)
      {
            grasshopper_object = obj;
            if (grasshopper_object==null)
            {
                return;
            }
            // A component gets one NodeParameter per input and per output, each created with its
            // position in the component's list.
            if (obj is GH_Component)
            {
                GH_Component comp = (GH_Component)obj;
                grasshopper_object = comp;
                type = NodeType.COMPONENT;

                input_params = new NodeParameter[comp.Params.Input.Count];
                output_params = new NodeParameter[comp.Params.Output.Count];

                for (int i = 0; i < comp.Params.Input.Count; i++)
                {
                    input_params[i] = new NodeParameter(this, i, comp.Params.Input[i], IterParameter.ParamType.Input);
                }

                for (int i = 0; i < comp.Params.Output.Count; i++)
                {
                    output_params[i] = new NodeParameter(this, i, comp.Params.Output[i], IterParameter.ParamType.Output);
                }

              
            }else
            if (obj is IGH_Param)
                {
                    /// Only consider floating params for now...
                    IGH_Param param = (IGH_Param)obj;
                    // Only floating parameters are accepted; a parameter of any other kind throws
                    // ArgumentException.
                    if (param.Kind != GH_ParamKind.floating)
                    {
                        throw new ArgumentException("Parameter is not a top level object.");
                    }

                    type = NodeType.PARAM;
                    grasshopper_object = param;

                    IGH_Attributes param_attrib = param.Attributes;
                    // Attributes that are not top level are only logged, and construction
                    // continues.
                    if (!param_attrib.IsTopLevel)
                    {
                        Rhino.RhinoApp.WriteLine("IterNode.CTOR(). Floating parameters attributes are not top level.");
                    }

                    // A floating parameter acts as its own input and output: each grip it shows
                    // gives a one-element array wrapping the same IGH_Param, and each missing grip
                    // gives an empty array. For example, a parameter with only an output grip gets
                    // InParams of length 0 and OutParams of length 1.
                    if (param_attrib.HasInputGrip)
                    {
                        input_params = new NodeParameter[1];
                        input_params[0] = new NodeParameter(this, 0, param, IterParameter.ParamType.Input);
                    }
                    else
                    {
                        input_params = new NodeParameter[0];
                    }
                    if (param_attrib.HasOutputGrip)
                    {
                        output_params = new NodeParameter[1];
                        output_params[0] = new NodeParameter(this, 0, param, IterParameter.ParamType.Output);
                    }
                    else
                    {
                        output_params = new NodeParameter[0];
                    }
                }


            // The layout is created last, after the object, type and parameters are set.
            createLayout();
    }


        /// <summary>
        /// Only component nodes are passed to the IL analyzer; for other node types the call does
        /// nothing.
        /// </summary>
        public void disassemble()
        {
            if (type == NodeType.COMPONENT)
            {
                cil.ComponentAnalyzer analyzer = new cil.ComponentAnalyzer();
                analyzer.getILCode((GH_Component)grasshopper_object);
            }
        }

        /// <summary>
        /// Lists required inputs that have no wire and no volatile data. Optional inputs are never
        /// reported, and an empty list means every required input has a source or data.
        /// </summary>
        public List<NodeParameter> getEmptyInputParameters()
        {
            List<NodeParameter> list = new List<NodeParameter>();
            for(int i=0; i < input_params.Length; i++)
            {
                NodeParameter p = input_params[i];
                if ((p.Optional == false)&&(p.GHParam.SourceCount==0)&&(p.GHParam.VolatileData.IsEmpty))
                {
                    list.Add(p);
                }
            }
            return list;
        }
        public virtual void createLayout()
        {
            layout = new NodeLayout(this);
         }


        /// <summary>
        /// Forwards to each input's getReferencedData and ignores the boolean each call returns.
        /// </summary>
        public void getReferencedData()
        {
            
            for(int i=0; i < input_params.Length; i++)
            {
                input_params[i].getReferencedData();
            }
        }

        #region overrides

        /// <summary>
        /// Records the edge, then adds the source node's output parameter at SourceParam.Index as a
        /// Grasshopper source of this node's input at TargetParam.Index, so the graph and the
        /// document stay linked. The Grasshopper side is linked only when this node wraps a
        /// component.
        /// </summary>
        public override void addInEdge(IterEdge e)
        {
            base.addInEdge(e);
            addInParamLink(e.TargetParam.Index, e.getSourceT().OutParams[e.SourceParam.Index].GHParam);
        }

        /// <summary>
        /// Mirrors addInEdge by dropping the edge and then removing the Grasshopper source link.
        /// Returns true even when the edge was not in the list.
        /// </summary>
        public override bool removeInEdge(IterEdge e)
        {
            base.removeInEdge(e);
            //link to components has to be done separately
            removeInParamLink(e.TargetParam.Index, e.getSourceT().OutParams[e.SourceParam.Index].GHParam);
            return true;
        }

        /// <summary>
        /// Outgoing edges change only the graph; the Grasshopper link is made from the target's
        /// side in addInEdge.
        /// </summary>
        public override void addOutEdge(IterEdge e)
        {
            //Don't need to do anything here...
            base.addOutEdge(e);
        }

        #endregion

        #region primitives

        /// <summary>
        /// Adds p as a recipient of output p_id; non-component objects are left unchanged.
        /// </summary>
        public void addOutParamLink(int p_id, IGH_Param p)
        {
            if (grasshopper_object is GH_Component)
            {
                ((GH_Component)grasshopper_object).Params.Output[p_id].Recipients.Add(p);
            }
        }

        /// <summary>
        /// Adds p as a source of input p_id; non-component objects are left unchanged.
        /// </summary>
        public void addInParamLink(int p_id, IGH_Param p)
        {
            if (grasshopper_object is GH_Component)
            {
                ((GH_Component)grasshopper_object).Params.Input[p_id].AddSource(p);
            }
        }

        public void removeInParamLink(int p_id, IGH_Param p)
        {
            if (grasshopper_object is GH_Component)
            {
                ((GH_Component)grasshopper_object).Params.Input[p_id].RemoveSource(p);
            }
        }

        /// <summary>
        /// Linear search by InstanceGuid that returns -1 when p is not one of this node's inputs.
        /// For a floating parameter node, the wrapped parameter itself matches at index 0.
        /// </summary>
        public int getInputParamIndex(IGH_Param p)
        {
            for(int i=0; i < input_params.Length; i++)
            {
                if (input_params[i].GHParam.InstanceGuid.Equals(p.InstanceGuid))
                {
                    return i;
                }
            }
            return -1;
        }

        public int getOutputParamIndex(IGH_Param p)
        {
            for (int i = 0; i < output_params.Length; i++)
            {
                if (output_params[i].GHParam.InstanceGuid.Equals(p.InstanceGuid))
                {
                    return i;
                }
            }
            return -1;
        }
        #endregion

        #region properties

        /// <summary>
        /// The setter ignores its value, so the wrapped object cannot be replaced after
        /// construction.
        /// </summary>
        public IGH_ActiveObject GHObject
        {
            get { return grasshopper_object; }
            set { }
        }

        public NodeParameter[] InParams
        {
            get { return input_params; }
        }

        public NodeParameter[] OutParams
        {
            get { return output_params; }
        }

        public NodeType Type
        {
            get { return type; }
        }

        public EvaluationContext.NodeEvalState EvalState
        {
            get { return eval_state; }
            set { eval_state = value; }
        }

        /// <summary>
        /// The setter casts to NodeLayout, so assigning any other IteratorObjectLayout type throws
        /// InvalidCastException.
        /// </summary>
        public iterator.aux_ctrl.IteratorObjectLayout Layout
        {
            get { return layout; }
            set { layout = (NodeLayout)value; }
        }

        #endregion

        /// <summary>
        /// The constructor assigns only PARAM and COMPONENT.
        /// </summary>
        public enum NodeType
        {
            PARAM,
            COMPONENT,
            AUX
        }

    }

}
