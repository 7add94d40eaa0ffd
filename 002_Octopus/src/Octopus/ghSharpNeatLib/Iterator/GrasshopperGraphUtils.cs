using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Octopus.ghSharpNeatLib.Iterator
{
    /// <summary>
    /// Static helpers that walk the document graph through parameter wires, keyed by InstanceGuid.
    /// </summary>
    public class GrasshopperGraphUtils
    {
        /// <summary>
        /// Returns the top-level owner of the parameter. A component's input or output maps to the
        /// component itself; a free-standing parameter maps to itself.
        /// </summary>
        public static IGH_DocumentObject getParameterParent(IGH_Param param)
        {
            return param.Attributes.GetTopLevel.DocObject;
        }

        /// <summary>
        /// Finds all objects in the network defined by the the <paramref name="input"/>
        /// and <paramref name="output"/> objects. 
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="excl_objs"></param>
        /// <param name="input"></param>
        /// <param name="output"></param>
        /// <param name="not_follow_params"></param>
        /// <returns></returns>
        public static List<IGH_DocumentObject> GetNetwork(GH_Document doc, HashSet<Guid> excl_objs, List<IGH_DocumentObject> input, List<IGH_DocumentObject> output, List<IGH_Param> not_follow_params)
        {
            // Unused here. Every lookup below goes through doc.FindObject, so objects that have
            // left the document are skipped.
            IEnumerable<IGH_DocumentObject> doc_objs = doc.Objects;

            // subset of these parameters not to follow (hashset for speed) 
            HashSet<Guid> params_not_follow = new HashSet<Guid>();
            // A component output or parameter listed here is not followed. Its owner is still
            // added to the network; only the edge stops.
            for (int i = 0; i < not_follow_params.Count; i++)
            {
                if (!params_not_follow.Contains(not_follow_params[i].InstanceGuid))
                {
                    params_not_follow.Add(not_follow_params[i].InstanceGuid);
                }
            }


            // objects in the network
            Dictionary<Guid, IGH_DocumentObject> network_objs = new Dictionary<Guid, IGH_DocumentObject>();

            // Add objects not described as the beginning of a sweep but
            // occur downstream of it, FORWARD direction first
            Dictionary<Guid, IGH_ActiveObject> input_objs = new Dictionary<Guid, IGH_ActiveObject>();
            // The forward pass keeps its own seen-set (input_objs). network_objs only gathers the
            // union of both passes.
            Queue<IGH_ActiveObject> unvisited_input_objs = new Queue<IGH_ActiveObject>();
            for (int i = 0; i < input.Count; i++)
            {
                IGH_DocumentObject obj = input[i];
                // Inputs no longer in the document, inputs in excl_objs, duplicates and inputs
                // that are not IGH_ActiveObject are dropped silently. An empty input list gives an
                // empty forward pass.
                if (doc.FindObject(obj.InstanceGuid, false) != null)
                { // not removed from doc

                    if (obj is IGH_ActiveObject &&
                        !excl_objs.Contains(obj.InstanceGuid) &&  // obj cannot be in the exlusion list, it's a volatile object
                        !input_objs.ContainsKey(obj.InstanceGuid))
                    {
                        input_objs.Add(obj.InstanceGuid, (IGH_ActiveObject)obj);
                        unvisited_input_objs.Enqueue((IGH_ActiveObject)obj);

                        if (!network_objs.ContainsKey(obj.InstanceGuid))
                        {
                            network_objs.Add(obj.InstanceGuid, (IGH_ActiveObject)obj);
                        }
                        
                    }
                }
            }

            // do a BFS until no nodes left
            while (unvisited_input_objs.Count != 0)
            {
                IGH_ActiveObject dep_obj = unvisited_input_objs.Dequeue();
                List<IGH_DocumentObject> dep_obj_children = getObjectSuccessors(dep_obj, params_not_follow);
                for (int i = 0; i < dep_obj_children.Count; i++)
                {
                    IGH_DocumentObject dep_obj_child = dep_obj_children[i];

                    // not excluded, in doc, and not previously seen
                    if (!excl_objs.Contains(dep_obj_child.InstanceGuid) &&
                        doc.FindObject(dep_obj_child.InstanceGuid, false) != null &&
                        dep_obj_child is IGH_ActiveObject &&
                        !input_objs.ContainsKey(dep_obj_child.InstanceGuid))
                    {
                        input_objs.Add(dep_obj_child.InstanceGuid, (IGH_ActiveObject)dep_obj_child);
                        unvisited_input_objs.Enqueue((IGH_ActiveObject)dep_obj_child);

                        if (!network_objs.ContainsKey(dep_obj_child.InstanceGuid))
                        {
                            network_objs.Add(dep_obj_child.InstanceGuid, (IGH_ActiveObject)dep_obj_child);
                        }

                    }
                }
            }


            // Add objects not described as the end of a problem but occur
            // upstream BACKWARDS direction 
            
            Dictionary<Guid, IGH_ActiveObject> successor_objs = new Dictionary<Guid, IGH_ActiveObject>();
            // The backward pass is seeded with everything the forward pass found, plus the
            // outputs. The result therefore also holds upstream feeders of any object downstream
            // of an input, not just objects lying between inputs and outputs.
            Queue<IGH_ActiveObject> unvisited_successor_objs = new Queue<IGH_ActiveObject>();

            // first get the objects already in the network
            foreach (IGH_DocumentObject obj in network_objs.Values)
            {
                if (!successor_objs.ContainsKey(obj.InstanceGuid))
                {
                    // This cast holds because only IGH_ActiveObject instances are ever added to
                    // network_objs.
                    successor_objs.Add(obj.InstanceGuid, (IGH_ActiveObject)obj);
                    unvisited_successor_objs.Enqueue((IGH_ActiveObject)obj);
                }
            }


            // The same filters as for inputs apply. An output already reached forward is skipped
            // here because it is already queued.
            for (int i = 0; i < output.Count; i++)
            {
                IGH_DocumentObject obj = output[i];
                if (obj is IGH_ActiveObject &&
                    doc.FindObject(obj.InstanceGuid, false) != null && // not removed from doc
                    !excl_objs.Contains(obj.InstanceGuid) && // not an exlusion/volatile object
                    !successor_objs.ContainsKey(obj.InstanceGuid))
                {
                    successor_objs.Add(obj.InstanceGuid, (IGH_ActiveObject)obj);
                    unvisited_successor_objs.Enqueue((IGH_ActiveObject)obj);

                    if (!network_objs.ContainsKey(obj.InstanceGuid))
                    {
                        network_objs.Add(obj.InstanceGuid, (IGH_ActiveObject)obj);
                    }  

                }

            }

            // complete the search
            while (unvisited_successor_objs.Count != 0)
            {
                IGH_ActiveObject ind_obj = unvisited_successor_objs.Dequeue();
                List<IGH_DocumentObject> ind_obj_ancestors = getObjectPredecessors(ind_obj, params_not_follow);
                for (int i = 0; i < ind_obj_ancestors.Count; i++)
                {
                    IGH_DocumentObject ind_obj_ancestor = ind_obj_ancestors[i];

                    // not excluded, in doc, and not previously seen
                    if (!excl_objs.Contains(ind_obj_ancestor.InstanceGuid) &&
                        doc.FindObject(ind_obj_ancestor.InstanceGuid, false) != null &&
                        ind_obj_ancestor is IGH_ActiveObject &&
                        !successor_objs.ContainsKey(ind_obj_ancestor.InstanceGuid))
                    {
                        successor_objs.Add(ind_obj_ancestor.InstanceGuid, (IGH_ActiveObject)ind_obj_ancestor);
                        unvisited_successor_objs.Enqueue((IGH_ActiveObject)ind_obj_ancestor);

                        if (!network_objs.ContainsKey(ind_obj_ancestor.InstanceGuid))
                        {
                            network_objs.Add(ind_obj_ancestor.InstanceGuid, (IGH_ActiveObject)ind_obj_ancestor);
                        }
   
                    }
                }
            }      

            // The order follows Dictionary enumeration, which is insertion order only in practice.
            // Callers should not rely on it.
            return network_objs.Values.ToList<IGH_DocumentObject>();

        }

        /// <summary>
        /// returns the IGH_Params for the <paramref name="obj"/>,
        /// if the object is a param, only returns this IGH_Param
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="side">
        /// -1 for sources, 0 for both, 1 for targets
        /// </param>
        /// <returns></returns>
        public static List<IGH_Param> getObjectsParamters(IGH_DocumentObject obj, int side)
        {
            // For a component, side -1 gives inputs, 1 gives outputs and 0 gives both. Any other
            // side value yields an empty list. A parameter is returned alone, whatever side is.
            List<IGH_Param> params_list = new List<IGH_Param>();
            if (obj is GH_Component)
            {
                GH_Component component = (GH_Component)obj;
                if (side == -1 || side == 0)
                {
                    params_list.AddRange(component.Params.Input);
                }
                if (side == 1 || side == 0)
                {
                    params_list.AddRange(component.Params.Output);
                }
            }
            else if (obj is IGH_Param) {
                IGH_Param param = (IGH_Param)obj;
                params_list.Add(param);
            
            }
            else
            {
                // Objects that are neither components nor parameters only log to the Rhino command
                // line and return an empty list.
                Rhino.RhinoApp.WriteLine(">> Invalid object specified.");
            }
            return params_list;
        }

        /// <summary>
        /// Returns the index of the inout parameter, <paramref name="p"/>,
        /// on the <paramref name="obj"/>
        /// </summary>
        /// <param name="p"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static int getInputParameterIndex(IGH_Param p, IGH_DocumentObject obj)
        {
            // Stays -1 when p is not an input of obj. A standalone parameter counts as index 0
            // only when it is p itself.
            int in_index = -1;
            if (obj is GH_Component)
            {
                GH_Component component = (GH_Component)obj;
                for (int i = 0; i < component.Params.Input.Count; i++)
                {
                    if (component.Params.Input[i].Equals(p))
                    {
                        in_index = i;
                        break;
                    }

                }
            }
            else if (obj is IGH_Param && ((IGH_Param)obj).Equals(p))
            {
                in_index = 0;
            }
            return in_index;
        }

        /// <summary>
        /// Returns the index of the output parameter, <paramref name="p"/>,
        /// on the <paramref name="obj"/>
        /// </summary>
        /// <param name="p"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static int getOutputParameterIndex(IGH_Param p, IGH_DocumentObject obj)
        {
            // Stays -1 when p is not an output of obj. A standalone parameter counts as index 0
            // only when it is p itself.
            int out_index = -1;
            if (obj is GH_Component)
            {
                GH_Component component = (GH_Component)obj;
                for (int i = 0; i < component.Params.Output.Count; i++)
                {
                    if (component.Params.Output[i].Equals(p))
                    {
                        out_index = i;
                        break;
                    }

                }
            }
            else if (obj is IGH_Param && ((IGH_Param)obj).Equals(p))
            {
                out_index = 0;
            }
            return out_index;
        }

        /// <summary>
        /// Returns a list of lists. The outer list contains a list 
        /// for each output paramater of <paramref name="obj"/>. The inner 
        /// list contains a NodeParamPair object for each IGH_Param that
        /// the output parameter connects to.
        /// </summary>
        /// <param name="obj">
        /// the IGH_DocumentObject for which to find the successors
        /// </param>
        /// <returns></returns>
        public static List<List<NodeParamPair>> getObjectSuccessorParameters(IGH_DocumentObject obj)
        {
            // A component yields one inner list per output, in output order, even when that output
            // has no recipients. A parameter yields exactly one inner list. Any other object
            // yields an empty outer list.
            List<List<NodeParamPair>> node_param_list = new List<List<NodeParamPair>>();

            if (obj is GH_Component)
            {
                GH_Component comp = (GH_Component)obj;

                for (int i = 0; i < comp.Params.Output.Count; i++)
                {
                    List<NodeParamPair> node_param_success_list = new List<NodeParamPair>();
                    node_param_list.Add(node_param_success_list);
                    IList<IGH_Param> target_params = comp.Params.Output[i].Recipients;
                    for (int j = 0; j < target_params.Count; j++)
                    {
                        // A recipient on a component resolves to that component and its input
                        // slot. A standalone recipient resolves to itself with index 0.
                        IGH_DocumentObject target_obj = getParameterParent(target_params[j]);
                        int in_index = getInputParameterIndex(target_params[j], target_obj);
                        NodeParamPair node_param_obj = new NodeParamPair(target_obj, target_params[j],
                                in_index);
                        node_param_success_list.Add(node_param_obj);
                    }
                }
            }
            else if (obj is IGH_Param)
            {
                IGH_Param param = (IGH_Param)obj;
                List<NodeParamPair> node_param_success_list = new List<NodeParamPair>();
                node_param_list.Add(node_param_success_list);
                IList<IGH_Param> target_params = param.Recipients;
                for (int i = 0; i < target_params.Count; i++)
                {
                    IGH_DocumentObject target_obj = getParameterParent(target_params[i]);
                    int in_index = getInputParameterIndex(target_params[i], target_obj);
                    NodeParamPair node_param_obj = new NodeParamPair(target_obj, target_params[i],
                        in_index);
                    node_param_success_list.Add(node_param_obj);
                }
            }
            return node_param_list;
        }

        /// <summary>
        /// Returns the list of GH_DocumentObjects that the
        /// given output parameters are connecting to, each object once.
        /// </summary>
        /// <param name="out_params">The parameters for which to find the successors.</param>
        /// <returns></returns>
        public static List<IGH_DocumentObject> getParametersSuccessors(List<ParameterWrapper> out_params)
        {
            List<IGH_DocumentObject> children_list = new List<IGH_DocumentObject>();
            // Deduplicates by owner, so two wires into the same component give one entry.
            HashSet<Guid> visited = new HashSet<Guid>();

            for (int i = 0; i < out_params.Count; i++)
            {
                IList<IGH_Param> recipients = out_params[i].Targets;
                for (int j = 0; j < recipients.Count; j++)
                {
                    IGH_DocumentObject parent = getParameterParent(recipients[j]);

                    if (!visited.Contains(parent.InstanceGuid))
                    {
                        children_list.Add(parent);
                        visited.Add(parent.InstanceGuid);
                    }
                }
            }


            return children_list;
        }

        /// <summary>
        /// Returns the list of GH_DocumentObjects that the
        /// given input parameters are connected from
        /// </summary>
        /// <param name="in_params">The parameters for which to find the predecessors.</param>
        /// <returns></returns>
        public static List<IGH_DocumentObject> getParametersPredecessors(List<ParameterWrapper> in_params)
        {
            List<IGH_DocumentObject> parent_list = new List<IGH_DocumentObject>();
            // Deduplicates by owner across all wrappers, keeping first-seen order.
            HashSet<Guid> visited = new HashSet<Guid>();


            for (int i = 0; i < in_params.Count; i++)
            {
                IList<IGH_Param> targets = in_params[i].Targets;
                for (int j = 0; j < targets.Count; j++)
                {
                    IGH_DocumentObject parent = getParameterParent(targets[j]);

                    if (!visited.Contains(parent.InstanceGuid))
                    {
                        parent_list.Add(getParameterParent(targets[j]));
                        visited.Add(parent.InstanceGuid);
                    }
                }
            }
            return parent_list;
        }


        /// <summary>
        ///  Returns the list of GH_DocumentObjects that the given object <paramref name="obj"/>
        /// is connected to outputwise. Ignores the parameters in <paramref name="ignore_params"/>.
        /// </summary>
        /// <param name="obj">
        /// The IGH_DocumentObject for which to find the successors.
        /// </param>
        /// <param name="ignore_params">
        /// Parameters that should be ignored. If the <paramref name="obj"/> happens 
        /// to be the IGH_Param that one is in the <paramref name="ignore_params"/>
        /// list then the <paramref name="obj"/> will still be considered enemes
        /// to the ignored parameters. 
        /// </param>
        /// <returns></returns>
        public static List<IGH_DocumentObject> getObjectSuccessors(IGH_DocumentObject obj,
            HashSet<Guid> ignore_params)
        {
            // Each owner appears once even when several outputs wire into it.
            List<IGH_DocumentObject> children_list = new List<IGH_DocumentObject>();
            HashSet<Guid> visited = new HashSet<Guid>();

            if (obj is GH_Component)
            {
                GH_Component comp = (GH_Component)obj;

                for (int i = 0; i < comp.Params.Output.Count; i++)
                {
                    // Only the listed outputs are skipped. The component's other outputs are still
                    // followed.
                    if (!ignore_params.Contains(comp.Params.Output[i].InstanceGuid))
                    {
                        IList<IGH_Param> recipients = comp.Params.Output[i].Recipients;
                        for (int j = 0; j < recipients.Count; j++)
                        {
                            IGH_DocumentObject parent = getParameterParent(recipients[j]);
                            if (!visited.Contains(parent.InstanceGuid))
                            {
                                children_list.Add(parent);
                                visited.Add(parent.InstanceGuid);
                            }

                        }
                    }
                }
            }
            else if (obj is IGH_Param)
            {
                IGH_Param param = (IGH_Param)obj;
                // When obj itself is an ignored parameter, the result is empty.
                if (!ignore_params.Contains(param.InstanceGuid))
                {
                    IList<IGH_Param> recipients = param.Recipients;
                    for (int i = 0; i < recipients.Count; i++)
                    {
                        IGH_DocumentObject parent = getParameterParent(recipients[i]);
                        if (!visited.Contains(parent.InstanceGuid))
                        {
                            children_list.Add(parent);
                            visited.Add(parent.InstanceGuid);
                        }

                    }


                }
            }

            return children_list;
        }

        /// <summary>
        /// Returns the list of GH_DocumentObjects that the given object <paramref name="obj"/>
        /// is connected input-wise. A param is an ancestor of <paramref name="obj"/>, it it's 
        /// outputs connect into one of the inputs of the of <paramref name="obj"/>.
        /// </summary>
        /// <param name="obj">
        /// The GH_DocumentObject for which to find the for the ancestors/predecessors.
        /// </param>
        /// <param name="ignore_params">
        /// Parameters that should be ignored. If the <paramref name="obj"/> happens 
        /// to be the IGH_Param that one is in the <paramref name="ignore_params"/>
        /// list then the <paramref name="obj"/> will still be considered enemes
        /// to the ignored parameters.
        /// </param>
        /// <returns></returns>
        public static List<IGH_DocumentObject> getObjectPredecessors(IGH_DocumentObject obj,
            HashSet<Guid> ignore_params)
        {
            // The list is named recipients but holds the input's Sources. Owners are deduplicated.
            List<IGH_DocumentObject> parent_list = new List<IGH_DocumentObject>();
            HashSet<Guid> visited = new HashSet<Guid>();

            if (obj is GH_Component)
            {
                GH_Component comp = (GH_Component)obj;

                for (int i = 0; i < comp.Params.Input.Count; i++)
                {
                    // Only the listed inputs are skipped. The component's other inputs are still
                    // read.
                    if (!ignore_params.Contains(comp.Params.Input[i].InstanceGuid))
                    {
                        IList<IGH_Param> recipients = comp.Params.Input[i].Sources;
                        for (int j = 0; j < recipients.Count; j++)
                        {
                            IGH_DocumentObject parent = getParameterParent(recipients[j]);
                            if (!visited.Contains(parent.InstanceGuid))
                            {
                                parent_list.Add(parent);
                                visited.Add(parent.InstanceGuid);
                            }

                        }
                    }
                }
            }
            else if (obj is IGH_Param)
            {
                IGH_Param param = (IGH_Param)obj;
                // When obj itself is an ignored parameter, the result is empty.
                if (!ignore_params.Contains(param.InstanceGuid))
                {
                    IList<IGH_Param> sources = param.Sources;
                    for (int i = 0; i < sources.Count; i++)
                    {
                        IGH_DocumentObject parent = getParameterParent(sources[i]);
                        if (!visited.Contains(parent.InstanceGuid))
                        {
                            parent_list.Add(parent);
                            visited.Add(parent.InstanceGuid);
                        }

                    }

                }
            }

            return parent_list;
        }
    }
}
