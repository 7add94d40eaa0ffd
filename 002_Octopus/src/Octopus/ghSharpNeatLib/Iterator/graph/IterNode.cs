using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Octopus.ghSharpNeatLib.Iterator.cil;

namespace Octopus.ghSharpNeatLib.Iterator.graph
{
    /// <summary>
    /// Represents a top-level object either a component or a param.
    /// </summary>
    public class IterNode : Node<IterEdge>, IteratorObject
    {
        /// <summary>
        /// PARAM is set for floating parameters and COMPONENT for components; no code in this class
        /// assigns AUX, and an object that is neither keeps the default PARAM.
        /// </summary>
        public enum NodeType { PARAM, COMPONENT, AUX };

        /// <summary>
        /// Both parameter wrappers and the layout read through this field, so it must stay the same
        /// object the node was built from.
        /// </summary>
        private IGH_ActiveObject grasshopper_object; // also needed by the canvas renderer
        
        /// <summary>
        /// Evaluation state of this node
        /// </summary>
        private EvaluationContext.NodeEvalState eval_state = EvaluationContext.NodeEvalState.Eval;
        

        /// <summary>
        /// Either parameter or component
        /// </summary>
        private NodeType type;


        /// <summary>
        /// Slot arrays are indexed by the host parameter's position, so edge indices and host
        /// indices must agree.
        /// </summary>
        private NodeParameter[] input_params;
        private NodeParameter[] output_params;

        private NodeLayout layout;

        private CodeData code;

        /////// PUBLIC METHODS ///////
        
        public IterNode(long id, IGH_ActiveObject obj)
            : base(id, obj.InstanceGuid)
        {
            // The base call reads obj.InstanceGuid before this line runs, so a null obj fails
            // there and the null check below never sees it.
            this.grasshopper_object = obj;

            // With no host object the slot arrays and layout stay null, and most members of this
            // node will then fail.
            if (grasshopper_object == null) return;

            if (obj is GH_Component)
            {
                GH_Component comp = (GH_Component)obj;
                this.grasshopper_object = comp;
                this.type = NodeType.COMPONENT;

                // The arrays are sized once from the component's current slots; slots added to the
                // component later are not mirrored here.
                input_params = new NodeParameter[comp.Params.Input.Count];
                output_params = new NodeParameter[comp.Params.Output.Count];

                for (int i = 0; i < comp.Params.Input.Count; i++)
                    input_params[i] = new NodeParameter(this, i, comp.Params.Input[i], IterParameter.ParamType.Input);

                for (int i = 0; i < comp.Params.Output.Count; i++)
                    output_params[i] = new NodeParameter(this, i, comp.Params.Output[i], IterParameter.ParamType.Output);
            }
            else if (obj is IGH_Param)
            {
                IGH_Param par = (IGH_Param)obj;
                // Only floating parameters are nodes; a parameter owned by a component is reached
                // through that component's slots instead.
                if (par.Kind != GH_ParamKind.floating)
                    throw new System.ArgumentException("Parameter is not a top level object.");


                this.type = NodeType.PARAM;
                this.grasshopper_object = par;

                IGH_Attributes param_attribs = par.Attributes;
                // This is only logged and construction goes on, so a node may still be built from
                // non top-level attributes.
                if (!param_attribs.IsTopLevel)
                    Rhino.RhinoApp.WriteLine("IterNode.CTOR(). Floating parameters attributes are not top level.");


                // floating parameters has allways an input and an output grip.
                if (param_attribs.HasInputGrip) {
                    // Both the input and the output slot wrap the same host parameter at index 0,
                    // so a link to either touches the same object.
                    this.input_params = new NodeParameter[1];
                    this.input_params[0] = new NodeParameter(this, 0, par, IterParameter.ParamType.Input);
                }
                else {
                    this.input_params = new NodeParameter[0];
                }

                if (param_attribs.HasOutputGrip){
                    this.output_params = new NodeParameter[1];
                    this.output_params[0] = new NodeParameter(this, 0, par, IterParameter.ParamType.Output);
                }
                else{
                    this.output_params = new NodeParameter[0];
                }
            }

            // The layout is built last because it reads the host object's attributes through this
            // node.
            createLayout();
        }

        /// <summary>
        /// Only components are analysed; for parameters this does nothing.
        /// </summary>
        public void disassemble()
        {
            if (type == NodeType.COMPONENT)
            {
                ComponentAnalyzer ca_analyzer = new ComponentAnalyzer();
                ca_analyzer.getILCode((GH_Component)this.grasshopper_object);
            }
        }

        /// <summary>
        /// A required input counts as empty when it has no wires and no volatile data, so manually
        /// set values count as present. An empty list means every required input has something.
        /// </summary>
        public List<NodeParameter> getEmptyInputParameters() {
            List<NodeParameter> params_not_ready = new List<NodeParameter>();

            for (int i = 0; i < this.input_params.Length; i++) {
                if (!this.input_params[i].Optional &&
                    this.input_params[i].GHParam.SourceCount == 0 &&
                    this.input_params[i].GHParam.VolatileData.IsEmpty)
                {
                    params_not_ready.Add(this.input_params[i]);   
                }   
            }

            return params_not_ready;
        }

        /// <summary>
        /// Virtual so a subclass can attach a different layout; the Layout setter still casts to
        /// NodeLayout.
        /// </summary>
        public virtual void createLayout() {
            this.layout = new NodeLayout(this);
        }

        public void getReferencedData() {
            for (int i = 0; i < input_params.Length; i++)
            {
                input_params[i].getReferencedData();
            }
        }

        //////// GRAPH /////////
        public override void addInEdge(IterEdge e)
        {
                base.addInEdge(e);
                // The host link is made after the graph edge, from the source node's output slot
                // at the edge's source index. Indices out of range throw after the edge is already
                // stored.
                this.addInParamLink(e.TargetParam.Index, e.getSourceT().OutParams[e.SourceParam.Index].GHParam);
        }

        public override bool removeInEdge(IterEdge e)
        {
            base.removeInEdge(e);
            // The return value of base.removeInEdge is ignored, so true is returned and the host
            // link is removed even if the edge was not in the list.
            this.removeInParamLink(e.TargetParam.Index, e.getSourceT().OutParams[e.SourceParam.Index].GHParam);
            return true;
        }

        public override void addOutEdge(IterEdge e)
        {
            // Out edges add no host link; the host wiring is made on the target side in addInEdge.
            base.addOutEdge(e);
        }

        /// <summary>
        /// Recipients.Add changes only the output's recipient list and does not add a source on the
        /// receiving parameter.
        /// </summary>
        public void addOutParamLink(int p_id, IGH_Param p) {
            if (grasshopper_object is GH_Component)
                ((GH_Component)grasshopper_object).Params.Output[p_id].Recipients.Add(p);
        }

        /// <summary>
        /// Links into a floating parameter are not mirrored, because only components are handled
        /// here.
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
                ((GH_Component)grasshopper_object).Params.Input[p_id].RemoveSource(p);
        }

        /// <summary>
        /// Matching is by InstanceGuid, not by reference, so a copied parameter that keeps the guid
        /// still matches. Returns -1 when nothing matches.
        /// </summary>
        public int getInputParamIndex(IGH_Param p) {
            for (int i = 0; i < input_params.Length; i++) {
                if (this.input_params[i].GHParam.InstanceGuid.Equals(p.InstanceGuid)) {
                    return i;
                }                   
            }
            return -1;
        }

        public int getOutputParamIndex(IGH_Param p) {
            for (int i = 0; i < output_params.Length; i++)
            {
                if (this.output_params[i].GHParam.InstanceGuid.Equals(p.InstanceGuid))
                {
                    return i;
                }
            }
            return -1;
        }

        /////////// PROPERTIES /////////////

        public IGH_ActiveObject GHObject {
            get { return grasshopper_object; }
            // The setter does nothing; the host object is fixed at construction.
            set { ;}
        }

        public NodeParameter[] InParams
        {
            get { return input_params; }
        }

        public NodeParameter[] OutParams
        {
            get { return output_params; }
        }

        public NodeType Type {
            get { return type; }
        }

        public EvaluationContext.NodeEvalState EvalState {
            get { return eval_state; }
            set { eval_state = value; }
        }

        /// <summary>
        /// The setter throws InvalidCastException for any layout that is not a NodeLayout.
        /// </summary>
        public IteratorObjectLayout Layout { get { return layout; } set { layout = (NodeLayout)value; } }
    }

    /////////////////////////////////////////
    /////// NODE PARAMETER CLASS ////////////
    /////////////////////////////////////////

    public class NodeParameter : IterParameter
    {
        IterNode parent;
        int index;

        /// <summary>
        /// The index is the slot position in the owner's input or output array and is used by edges
        /// to find the host parameter.
        /// </summary>
        public NodeParameter(IterNode parent, int index, IGH_Param parameter, IterParameter.ParamType type) : base(parameter, type)
        {
            this.parent = parent;
            this.param = parameter;
            this.index = index;
        }


        /// <summary>
        /// The checks run from cheapest to costliest; the first one that holds decides.
        /// </summary>
        public bool isReadyForExecution() {
            // if this parameter is optional it means that it has a default
            // value that can be used when running the gh_component instance
            if (this.Optional) return true;

            // if this node has some connections it can run since the
            // incoming edges has been already evaluated.
            if (GHParam.SourceCount > 0) return true;
            

            // if this node is a data provider and it runs inreplace mode the
            // volatile data has already been assigned with its default value
            // no inputs may have been connected and the parameter can already have
            // data set manually.
            if (this.Owner.EvalState == EvaluationContext.NodeEvalState.DataProvider)
            {
                // this may contain some data at this point if this is a root in the 
                // evaluation graph.
                IGH_Structure vol_data = this.getVolatileData();
                if (vol_data != null && !vol_data.IsEmpty)
                    return true;
            }

            // this may contain some data at this point if this parameter has already been
            // used in a computation and some data is archived
            IGH_Structure per_data = this.getPersistentData();
            // A parameter with no persistent storage, or one the reflection lookup cannot reach,
            // counts as not ready.
            if (per_data == null) return false;
            return !per_data.IsEmpty;
        }


        public IGH_Structure getVolatileData() {
            return this.param.VolatileData;
        }

        /// <summary>
        /// Reads the private persistent data field by reflection, because it is not exposed
        /// publicly. Returns null when the parameter is not persistent, the type does not have
        /// exactly one generic argument, or the field is missing.
        /// </summary>
        public IGH_Structure getPersistentData()
        {
            Type persistent_param_t = null;

            if (GHParameterAnalyzer.isPersistentParam(this.GHParam, out persistent_param_t)) {
                Type[] t_args = persistent_param_t.GetGenericArguments();
                if (t_args == null || t_args.Length != 1) {
                    return null;
                }

                // GetField without DeclaredOnly also finds instance fields declared on base
                // classes; a field renamed in the library makes this return null.
                System.Reflection.FieldInfo per_data_fi = persistent_param_t.GetField("m_dataPersistent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (per_data_fi == null) return null;

                Object per_data_object = per_data_fi.GetValue(this.param);
                return (IGH_Structure)per_data_object;
            }

            return null;
        }

        /// <summary>
        /// This logs what it finds and always returns false, so callers cannot use the result.
        /// </summary>
        public bool getReferencedData()
        {
            if (this.param == null) return false;
            Rhino.RhinoApp.WriteLine("PARAM:" + this.GHParam.Name + " " + this.GHParam.GetType());

            // The first thing we do here is to check if any of the persistent data
            // for the parameter is geometry
            // setting the referencedata flag on geometry objects doesn't seem to work
            Type persistent_param_t = null;
            if (GHParameterAnalyzer.isPersistentParam(this.GHParam, out persistent_param_t))
            {
                Type[] t_args = persistent_param_t.GetGenericArguments();
                if (t_args != null && t_args.Length == 1)
                {

                    Rhino.RhinoApp.WriteLine("PER:" + t_args[0]);

                    System.Reflection.FieldInfo per_data_fi = persistent_param_t.GetField("m_dataPersistent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    // A second lookup by name over all non-public instance fields, in case
                    // GetField did not find it.
                    if (per_data_fi == null) { // try to find the field yourself

                        System.Reflection.FieldInfo[] per_data_fi_ws = persistent_param_t.GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        for (int i = 0; i < per_data_fi_ws.Length; i++)
                            if (per_data_fi_ws[i].Name.Equals("m_dataPersistent")) {
                                per_data_fi = per_data_fi_ws[i];
                                break;
                            }
                    }

                    if (per_data_fi != null)
                    {
                        Type fi_type = per_data_fi.FieldType;
                        Object per_data_object = per_data_fi.GetValue(this.param);

                        GHParameterAnalyzer.getReferencedData((IGH_Structure)per_data_object);
                    }
                }
            }


            // second we find if the parameter volatile data is referenced geometry
            IGH_Structure vol_data = this.param.VolatileData;
            // DataCount above zero means at least one branch holds items; empty branches are
            // skipped below.
            if (vol_data != null && vol_data.DataCount > 0) {

                int num_branches = vol_data.PathCount;
                for (int i = 0; i < num_branches; i++) {
                    System.Collections.IList branch_data = vol_data.get_Branch(vol_data.Paths[i]);
                    if (branch_data == null || branch_data.Count == 0) continue;

                    for (int j = 0; j < branch_data.Count; j++) {
                        Object data_el = branch_data[j];
                        if (data_el is IGH_GeometricGoo && ((IGH_GeometricGoo)data_el).IsReferencedGeometry) {
                            Rhino.RhinoApp.WriteLine("REF:" + this.GHParam.Name);
                        }
                    }
                }
            }
            return false;
        }



        /////////// PROPERTIES /////////////

        /// <summary>
        /// Returns a PointF which contains the pivot of this parameter
        /// </summary>
        /// <returns></returns>
        public override System.Drawing.PointF GetGrip()
        {
            // Attributes are created lazily because grips are needed before the parameter has been
            // placed on a canvas.
            if (this.param.Attributes == null) this.param.CreateAttributes();

            if (this.param_type == ParamType.Input)
                return this.param.Attributes.InputGrip;
            else
                return this.param.Attributes.OutputGrip;
        }

        /// <summary>
        /// Sets the geometry 'pivot' of this parameter.
        /// Is used when there is the need to rearrange the layout of the parameters.
        /// Note: the actual pivot points are calculated/updated from the top level
        /// objects during layouting procedure.
        /// </summary>
        /// <param name="pt"></param>
        public virtual void setGrip(System.Drawing.PointF pt)
        {
            if (this.param.Attributes == null) this.param.CreateAttributes();

            // The grip is a 10 by 10 box centred on pt; for example pt (100, 50) gives the bounds
            // (95, 45, 10, 10).
            this.param.Attributes.Bounds = new System.Drawing.RectangleF(pt.X - 5, pt.Y - 5, 10, 10);
        }

        public IterNode Owner {
            get { return parent; }
            set { parent = value; }
        }

        public int Index {
            get { return index; }
            set { index = value; }
        }

        public String Name
        {
            get { return this.param.Name; }
            set { this.param.Name = value; }
        }


        public Type DataType {
            get { return this.param.Type; }
        }

        public override bool Optional
        {
            get
            {
                return this.param.Optional;
            }
        }

        public override string ToString()
        {
            // This throws if the owner has no host object.
            return parent.GHObject.Name + "." + this.Name + "[" + DataType + "]";
        }
    }
}
