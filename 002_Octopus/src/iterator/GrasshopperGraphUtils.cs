/*
 * Walks the wiring of a Grasshopper document. It turns parameters into the objects that own them,
 * lists the objects wired directly upstream or downstream of a component or standalone parameter,
 * and maps parameters to their positions on their owners. GetNetwork builds on the neighbour
 * queries: it runs a forward breadth-first pass from the given inputs, then a backward pass, and
 * gives the caller one deduplicated list of objects to treat as a network. Every method is static
 * and keeps no state between calls. Sets of InstanceGuid values stand in for object identity when
 * deduplicating and when skipping excluded objects or parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace iterator
{
    /// <summary>
    /// Has no fields, and every member is static.
    /// </summary>
    public class GrasshopperGraphUtils
    {

        // Finds the parent of an input parameter (connected to a component inside the network)
        public static IGH_DocumentObject getParameterParent(IGH_Param param)
        {
            // GetTopLevel gives the outermost object the attributes belong to: the component for a
            // parameter attached to a component, or the parameter itself when it sits on the
            // canvas alone.
            IGH_DocumentObject parent = param.Attributes.GetTopLevel.DocObject;

            return parent;
        }
       

        // Uses breadth-first-search to visit all nodes reachable from the inputs and all nodes leading to the outputs
        public static List<IGH_DocumentObject> GetNetwork(GH_Document doc, HashSet<Guid> excl_objs, List<IGH_DocumentObject> input, List<IGH_DocumentObject> output, List<IGH_Param> not_follow_params)
        {

            // Parameters in not_follow_params are keyed by InstanceGuid, and duplicates in the
            // list collapse to one entry. Both neighbour queries receive this set, so these
            // parameters' wires are not crossed in either pass.
            HashSet<Guid> not_follow_param_guid = new HashSet<Guid>();

            for (int i = 0; i < not_follow_params.Count; i++)
            {
                if (!not_follow_param_guid.Contains(not_follow_params[i].InstanceGuid))
                {
                    not_follow_param_guid.Add(not_follow_params[i].InstanceGuid);
                }
            }

            // network_list collects the result. visited_list marks objects already queued by the
            // forward pass, so each one is expanded at most once even when many paths or cycles
            // lead to it.
            Dictionary<Guid, IGH_DocumentObject> network_list = new Dictionary<Guid, IGH_DocumentObject>();
            Dictionary<Guid, IGH_ActiveObject> visited_list = new Dictionary<Guid, IGH_ActiveObject>();
            Queue<IGH_ActiveObject> toVisitLCC = new Queue<IGH_ActiveObject>();


            for (int i = 0; i < input.Count; i++)
            {
                IGH_DocumentObject o = input[i];
                // A seed is kept only if it is still found in the document, is an active object
                // and is not excluded; anything else is dropped without notice. An empty or fully
                // excluded input list therefore gives a forward pass that finds nothing.
                if (doc.FindObject((o.InstanceGuid), false) != null && o is IGH_ActiveObject && !excl_objs.Contains(o.InstanceGuid))
                {
                    if (!visited_list.ContainsKey(o.InstanceGuid))
                    {
                        visited_list.Add(o.InstanceGuid, (IGH_ActiveObject)o);
                        toVisitLCC.Enqueue((IGH_ActiveObject)o);
                        if (!network_list.ContainsKey(o.InstanceGuid))
                        {
                            network_list.Add(o.InstanceGuid, (IGH_ActiveObject)o);
                        }
                    }
                }
            }

            // Forward pass: objects are dequeued in first-in first-out order, and each unseen
            // downstream owner that passes the same checks as the seeds is enqueued and added to
            // the result.
            while (toVisitLCC.Count > 0)
            {
                IGH_ActiveObject cur = toVisitLCC.Dequeue();
                List<IGH_DocumentObject> successors = getObjectSuccessors(cur, not_follow_param_guid);

                for (int i = 0; i < successors.Count; i++)
                {
                    IGH_DocumentObject succ = successors[i];
                    if (!excl_objs.Contains(succ.InstanceGuid) && doc.FindObject((succ.InstanceGuid), false) != null && succ is IGH_ActiveObject)
                    {
                        if (!visited_list.ContainsKey(succ.InstanceGuid))
                        {
                            visited_list.Add(succ.InstanceGuid, (IGH_ActiveObject)succ);
                            toVisitLCC.Enqueue((IGH_ActiveObject)succ);
                            if (!network_list.ContainsKey(succ.InstanceGuid))
                            {
                                network_list.Add(succ.InstanceGuid, (IGH_ActiveObject)succ);
                            }

                        }
                    }
                }
            }



            // The backward pass keeps its own visited map, so objects already found going forward
            // are expanded a second time, now toward their sources.
            Dictionary<Guid, IGH_ActiveObject> visited_list_PCC = new Dictionary<Guid, IGH_ActiveObject>();
            Queue<IGH_ActiveObject> toVisitPCC = new Queue<IGH_ActiveObject>();

            // Every forward result seeds the backward pass, not just the outputs. Example: slider
            // A feeds component B, which feeds panel C, and slider D also feeds B. With inputs [A]
            // and no outputs, the forward pass finds A, B and C, and the backward pass from B adds
            // D, so the list holds A, B, C and D.
            foreach (IGH_ActiveObject o in network_list.Values)
            {
                if (!visited_list_PCC.ContainsKey(o.InstanceGuid))
                {
                    visited_list_PCC.Add(o.InstanceGuid, o);
                    toVisitPCC.Enqueue(o);
                }
            }


            // Outputs are filtered like inputs. They are added to the result even if the forward
            // pass never reached them, and are then walked upstream.
            for (int i = 0; i < output.Count; i++)
            {
                IGH_DocumentObject o = output[i];
                if (o is IGH_ActiveObject && doc.FindObject((o.InstanceGuid), false) != null && !excl_objs.Contains(o.InstanceGuid))
                {
                    if (!visited_list_PCC.ContainsKey(o.InstanceGuid))
                    {
                        visited_list_PCC.Add(o.InstanceGuid, (IGH_ActiveObject)o);
                        toVisitPCC.Enqueue((IGH_ActiveObject)o);
                        if (!network_list.ContainsKey(o.InstanceGuid))
                        {
                            network_list.Add(o.InstanceGuid, (IGH_ActiveObject)o);
                        }

                    }
                }
            }
            // Backward pass: the same breadth-first loop as above, following sources instead of
            // recipients. A predecessor cut off by not_follow_params or excl_objs ends the walk on
            // that branch.
            while (toVisitPCC.Count > 0)
            {
                IGH_ActiveObject cur = toVisitPCC.Dequeue();
                List<IGH_DocumentObject> predecessors = getObjectPredecessors(cur, not_follow_param_guid);

                for (int i = 0; i < predecessors.Count; i++)
                {
                    IGH_DocumentObject pred = predecessors[i];
                    if (!excl_objs.Contains(pred.InstanceGuid) && doc.FindObject((pred.InstanceGuid), false) != null && pred is IGH_ActiveObject)
                    {
                        if (!visited_list_PCC.ContainsKey(pred.InstanceGuid))
                        {
                            visited_list_PCC.Add(pred.InstanceGuid, (IGH_ActiveObject)pred);
                            toVisitPCC.Enqueue((IGH_ActiveObject)pred);
                            if (!network_list.ContainsKey(pred.InstanceGuid))
                            {
                                network_list.Add(pred.InstanceGuid, (IGH_ActiveObject)pred);
                            }

                        }
                    }
                }

            }


            // Each object appears once, because both passes add to network_list only under an
            // unseen InstanceGuid.
            return network_list.Values.ToList();
        }



        /// <summary>
        /// Returns a component's input parameters when side is 0, its output parameters when side
        /// is 1, and an empty list for any other side. A standalone parameter comes back as a
        /// one-item list of itself whatever side is. Any other object type writes a message to the
        /// Rhino command line and returns an empty list.
        /// </summary>
        public static List<IGH_Param> getObjectsParamters(IGH_DocumentObject obj, int side)
        {
            List<IGH_Param> result_params = new List<IGH_Param>();

            if (obj is GH_Component)
            {
                GH_Component comp = (GH_Component)obj;

                if (side == 0)
                {
                    result_params.AddRange(comp.Params.Input);

                }
                else if (side == 1)
                {
                    result_params.AddRange(comp.Params.Output);
                }
            }
            else if (obj is IGH_Param)
            {
                IGH_Param param = (IGH_Param)obj;
                result_params.Add(param);
            }
            else
            {
                Rhino.RhinoApp.WriteLine(">> Invalid object specified.");
            }

            return result_params;
        }


        /// <summary>
        /// Returns the position of p among a component's inputs, compared with Equals, or 0 when
        /// obj is a standalone parameter equal to p. It returns -1 when p is not found or obj is
        /// neither kind. Example: a component with inputs X, Y and Z gives 2 for Z.
        /// </summary>
        public static int getInputParameterIndex(IGH_Param p, IGH_DocumentObject obj)
        {
            int input_parameter = -1;

            if (obj is GH_Component)
            {
                GH_Component comp = (GH_Component)obj;

                for (int i = 0; i < comp.Params.Input.Count; i++)
                {
                    if (comp.Params.Input[i].Equals(p))
                    {
                        input_parameter = i;
                        break;
                    }
                }

            }
            else if (obj is IGH_Param)
            {
                if ((((IGH_Param)obj).Equals(p)))
                {
                    input_parameter = 0;
                }
            }
            return input_parameter;
        }

        /// <summary>
        /// Mirrors getInputParameterIndex over a component's outputs: the position of p among them,
        /// 0 for a standalone parameter equal to p, and -1 otherwise.
        /// </summary>
        public static int getOutputParameterIndex(IGH_Param p, IGH_DocumentObject obj)
        {
            int output_parameter = -1;

            if (obj is GH_Component)
            {
                GH_Component comp = (GH_Component)obj;

                for (int i = 0; i < comp.Params.Output.Count; i++)
                {
                    if (comp.Params.Output[i].Equals(p))
                    {
                        output_parameter = i;
                        break;
                    }
                }

            }
            else if (obj is IGH_Param)
            {
                if ((((IGH_Param)obj).Equals(p)))
                {
                    output_parameter = 0;
                }
            }
            return output_parameter;
        }


        /// <summary>
        /// Builds one inner list per component output, at the same index as that output, so an
        /// output with no wires still gets an empty list and positions stay aligned. Each entry
        /// pairs the owner of a receiving parameter with that parameter and its input index on the
        /// owner. A standalone parameter yields a single inner list, and other object types yield
        /// an empty outer list.
        /// </summary>
        public static List<List<NodeParamPair>> getObjectSuccessorParameters(IGH_DocumentObject obj)
        {
            List<List<NodeParamPair>> result_params = new List<List<NodeParamPair>>();

            if (obj is GH_Component)
            {
                GH_Component comp = (GH_Component)obj;

                for (int i = 0; i < comp.Params.Output.Count; i++)
                {
                    List<NodeParamPair> param_list = new List<NodeParamPair>();
                    result_params.Add(param_list);

                    IList<IGH_Param> recipients = comp.Params.Output[i].Recipients;

                    for (int j = 0; j < recipients.Count; j++)
                    {
                        IGH_DocumentObject parent = getParameterParent(recipients[j]);
                        // When the receiving parameter sits alone, its owner is itself, so the
                        // index found here is 0.
                        int index = getInputParameterIndex(recipients[j], parent);
                        NodeParamPair p = new NodeParamPair(parent, recipients[j], index);
                        param_list.Add(p);
                    }
                }
            }
            else if (obj is IGH_Param)
            {
                IGH_Param input_param = (IGH_Param)obj;

                List<NodeParamPair> param_list = new List<NodeParamPair>();
                result_params.Add(param_list);

                IList<IGH_Param> recipients = input_param.Recipients;

                for (int i = 0; i < recipients.Count; i++)
                {
                    IGH_DocumentObject parent = getParameterParent(recipients[i]);
                    int index = getInputParameterIndex(recipients[i], parent);
                    NodeParamPair p = new NodeParamPair(parent, recipients[i], index);
                    param_list.Add(p);
                }
            }


            return result_params;
        }

        /// <summary>
        /// Collects the distinct owners of every parameter in each wrapper's Targets, in first-seen
        /// order. An owner reached through several wires or wrappers is listed once.
        /// </summary>
        public static List<IGH_DocumentObject> getParametersSuccessors(List<ParameterWrapper> out_params)
        {
            List<IGH_DocumentObject> succ = new List<IGH_DocumentObject>();
            HashSet<Guid> visited = new HashSet<Guid>();

            for (int i = 0; i < out_params.Count; i++)
            {
                IList<IGH_Param> recipients = out_params[i].Targets;

                for (int j = 0; j < recipients.Count; j++)
                {

                    IGH_DocumentObject parent = getParameterParent(recipients[j]);
                    if (!visited.Contains(parent.InstanceGuid))
                    {
                        succ.Add(parent);

                        visited.Add(parent.InstanceGuid);
                    }

                }
            }

            return succ;
        }

        /// <summary>
        /// Runs the same walk as getParametersSuccessors and also reads each wrapper's Targets. The
        /// owners returned are upstream only if the wrappers passed here hold source parameters in
        /// Targets.
        /// </summary>
        public static List<IGH_DocumentObject> getParametersPredecessors(List<ParameterWrapper> in_params)
        {
            List<IGH_DocumentObject> pred = new List<IGH_DocumentObject>();
            HashSet<Guid> visited = new HashSet<Guid>();

            for (int i = 0; i < in_params.Count; i++)
            {
                IList<IGH_Param> sources = in_params[i].Targets;

                for (int j = 0; j < sources.Count; j++)
                {

                    IGH_DocumentObject parent = getParameterParent(sources[j]);
                    if (!visited.Contains(parent.InstanceGuid))
                    {
                        pred.Add(parent);

                        visited.Add(parent.InstanceGuid);
                    }

                }
            }

            return pred;
        }

        /// <summary>
        /// Lists distinct downstream owners. For a component, it takes the owners of every
        /// recipient of each output that is not in ignore_params. For a standalone parameter, it
        /// takes the owners of its own recipients unless the parameter itself is ignored. Other
        /// object types give an empty list, and two outputs feeding the same component add that
        /// component once.
        /// </summary>
        public static List<IGH_DocumentObject> getObjectSuccessors(IGH_DocumentObject obj, HashSet<Guid> ignore_params)
        {
            // Returns parent's of targets
            List<IGH_DocumentObject> succ = new List<IGH_DocumentObject>();
            HashSet<Guid> visited = new HashSet<Guid>();

            if (obj is GH_Component)
            {
                GH_Component comp = (GH_Component)obj;

                for (int i = 0; i < comp.Params.Output.Count; i++)
                {
                    if (!ignore_params.Contains(comp.Params.Output[i].InstanceGuid))
                    {
                        IList<IGH_Param> recipients = comp.Params.Output[i].Recipients;

                        for (int j = 0; j < recipients.Count; j++)
                        {

                            IGH_DocumentObject parent = getParameterParent(recipients[j]);
                            if (!visited.Contains(parent.InstanceGuid))
                            {
                                succ.Add(parent);
                                visited.Add(parent.InstanceGuid);
                            }

                        }
                    }
                }
            }
            else if (obj is IGH_Param)
            {
                if (!ignore_params.Contains(obj.InstanceGuid))
                {
                    IGH_Param param = (IGH_Param)obj;
                    IList<IGH_Param> recipients = param.Recipients;

                    for (int i = 0; i < recipients.Count; i++)
                    {
                        IGH_DocumentObject parent = getParameterParent(recipients[i]);
                        if (!visited.Contains(parent.InstanceGuid))
                        {
                            succ.Add(parent);
                            visited.Add(parent.InstanceGuid);
                        }
                    }
                }
            }


            return succ;
        }
        /// <summary>
        /// Upstream counterpart of getObjectSuccessors: it reads the Sources of each non-ignored
        /// input, or a standalone parameter's own Sources, and lists each owner once.
        /// </summary>
        public static List<IGH_DocumentObject> getObjectPredecessors(IGH_DocumentObject obj, HashSet<Guid> ignore_params)
        {
            // Returns parent's of sources

            List<IGH_DocumentObject> pred = new List<IGH_DocumentObject>();
            HashSet<Guid> visited = new HashSet<Guid>();

            if (obj is GH_Component)
            {
                GH_Component comp = (GH_Component)obj;

                for (int i = 0; i < comp.Params.Input.Count; i++)
                {
                    if (!ignore_params.Contains(comp.Params.Input[i].InstanceGuid))
                    {
                        IList<IGH_Param> sources = comp.Params.Input[i].Sources;

                        for (int j = 0; j < sources.Count; j++)
                        {

                            IGH_DocumentObject parent = getParameterParent(sources[j]);
                            if (!visited.Contains(parent.InstanceGuid))
                            {
                                pred.Add(parent);
                                visited.Add(parent.InstanceGuid);
                            }

                        }
                    }
                }
            }
            else if (obj is IGH_Param)
            {
                if (!ignore_params.Contains(obj.InstanceGuid))
                {
                    IGH_Param param = (IGH_Param)obj;
                    IList<IGH_Param> sources = param.Sources;

                    for (int i = 0; i < sources.Count; i++)
                    {
                        IGH_DocumentObject parent = getParameterParent(sources[i]);
                        if (!visited.Contains(parent.InstanceGuid))
                        {
                            pred.Add(parent);
                            visited.Add(parent.InstanceGuid);
                        }
                    }
                }
            }


            return pred;
        }



    }
}
