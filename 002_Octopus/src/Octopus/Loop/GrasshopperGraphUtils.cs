/*
 * Walks the wire graph of a Grasshopper document to collect a subnetwork and to report the
 * parameters, indices and neighbours of single objects. GetNetwork runs two breadth-first
 * searches: first forward from the inputs through getObjectSuccessors, then backward through
 * getObjectPredecessors from everything found so far plus the outputs. Both neighbour helpers map
 * each connected parameter to its top-level owner via getParameterParent and drop repeats by
 * InstanceGuid, so a component wired twice to the same neighbour yields it once. The index helpers
 * and getObjectSuccessorParameters describe single connections, giving the input index a wire
 * lands on. All methods are static and keep no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Special;

namespace Octopus.Loop {
    public class GrasshopperGraphUtils { 

        /// <summary>
        /// Returns the top-level object owning the parameter: the component for a component input
        /// or output, or the parameter itself when it stands alone on the canvas.
        /// </summary>
        public static IGH_DocumentObject getParameterParent(IGH_Param param) {
            return param.Attributes.GetTopLevel.DocObject;
        }

        /// <summary>
        /// Analysis function that given an input vector of objects obtains the 
        /// entire custom network of components given the output boundaries
        /// </summary>
        /// <param name="doc">The GH document</param>
        /// <param name="excl_objs">A set of ids corresponding to objects to be removed from the network</param>
        /// <param name="input">The input objects</param>
        /// <param name="output">The output objects</param>
        /// <param name="not_follow_params">The parameters that should not considered as the links on a given node</param>
        /// <returns>The objects in the network</returns>
        public static List<IGH_DocumentObject> GetNetwork(GH_Document doc, HashSet<Guid> excl_objs, List<IGH_DocumentObject> input, List<IGH_DocumentObject> output, List<IGH_Param> not_follow_params) {

            var doc_objs = doc.Objects;

            // Guids of parameters whose wires are not followed by either search; a wire through
            // such a parameter does not extend the network, though the object behind it can still
            // be reached along another path.
            var params_ids = new HashSet<Guid>();

            for (int i = 0; i < not_follow_params.Count; i++) {
                if(!params_ids.Contains(not_follow_params[i].InstanceGuid)) {
                    params_ids.Add(not_follow_params[i].InstanceGuid);
                }
            }

            // objs is the result set, biobjs marks what the forward search has already queued so
            // nothing is queued twice, and bfs holds objects still to expand.
            var objs = new Dictionary<Guid, IGH_DocumentObject>();
            var biobjs = new Dictionary<Guid, IGH_ActiveObject>();
            var bfs = new Queue<IGH_ActiveObject>();

            // input successor
            
            // Iterating over input list, adding each input item to maps
            for (int i = 0; i < input.Count; i++) {

                IGH_DocumentObject obj = input[i];

                // Inputs no longer in the document, excluded ids, non-active objects and repeats
                // are skipped, so an empty or fully excluded input list leaves the forward search
                // with nothing to do.
                if (doc.FindObject(obj.InstanceGuid, false) != null) {
                    if (obj is IGH_ActiveObject && !excl_objs.Contains(obj.InstanceGuid) && !biobjs.ContainsKey(obj.InstanceGuid)) {
                        biobjs.Add(obj.InstanceGuid, (IGH_ActiveObject)obj);
                        bfs.Enqueue((IGH_ActiveObject)obj);
                        if (!objs.ContainsKey(obj.InstanceGuid)) {
                            objs.Add(obj.InstanceGuid, (IGH_ActiveObject)obj);
                        }
                    }
                }
            }


            // Forward search: each dequeued object adds the owners of every recipient of its
            // followed outputs. Excluded objects are neither added nor expanded, so they cut every
            // path running through them.
            while (bfs.Count != 0) {
                var curr_obj = bfs.Dequeue();
                var succs = getObjectSuccessors(curr_obj, params_ids);
                for (int i = 0; i < succs.Count; i++) {
                    var succ = succs[i];
                    if (!excl_objs.Contains(succ.InstanceGuid)) {
                        if (doc.FindObject(succ.InstanceGuid, false) != null) {
                            if (succ is IGH_ActiveObject && !biobjs.ContainsKey(succ.InstanceGuid)) {
                                biobjs.Add(succ.InstanceGuid, (IGH_ActiveObject)succ);
                                bfs.Enqueue((IGH_ActiveObject)succ);
                                if (!objs.ContainsKey(succ.InstanceGuid)) {
                                    objs.Add(succ.InstanceGuid, (IGH_ActiveObject)succ);
                                }
                            }
                        }
                    }
                }
            }

            // The backward search keeps its own visited map so that objects already found forward
            // can be expanded again in the other direction.
            var biobjs_2 = new Dictionary<Guid, IGH_ActiveObject>();
            var bfs_2 = new Queue<IGH_ActiveObject>();

            // all nodes
            foreach (IGH_ActiveObject obj in objs.Values) {
                if (!biobjs_2.ContainsKey(obj.InstanceGuid)) {
                    biobjs_2.Add(obj.InstanceGuid, obj);
                    bfs_2.Enqueue(obj);
                }
            }

            // Outputs pass the same document, type and exclusion checks as inputs; an output not
            // reachable from any input is still added and everything upstream of it is pulled in.
            for (int i = 0; i < output.Count; i++) {
                IGH_DocumentObject obj = output[i];
                if (obj is IGH_ActiveObject) {
                    if (doc.FindObject(obj.InstanceGuid, false) != null) {
                        if (!excl_objs.Contains(obj.InstanceGuid) && !biobjs_2.ContainsKey(obj.InstanceGuid)) {
                            biobjs_2.Add(obj.InstanceGuid, (IGH_ActiveObject)obj);
                            bfs_2.Enqueue((IGH_ActiveObject)obj);
                            if (!objs.ContainsKey(obj.InstanceGuid)) {
                                objs.Add(obj.InstanceGuid, (IGH_ActiveObject)obj);
                            }
                        }
                    }
                }
            }

            // Backward search mirrors the forward one over the Sources of followed inputs; the
            // variable named succ holds a predecessor here.
            while (bfs_2.Count != 0) {
                var curr_obj = bfs_2.Dequeue();
                var preds = getObjectPredecessors(curr_obj, params_ids);
                for (int i = 0; i < preds.Count; i++) {
                    var succ = preds[i];
                    if (!excl_objs.Contains(succ.InstanceGuid)) {
                        if (doc.FindObject(succ.InstanceGuid, false) != null) {
                            if (succ is IGH_ActiveObject && !biobjs_2.ContainsKey(succ.InstanceGuid)) {
                                biobjs_2.Add(succ.InstanceGuid, (IGH_ActiveObject)succ);
                                bfs_2.Enqueue((IGH_ActiveObject)succ);
                                if (!objs.ContainsKey(succ.InstanceGuid)) {
                                    objs.Add(succ.InstanceGuid, (IGH_ActiveObject)succ);
                                }
                            }
                        }
                    }
                }
            }


            // The list holds each object once, since every insertion into objs is guarded by its
            // InstanceGuid.
            var network = objs.Values.ToList();

            return network;
        }



        /// <summary>
        /// Given a Rhino object, get all the paramters it is linked to.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="side"></param>
        /// <returns></returns>
        public static List<IGH_Param> getObjectsParamters(IGH_DocumentObject obj, int side) {
            // side 0 selects component inputs and 1 its outputs; any other value gives an empty
            // list for a component. A standalone parameter is returned alone whatever side is, and
            // any other object type logs a message to the Rhino command line and yields an empty
            // list.
            var output = new List<IGH_Param>();

            if(obj is GH_Component) {
                var component = (GH_Component)obj;
                if (side == 0) {
                    output.AddRange(component.Params.Input);
                } else if(side == 1) {
                    output.AddRange(component.Params.Output);
                }
            } else if(obj is IGH_Param) {
                var param = (IGH_Param)obj;
                output.Add(param);
            } else {
                Rhino.RhinoApp.WriteLine(">> Invalid object specified.");
            }

            return output;
        }

        /// <summary>
        /// Gets the input paramter index connecting to the given object
        /// </summary>
        /// <param name="p"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static int getInputParameterIndex(IGH_Param p, IGH_DocumentObject obj) {
            // -1 means p is not an input of obj. For a standalone parameter the only possible
            // match is the parameter itself, at index 0. Matching uses Equals on the parameter
            // objects.
            int index = -1;
            if (obj is GH_Component) {
                var component = (GH_Component)obj;
                for (int i = 0; i < component.Params.Input.Count; i++) {
                    if (component.Params.Input[i].Equals(p)) {
                        index = i;
                        break;
                    }
                }
            } else if(obj is IGH_Param) {
                var param = (IGH_Param)obj;
                if (param.Equals(p)) {
                    index = 0;
                }
            }

            return index;
        }

        /// <summary>
        /// Gets the output paramter index connecting to the given object
        /// </summary>
        /// <param name="p"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static int getOutputParameterIndex(IGH_Param p, IGH_DocumentObject obj) {
            // Same rules as getInputParameterIndex, applied to the component's outputs.
            int index = -1;
            if (obj is GH_Component) {
                var component = (GH_Component)obj;
                for (int i = 0; i < component.Params.Output.Count; i++) {
                    if (component.Params.Output[i].Equals(p)) {
                        index = i;
                        break;
                    }
                }
            } else if (obj is IGH_Param) {
                var param = (IGH_Param)obj;
                if (param.Equals(p)) {
                    index = 0;
                }
            }

            return index;
        }

        /// <summary>
        /// Gets all the successor parameter names including the outgoing
        /// index and the ingoing index
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static List<List<NodeParamPair>> getObjectSuccessorParameters(IGH_DocumentObject obj) {
            // One inner list per component output, in output order, even when an output has no
            // recipients, so the outer index equals the output index. A standalone parameter
            // yields a single list; any other object yields an empty outer list.
            var output = new List<List<NodeParamPair>>();

            if (obj is GH_Component) {
                var comp = (GH_Component)obj;
                for (int i = 0; i < comp.Params.Output.Count; i++) {
                    var outlist = new List<NodeParamPair>();
                    output.Add(outlist);
                    var succ = comp.Params.Output[i].Recipients;
                    for (int j = 0; j < succ.Count; j++) {
                        var succ_parent = getParameterParent(succ[j]);
                        // Index of the recipient among its owner's inputs, 0 when the recipient is
                        // a standalone parameter, or -1 if no match is found.
                        var succ_input_index = getInputParameterIndex(succ[j], succ_parent);
                        var pair = new NodeParamPair(succ_parent, succ[j], succ_input_index);
                        outlist.Add(pair);
                    }
                }
            } else if (obj is IGH_Param) {
                var p = (IGH_Param)obj;
                var outlist = new List<NodeParamPair>();
                output.Add(outlist);
                var succ = p.Recipients;
                for (int j = 0; j < succ.Count; j++) {
                    var succ_parent = getParameterParent(succ[j]);
                    var succ_input_index = getInputParameterIndex(succ[j], succ_parent);
                    var pair = new NodeParamPair(succ_parent, succ[j], succ_input_index);
                    outlist.Add(pair);
                }
            }

            return output;
        }

        /// <summary>
        /// Determines the targets of the parameters
        /// </summary>
        /// <param name="out_params">The out parameters</param>
        /// <returns>A list of targets</returns>
        public static List<IGH_DocumentObject> getParametersSuccessors(List<ParameterWrapper> out_params) {
            // Owners of all Targets of the wrapped parameters, each listed once in order of first
            // appearance; an empty argument gives an empty list.
            var output = new List<IGH_DocumentObject>();
            var out_ids = new HashSet<Guid>();
            for (int i = 0; i < out_params.Count; i++) {
                var succ = out_params[i].Targets;
                for (int j = 0; j < succ.Count; j++) {
                    var succ_parent = getParameterParent(succ[j]);
                    if (!out_ids.Contains(succ_parent.InstanceGuid)) {
                        output.Add(succ_parent);
                        out_ids.Add(succ_parent.InstanceGuid);
                    }
                }
            }
            return output;
        }
        /// <summary>
        /// Determines the sources of the parameters
        /// </summary>
        /// <param name="in_params">The in parameters</param>
        /// <returns>A list of sources</returns>
        public static List<IGH_DocumentObject> getParametersPredecessors(List<ParameterWrapper> in_params) {
            // Reads each wrapper's Targets and keeps each owner once by InstanceGuid, in order of
            // first appearance.
            var output = new List<IGH_DocumentObject>();
            var out_ids = new HashSet<Guid>();
            for (int i = 0; i < in_params.Count; i++) {
                var succ = in_params[i].Targets;
                for (int j = 0; j < succ.Count; j++) {
                    var succ_parent = getParameterParent(succ[j]);
                    if (!out_ids.Contains(succ_parent.InstanceGuid)) {
                        output.Add(succ_parent);
                        out_ids.Add(succ_parent.InstanceGuid);
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Gets a list of successor objects with unique ids. Parents of the parameter
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static List<IGH_DocumentObject> getObjectSuccessors(IGH_DocumentObject obj, HashSet<Guid> ignore_params) {
            // out_ids keeps each neighbour once even when several outputs, or several wires, lead
            // into inputs of the same component.
            var output = new List<IGH_DocumentObject>();
            var out_ids = new HashSet<Guid>();

            // Objects that are neither a GH_Component nor an IGH_Param get an empty list, so the
            // searches in GetNetwork stop at them.
            if (obj is GH_Component) {
                var comp = (GH_Component)obj;
                for (int i = 0; i < comp.Params.Output.Count; i++) {
                    // An output listed in ignore_params contributes no successors; for a
                    // standalone parameter the check below drops all of its outgoing wires at
                    // once.
                    if (!ignore_params.Contains(comp.Params.Output[i].InstanceGuid)) {
                        var succ = comp.Params.Output[i].Recipients;
                        for (int j = 0; j < succ.Count; j++) {
                            var succ_parent = getParameterParent(succ[j]);
                            if (!out_ids.Contains(succ_parent.InstanceGuid)) {
                                output.Add(succ_parent);
                                out_ids.Add(succ_parent.InstanceGuid);
                            }
                        }
                    }
                }
            } else if (obj is IGH_Param) {
                var p = (IGH_Param)obj;
                if (!ignore_params.Contains(p.InstanceGuid)) {
                    var succ = p.Recipients;
                    for (int j = 0; j < succ.Count; j++) {
                        var succ_parent = getParameterParent(succ[j]);
                        if (!out_ids.Contains(succ_parent.InstanceGuid)) {
                            output.Add(succ_parent);
                            out_ids.Add(succ_parent.InstanceGuid);
                        }
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Gets a list of all unique predecessors
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static List<IGH_DocumentObject> getObjectPredecessors(IGH_DocumentObject obj, HashSet<Guid> ignore_params) {
            var output = new List<IGH_DocumentObject>();
            var out_ids = new HashSet<Guid>();

            // Mirror of getObjectSuccessors over input Sources: the owners of every wire arriving
            // at a followed input, each once, with the same treatment of ignored parameters and
            // other object types.
            if (obj is GH_Component) {
                var comp = (GH_Component)obj;
                for (int i = 0; i < comp.Params.Input.Count; i++) {
                    if (!ignore_params.Contains(comp.Params.Input[i].InstanceGuid)) {
                        var pred = comp.Params.Input[i].Sources;
                        for (int j = 0; j < pred.Count; j++) {
                            var pred_parent = getParameterParent(pred[j]);
                            if (!out_ids.Contains(pred_parent.InstanceGuid)) {
                                output.Add(pred_parent);
                                out_ids.Add(pred_parent.InstanceGuid);
                            }
                        }
                    }
                }
            } else if (obj is IGH_Param) {
                var p = (IGH_Param)obj;
                if(!ignore_params.Contains(p.InstanceGuid)) {
                    var pred = p.Sources;
                    for (int j = 0; j < pred.Count; j++) {
                        var pred_parent = getParameterParent(pred[j]);
                        if (!out_ids.Contains(pred_parent.InstanceGuid)) {
                            output.Add(pred_parent);
                            out_ids.Add(pred_parent.InstanceGuid);
                        }
                    }
                }
            }

            return output;
        }

    }
}
