/*
 * Builds an IteratorDocument from a Grasshopper document. It first checks that the propagate and
 * receiver parameters stand alone. It then gathers the objects downstream of the propagates,
 * upstream of the receivers and named by controllers, and takes either that network or every
 * object. Unless save is set, it works on a duplicated document and gives each copied iterator
 * component its own inner document through an archive round trip. It then cuts the sources of the
 * extra parameters and builds a graph of active objects. Duplicated propagate and receiver
 * parameters are added to the document and linked to graph node parameters. The graph, the
 * document, the external parameters and the controllers are handed over through SetData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using System.Collections;
using GH_IO.Serialization;

namespace Octopus.Loop.graph
{
    public class DocumentBuilder
    {
        public DocumentBuilder()
        {
        }

        /// <summary>
        /// Checks every propagate and then every receiver; the first failure throws, so nothing is
        /// built from bad input.
        /// </summary>
        private void CheckPreconditions(List<ParameterWrapper> propagates, List<ParameterWrapper> receivers, GH_Document document)
        {
            for (int i = 0; i < propagates.Count; ++i)
                CheckExternalParameter(propagates[i], document);
            for (int i = 0; i < receivers.Count; ++i)
                CheckExternalParameter(receivers[i], document);
        }

        /// <summary>
        /// A wrapped parameter must have no wires in either direction and must not be found in the
        /// given document by its instance Guid; either case throws ArgumentException.
        /// </summary>
        private void CheckExternalParameter(ParameterWrapper parameter, GH_Document document)
        {
            IGH_Param p = parameter.Parameter;
            if (p.Sources.Count != 0 || p.Recipients.Count != 0)
                throw new ArgumentException("Propagate grasshopper parameter must not have sources or targets");
            if (document.FindParameter(p.InstanceGuid) != null)
                throw new ArgumentException("Propagate grasshopper parameter must not belong to grasshopper document");
        }
        
        /// <summary>
        /// Makes one node per active object that is not excluded, numbering ids from 0 in list
        /// order, then adds edges from the successor lists. For example, objects [A, B, C] with B
        /// excluded give A id 0 and C id 1, and any successor entry pointing at B is skipped.
        /// </summary>
        public Graph<IterNode,IterEdge,double> BuildGraph(HashSet<Guid> excl_obj_map, IList<IGH_DocumentObject> objects)
        {
            Graph<IterNode, IterEdge ,double> graph = new Graph<IterNode,IterEdge,double>();
            int next_uid = 0;
            for (int i = 0; i < objects.Count; ++i)
            {
                IGH_DocumentObject obj = objects[i];
                if (obj is IGH_ActiveObject && !excl_obj_map.Contains(obj.InstanceGuid))
                {
                    IterNode inode = new IterNode(next_uid++,(IGH_ActiveObject) obj);
                    graph.addNode(inode);
                }
            }
            // The index j of each successor list is used as the output index into the node's
            // OutParams, so the lists must be ordered like the object's outputs; null lists are
            // skipped.
            IterNode[] nodes = graph.getNodesT();
            for (int i = 0; i < graph.nodeCount(); ++i)
            {
                IterNode node = nodes[i];
                List<List<NodeParamPair>> node_successor_params = GrasshopperGraphUtils.getObjectSuccessorParameters(node.GHObject);
                for (int j = 0; j < node_successor_params.Count; ++j)
                {
                    if (node_successor_params[j] != null)
                    {
                        for (int k = 0; k < node_successor_params[j].Count; ++k)
                        {
                            NodeParamPair param = node_successor_params[j][k];
                            if (param != null && !excl_obj_map.Contains(param.obj.InstanceGuid) )
                            {
                                // The successor node is found by the object's instance Guid, and
                                // the edge runs from output j of this node to input param_index of
                                // the successor.
                                IterNode successor = graph.getNodeByData(param.obj.InstanceGuid);
                                // addEdge returns false when the edge object is already registered
                                // at its source node; this is only logged, and building continues.
                                if (!graph.addEdge(new IterEdge(node, successor, node.OutParams[j], successor.InParams[param.param_index])))
                                    Rhino.RhinoApp.WriteLine("error: adding edge failed.");
                            }
                        }
                    }
                }
            }
            return graph;
        }

        /// <summary>
        /// Fills the given document in place. With save false, all edits go to a duplicated
        /// document and the controllers are duplicated and retargeted. With save true, the given
        /// GH_Document itself loses the sources of its extra parameters and receives the external
        /// parameters, and the controller list is passed on unchanged.
        /// </summary>
        public void BuildDocument (IteratorDocument document, List<Guid> excludeObjectInstances, List<ParameterWrapper> propagates, List<ParameterWrapper> receivers, List<IterController> controllers, GH_Document doc, bool onlyRelevantObjects, bool save)
        {            
            CheckPreconditions(propagates, receivers, doc); // raises an exception if a precondition fails
            //Create a set of storing objets to delete. This is necessary because the objects are already duplicated
            HashSet<Guid> excl_objmap = new HashSet<Guid>();
            // Gathers the exclusions into a set so that the later membership tests take constant
            // time; repeated Guids collapse to one entry.
            for(int i = 0; i< excludeObjectInstances.Count; ++i)
            {
                if (!excl_objmap.Contains(excludeObjectInstances[i]))
                    excl_objmap.Add(excludeObjectInstances[i]);
            }
            
            // The objects downstream of the propagates and upstream of the receivers bound the
            // relevant network.
            List<IGH_DocumentObject> propagates_successors = GrasshopperGraphUtils.getParametersSuccessors(propagates);
            List<IGH_DocumentObject> receivers_predecessors = GrasshopperGraphUtils.getParametersPredecessors(receivers);
            List<IGH_DocumentObject> network = null;
            // Starts with every target parameter of every propagate; these parameters have their
            // existing sources removed once the working document is fixed.
            List<IGH_Param> extra_parameters = new List<IGH_Param>();
            for (int i = 0; i < propagates.Count; ++i)
                for (int j = 0; j < propagates[i].Targets.Count; ++j)
                    extra_parameters.Add(propagates[i].Targets[j]);

            // build list of output parameters for graph, including ones that need to be preconnected to controllers
            HashSet<Guid> added_objs = new HashSet<Guid>();
            List<IGH_DocumentObject> controller_targets = new List<IGH_DocumentObject>();
            // Each controller target joins the successor set once; a target already claimed by an
            // earlier controller is logged and skipped. For a target that is not itself a
            // parameter, the parameters from getObjectsParamters(target, 0) also join
            // extra_parameters.
            foreach (IterController controller in controllers)
            {
                foreach (IGH_DocumentObject target in controller.Targets)
                {
                    if (added_objs.Contains(target.InstanceGuid))
                    {
                        Rhino.RhinoApp.WriteLine(">> Object referenced by more than one controller.");
                        continue;
                    }

                    if (!propagates_successors.Contains(target))
                    {
                        propagates_successors.Add(target);
                        if (!(target is IGH_Param))
                        {
                            List<IGH_Param> extra_params = GrasshopperGraphUtils.getObjectsParamters(target, 0);
                            extra_parameters.AddRange(extra_params);
                        }
                    }
                    added_objs.Add(target.InstanceGuid);
                }
            }

            // When true, GetNetwork picks the subnetwork from the exclusions, the successor and
            // predecessor sets and the extra parameters; otherwise every object of doc is taken.
            if (onlyRelevantObjects) // Only relevant objects will be imported
                network = GrasshopperGraphUtils.GetNetwork(doc, excl_objmap, propagates_successors, receivers_predecessors, extra_parameters);
            else
                network = (List<IGH_DocumentObject>) doc.Objects;

            // Keys the original iterator components by their Guid string. The lookup below
            // requires each copy to carry its original's instance Guid, and a miss throws.
            // Dictionary.Add also throws if one Guid appears twice in the network.
            Dictionary<string, IteratorComponent> controller_mapping = new Dictionary<string, IteratorComponent>();
            for (int i = 0; i< network.Count; ++i)
            {
                IGH_DocumentObject obj = network[i];
                if (obj is IteratorComponent)
                {
                    IteratorComponent iter = (IteratorComponent) obj;
                    controller_mapping.Add(iter.InstanceGuid.ToString(), iter);
                }
                
            }
            if(!save)
            { 
                // Only the selected objects are copied, or else the whole document; in both cases
                // network is then reassigned to the new document's objects, so every later step
                // works on copies.
                if (onlyRelevantObjects)
                {
                    doc = NetworkDuplicator.duplicateObjects(network); //Set is a subset of the relevant ones
                    network = (List<IGH_DocumentObject>)doc.Objects;
                }
                else
                {
                    doc = NetworkDuplicator.duplicateDocument(doc); // document with all objects
                    network = (List<IGH_DocumentObject>)doc.Objects;
                }


                // copy controller for all iterator components
                for (int i = 0; i < network.Count; ++i)
                {
                    IGH_DocumentObject node = network[i];
                    if (node is IteratorComponent)
                    {
                        IteratorComponent iter_node = (IteratorComponent)node;
                        IteratorComponent iter_old = null;
                        if (!controller_mapping.TryGetValue(iter_node.InstanceGuid.ToString(), out iter_old))
                        {
                            System.Diagnostics.Debug.Write("Controller not found");
                            throw new Exception("Iterator component not found");
                        }

                        // Writes the original component's inner document into a fresh archive
                        // under a "doc" chunk and reads it back into a new IteratorDocument, so
                        // the copy gets a separate inner document object.
                        GH_Archive archive = new GH_Archive();
                        GH_IWriter node_write_context = archive.CreateTopLevelNode("doc");
                        iter_old.Document.Write(node_write_context);
                        IteratorDocument loaded = new IteratorDocument();

                        GH_IReader metricsNode = archive.GetRootNode.FindChunk("doc");
                        loaded.Read(metricsNode);
                        // Rebuild is switched off before the new document is assigned, and then
                        // each evaluation unit of the copy is rebuilt into that document.
                        iter_node.Rebuild = false;
                        iter_node.Document = loaded;
                        foreach (EvaluationUnit eu in iter_node.EvaluationUnits.EvalUnits)
                        {
                            iter_node.Document.BuildEvaluationUnit(eu);
                        }
                    }
                }
            }

            // preconnect extra parameters
            for (int i = 0; i < extra_parameters.Count; ++i)
            {
                // Found by Guid in the working document; parameters not found are skipped. Each
                // source first drops this parameter from its recipients, and only then is the
                // sources list cleared, because clearing first would lose the references needed
                // for that step.
                IGH_Param param = doc.FindParameter(extra_parameters[i].InstanceGuid);
                if (param != null)
                {
                    for (int j = 0; j < param.SourceCount; ++j)
                        param.Sources[j].Recipients.Remove(param);
                    param.Sources.Clear();
                }
            }

            // The graph is built from the final network after the sources above are removed.
            Graph<IterNode, IterEdge, double > graph = BuildGraph(excl_objmap, network);
            
            // calculate successors and predecessors for parameter wrappers
            List<ExternalParameter> propagate_params = new List<ExternalParameter>();
            // Each propagate is duplicated and given new attributes unless it already has
            // floating-parameter attributes. It is added to the document and wrapped as a
            // Propagate ExternalParameter; a failed AddObject throws.
            for (int i = 0; i < propagates.Count; ++i)
            {
                ParameterWrapper param_wrapper = propagates[i];
                IGH_Param propagate_param = NetworkDuplicator.DuplicateParameter(param_wrapper.Parameter);
                if (propagate_param.Attributes == null || !(propagate_param.Attributes is Grasshopper.Kernel.Attributes.GH_FloatingParamAttributes))
                {
                    propagate_param.CreateAttributes();
                    propagate_param.Attributes.PerformLayout();
                }
                if (!doc.AddObject(propagate_param, false, Int32.MaxValue))
                    throw new ArgumentException("External parameter could not be added to internal grasshopper document");
                ExternalParameter ext_param = new ExternalParameter(param_wrapper.Id, propagate_param, IterParameter.ParamType.Propagate);
                propagate_params.Add(ext_param);
                List<IGH_Param> successors = new List<IGH_Param>();
                // Each target resolves to its parent object, and excluded parents are skipped. The
                // target's input index within its parent selects the matching InParams entry of
                // the parent's graph node, which becomes a target of the external parameter.
                for (int j = 0; j < param_wrapper.Targets.Count; ++j)
                {
                    IGH_Param target = param_wrapper.Targets[j];
                    IGH_DocumentObject target_obj = GrasshopperGraphUtils.getParameterParent(target);
                    if (excl_objmap.Contains(target_obj.InstanceGuid))
                        continue;
                    int param_index = GrasshopperGraphUtils.getInputParameterIndex(target, target_obj);
                    NodeParameter succ_node = graph.getNodeByData(target_obj.InstanceGuid).InParams[param_index];
                    successors.Add(succ_node.GHParam);
                    ext_param.AddTarget(succ_node, true);
                }
            }

            // calculate predecessors for post-output parameters
            List<ExternalParameter> receiver_params = new List<ExternalParameter>();
            // Mirrors the propagate loop, except that the parents are sources, the output index
            // selects from OutParams, and the type is Receiver.
            for (int i = 0; i < receivers.Count; ++i)
            {
                ParameterWrapper param_wrapper = receivers[i];
                IGH_Param receiver_param = NetworkDuplicator.DuplicateParameter(param_wrapper.Parameter);
                if (receiver_param.Attributes == null || !(receiver_param.Attributes is Grasshopper.Kernel.Attributes.GH_FloatingParamAttributes))
                {
                    receiver_param.CreateAttributes();
                    receiver_param.Attributes.PerformLayout();
                }
                if (!doc.AddObject(receiver_param, false, Int32.MaxValue))
                    throw new ArgumentException("External parameter could not be added to internal grasshopper document");
                ExternalParameter ext_param = new ExternalParameter(receivers[i].Id, receiver_param, IterParameter.ParamType.Receiver);
                receiver_params.Add(ext_param);
                List<IGH_Param> predecessors = new List<IGH_Param>();
                for (int j = 0; j < param_wrapper.Targets.Count; ++j)
                {
                    IGH_Param source = param_wrapper.Targets[j];
                    IGH_DocumentObject source_obj = GrasshopperGraphUtils.getParameterParent(source);
                    if (excl_objmap.Contains(source_obj.InstanceGuid))
                        continue;
                    
                    int param_index = GrasshopperGraphUtils.getOutputParameterIndex(source, source_obj);
                    NodeParameter pred_node = graph.getNodeByData(source_obj.InstanceGuid).OutParams[param_index];
                    predecessors.Add(pred_node.GHParam);
                    ext_param.AddTarget(pred_node, true);
                }
            }

            List<IterController> icontrollers = new List<IterController>();
            // Each controller is duplicated and its targets are replaced by the graph nodes'
            // objects, found by each original target's Guid, so the copy refers to objects in the
            // duplicated document.
            if (!save)
            {
                foreach (IterController icontroller in controllers)
                {
                    IterController ic = icontroller.Duplicate();
                    ic.Targets.Clear();
                    foreach (IGH_DocumentObject o in icontroller.Targets) //retain only those outputs that are still in icons
                    {
                        ic.AddTarget(graph.getNodeByData(o.InstanceGuid).GHObject);
                    }
                    icontrollers.Add(ic);
                }

            }
            else
            {
                icontrollers = controllers;
            }

            // Hands the graph, the working document, both external parameter lists and the
            // controllers to the target document in one call.
            document.SetData(graph, doc, propagate_params, receiver_params, icontrollers);
        }

        /// <summary>
        /// Creates an empty IteratorDocument, fills it through the overload above and returns it.
        /// </summary>
        public IteratorDocument BuildDocument(List<Guid> excludeObjectInstances, List<ParameterWrapper> propagates, List<ParameterWrapper> receivers, List<IterController> controllers, GH_Document doc, bool onlyRelevantObjects, bool save)
        {
            IteratorDocument result = new IteratorDocument();
            BuildDocument(result, excludeObjectInstances, propagates, receivers, controllers, doc, onlyRelevantObjects, save);
            return result;
        }
    }
}
