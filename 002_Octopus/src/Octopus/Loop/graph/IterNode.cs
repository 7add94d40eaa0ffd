/*
 * Wraps one Grasshopper active object as a graph node and keeps Grasshopper wires in step with the
 * graph's edges. The constructor sorts the object into a component or a floating parameter, builds
 * NodeParameter arrays that mirror its inputs and outputs, and then creates its layout. Adding or
 * removing an incoming edge also adds or removes the matching source on the Grasshopper input.
 * Outgoing edges only update the graph, because Grasshopper stores a wire on its receiving side.
 * The evaluation state is set from outside and read by the layout colouring and by input readiness
 * checks.
 */
using System;
using System.Collections.Generic;

using GH_IO;
using GH_IO.Serialization;

using Grasshopper.Kernel;
using Rhino;

namespace Octopus.Loop.graph
{
    /// <summary>
    /// This is the class to encapsulate both Grasshopper Components and floating parameters
    /// It can encapsulate components, aux objects (panel, etc) and floating parameters
    /// </summary>
    public class IterNode : Node<IterEdge>, IteratorObject
    {
        /// <summary>
        /// The numeric values 0, 1 and 2 are fixed explicitly. The constructor assigns only PARAM
        /// or COMPONENT.
        /// </summary>
        public enum NodeType { PARAM = 0, COMPONENT = 1, AUX = 2} 

        /// <summary>
        /// Reference to a grasshopper object
        /// </summary>
        private IGH_ActiveObject grasshopper_object;

        /// <summary>
        /// evaluation state of this node
        /// </summary>
        private EvaluationContext.NodeEvalState eval_state;

        /// <summary>
        /// Set once by the constructor and exposed read-only through Type. disassemble switches on
        /// it.
        /// </summary>
        private NodeType type;
        

        /// <summary>
        /// Ordered like the Grasshopper object's own inputs, so entry i wraps Params.Input[i].
        /// addInParamLink relies on that when it is given TargetParam.Index.
        /// </summary>
        private NodeParameter[] input_params;
        private NodeParameter[] output_params;

        
        /// <summary>
        /// Built at the end of the constructor by createLayout. The Layout setter casts to
        /// NodeLayout, so assigning any other layout type throws InvalidCastException.
        /// </summary>
        private NodeLayout layout;

        /// <summary>
        /// The base node keeps the numeric id and uses the Grasshopper instance Guid as its data.
        /// </summary>
        public IterNode(long id, IGH_ActiveObject obj) : base(id, obj.InstanceGuid)
        {
            this.grasshopper_object = obj;

            if (this.grasshopper_object == null)
            {
                //bad
                return;
            }

            //COMPONENT TYPE
            if (obj is GH_Component)
            {
                GH_Component comp = (GH_Component)obj;
                this.grasshopper_object = comp;
                type = NodeType.COMPONENT;

                // The arrays are sized to the component's parameter counts, so a component with no
                // inputs gets an empty array rather than null.
                this.input_params = new NodeParameter[comp.Params.Input.Count];
                this.output_params = new NodeParameter[comp.Params.Output.Count];

                //create input params
                for (int i = 0; i < comp.Params.Input.Count; i++)
                {
                    // Each wrapper stores its position i, which later maps edge indices back onto
                    // Params.Input[i].
                    this.input_params[i] = new NodeParameter(this, i, comp.Params.Input[i], IterParameter.ParamType.Input); 
                }
                //create output params
                for (int i = 0; i < comp.Params.Output.Count; i++)
                {
                    this.output_params[i] = new NodeParameter(this, i, comp.Params.Output[i], IterParameter.ParamType.Output);
                }
            }
            //FLOATING PARAM TYPE
            else if (obj is IGH_Param)
            {
                IGH_Param floating_param = (IGH_Param)obj;

                // Only top-level floating parameters can become nodes. A parameter owned by a
                // component throws ArgumentException here.
                if(floating_param.Kind != GH_ParamKind.floating)
                    throw new System.ArgumentException("Parameter is not a top level object.");

                this.type = NodeType.PARAM;

                this.grasshopper_object = floating_param;

                IGH_Attributes attribs = obj.Attributes;
                // A non-top-level attribute only produces a log line, and construction continues.
                if(!attribs.IsTopLevel)
                    RhinoApp.WriteLine("IterNode.CTOR(). Floating parameters attributes are not top level.");

                //parameter attributes are not being grouped

                //check if input
                if (attribs.HasInputGrip)
                {
                    // A floating parameter has at most one grip on each side. If it has both
                    // grips, the same IGH_Param is wrapped twice, once as Input and once as
                    // Output, each at index 0.
                    this.input_params = new NodeParameter[1];
                    this.input_params[0] = new NodeParameter(this, 0, floating_param, IterParameter.ParamType.Input); 
                }
                else
                {
                    // An empty array instead of null lets callers loop over it without a null
                    // check.
                    this.input_params = new NodeParameter[0];
                }

                //check if output
                if (attribs.HasOutputGrip)
                {
                    this.output_params = new NodeParameter[1];
                    this.output_params[0] = new NodeParameter(this, 0, floating_param, IterParameter.ParamType.Output);
                }
                else
                {
                    this.output_params = new NodeParameter[0];
                }
                 

            }

            // createLayout is virtual and is called from this constructor, so a subclass override
            // runs before the subclass constructor body.
            createLayout();
        }

       
        
        
        public void disassemble()
        {
            switch (type)
            {
                case NodeType.PARAM:
                    break;

                case NodeType.COMPONENT:
                    break;

                case NodeType.AUX:
                    break;

                default: break;
            }
        }

        /// <summary>
        /// A required input counts as empty only when it has no wired sources and no volatile data.
        /// For example, a required input with no wires but a value already in its volatile data is
        /// not returned. Optional inputs are never returned.
        /// </summary>
        public List<NodeParameter> getEmptyInputParameters()
        {
            List<NodeParameter> empty = new List<NodeParameter>();

            for (int i = 0; i < input_params.Length; i++)
            {
                if (!input_params[i].Optional && input_params[i].GHParam.SourceCount == 0 &&
                    input_params[i].GHParam.VolatileData.IsEmpty)
                {
                    empty.Add(input_params[i]);
                }
            }

            return empty;
        }

        public IGH_ActiveObject GHObject
        {
            get
            {
                return grasshopper_object;
            }
            set
            {
                //do nothing...
            }
        }

        public NodeParameter[] InParams
        {
            get
            {
                return input_params;
            }

        }

        public NodeParameter[] OutParams
        {
            get
            {
                return output_params;
            }
        }

        public virtual void createLayout()
        {
            this.layout = new NodeLayout(this);
        }
        

        /// <summary>
        /// Only inputs are visited. Each NodeParameter logs its data and looks for referenced
        /// geometry.
        /// </summary>
        public void getReferencedData()
        {
            for (int i = 0; i < this.input_params.Length; i++)
            {
                this.input_params[i].getReferencedData();
            }
        }


        /// <summary>
        /// Insert an in edge coming from another node, this helps conserving the addEdge because in grasshopper
        /// links are defined from target to source, not symetrically 
        /// </summary>
        /// <param name="e"></param>
        public override void addInEdge(IterEdge e)
        {
            // The base list is updated first, and then the Grasshopper wire is made. For an edge
            // from output 2 of node A to input 0 of this node, this node's
            // Params.Input[0].AddSource receives A's OutParams[2].GHParam.
            base.addInEdge(e);

            //must create the target and source params 
            //note that this is because grasshopper links are defined from target to source, so in this version
            //of addInEdge the target is source and the source is target.
            addInParamLink(
                e.TargetParam.Index,
                e.getSourceT().OutParams[e.SourceParam.Index].GHParam);
        }

        public override bool removeInEdge(IterEdge e)
        {
            base.removeInEdge(e);

            // Undoes the pairing made in addInEdge by calling RemoveSource with the same target
            // index and source output.
            removeInParamLink(
                e.TargetParam.Index,
                e.getSourceT().OutParams[e.SourceParam.Index].GHParam);

            return true;
        }

        public override void addOutEdge(IterEdge e)
        {
            base.addOutEdge(e);

            //we don't need to create links from here because grasshopper links are defined
            //from target to source
        }

        /// <summary>
        /// Only components are linked. For a floating parameter node, the call leaves Grasshopper
        /// unchanged.
        /// </summary>
        public void addOutParamLink(int p_id, IGH_Param p)
        {
            if (grasshopper_object is GH_Component)
            {
                GH_Component comp = (GH_Component)grasshopper_object;
                comp.Params.Output[p_id].Recipients.Add(p);
            }
        }

        /// <summary>
        /// Only components are linked. For a floating parameter node, the call leaves Grasshopper
        /// unchanged.
        /// </summary>
        public void addInParamLink(int p_id, IGH_Param p)
        {
            if (grasshopper_object is GH_Component)
            {
                GH_Component comp = (GH_Component)grasshopper_object;
                comp.Params.Input[p_id].AddSource(p);
            }
        }

        /// <summary>
        /// Only components are affected. This mirrors addInParamLink.
        /// </summary>
        public void removeInParamLink(int p_id, IGH_Param p)
        {
            if (grasshopper_object is GH_Component)
            {
                GH_Component comp = (GH_Component)grasshopper_object;
                comp.Params.Input[p_id].RemoveSource(p);
            }
        }

        /// <summary>
        /// Matches by InstanceGuid, not by reference, and returns -1 when no input wraps the given
        /// parameter.
        /// </summary>
        public int getInputParamIndex(IGH_Param p)
        {
            for (int i = 0; i < input_params.Length; i++)
            {
                if (input_params[i].GHParam.InstanceGuid.Equals(p.InstanceGuid))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Matches by InstanceGuid and returns -1 when absent. For a floating parameter with both
        /// grips, both lookups return 0.
        /// </summary>
        public int getOutputParamIndex(IGH_Param p)
        {
            for (int i = 0; i < output_params.Length; i++)
            {
                if (output_params[i].GHParam.InstanceGuid.Equals(p.InstanceGuid))
                    return i;
            }

            return -1;
        }

        public NodeType Type
        {
            get
            {
                return this.type;
            }
        }

        /// <summary>
        /// Holds no logic of its own. NodeLayout picks its highlight colour from this value, and
        /// NodeParameter treats DataProvider nodes specially when checking readiness.
        /// </summary>
        public EvaluationContext.NodeEvalState EvalState
        {
            get
            {
                return this.eval_state;
            }
            set
            {
                this.eval_state = value;
            }
        }

        public IteratorObjectLayout Layout
        {
            get
            {
                return this.layout;
            }
            set
            {
                this.layout = (NodeLayout)value;
            }
        } 
    }



}
