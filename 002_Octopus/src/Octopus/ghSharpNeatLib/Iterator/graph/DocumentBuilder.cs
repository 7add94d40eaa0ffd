/*
 * Turns a Grasshopper document plus a set of detached propagate and receiver parameters into an
 * IteratorDocument. BuildDocument first validates the external parameters and collects the
 * relevant objects, either the network between propagates and receivers or the whole document.
 * When not saving, it works on a copy of those objects and gives each copied IteratorComponent its
 * own deserialized inner document. It then cuts the incoming wires of every propagate target,
 * builds the node/edge graph with BuildGraph, and attaches fresh floating parameters to graph node
 * parameters. Finally it remaps controllers and hands everything to SetData, and the order matters
 * because later steps resolve objects by InstanceGuid through the graph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;

namespace Octopus.ghSharpNeatLib.Iterator.graph
{
    public class DocumentBuilder
    {
        public DocumentBuilder()
        {
        }

        /// <summary>
        /// Checks every propagate, then every receiver; the first invalid one throws
        /// ArgumentException before anything is built or modified.
        /// </summary>
        private void CheckPreconditions(List<ParameterWrapper> propagates, List<ParameterWrapper> receivers, GH_Document document)
        {
            for (int i = 0; i < propagates.Count; i++)
                CheckExternalParameter(propagates[i], document);
            for (int i = 0; i < receivers.Count; i++)
                CheckExternalParameter(receivers[i], document);
        }

        private void CheckExternalParameter(ParameterWrapper parameter, GH_Document document)
        {
            IGH_Param p = parameter.Parameter;
            // A parameter with any wire in either direction is rejected, so it must arrive fully
            // detached.
            if (p.Sources.Count != 0 || p.Recipients.Count != 0)
                throw new ArgumentException("Propagate grasshopper parameter must not have sources or targets");

            // The parameter must also not already be an object of the document, because a
            // duplicate of it is added to the document later.
            if (document.FindParameter(p.InstanceGuid) != null)
                throw new ArgumentException("Propagate grasshopper parameter must not belong to grasshopper document");
        }

        /// <summary>
        /// Builds the graph in two passes: first one node per active, non-excluded object, then one
        /// edge per wire between such nodes.
        /// </summary>
        public Graph<IterNode, IterEdge, double> BuildGraph(HashSet<Guid> excl_obj_map, IList<IGH_DocumentObject> objects)
        {
            Graph<IterNode, IterEdge, double> graph = new Graph<IterNode, IterEdge, double>();

            // Node ids count only added objects, e.g. objects [active A, inactive P, excluded B,
            // active C] give A id 0 and C id 1.
            int g_id = 0;
            for (int i = 0; i < objects.Count; i++)
            {
                IGH_DocumentObject o = objects[i];
                if (o is IGH_ActiveObject && !excl_obj_map.Contains(o.InstanceGuid))
                {
                    IterNode n = new IterNode(g_id++, (IGH_ActiveObject)o);
                    graph.addNode(n);
                }
            }

            // A snapshot array of the nodes in the dictionary's enumeration order, taken before
            // any edges are added.
            IterNode[] nodes = graph.getNodesT();
            for (int i = 0; i < graph.nodeCount(); i++)
            {
                IterNode n1 = nodes[i];
                // The outer list is indexed by the output parameter position j of n1, and each
                // inner entry names a receiving object and the input index it is wired to; null
                // lists and null entries are skipped.
                List<List<NodeParamPair>> successors = GrasshopperGraphUtils.getObjectSuccessorParameters(n1.GHObject);

                for (int j = 0; j < successors.Count; j++)
                {
                    if (successors[j] != null)
                        for (int k = 0; k < successors[j].Count; k++)
                        {
                            NodeParamPair n2_p = successors[j][k];
                            // Recipients whose object is excluded get no edge, so wires into
                            // excluded objects vanish from the graph.
                            if (n2_p != null && !excl_obj_map.Contains(n2_p.obj.InstanceGuid))
                            {
                                // Nodes are found by the object's InstanceGuid, which must
                                // therefore be the node's data.
                                IterNode n2 = graph.getNodeByData(n2_p.obj.InstanceGuid);

                                // A rejected edge is only written to the Rhino command line and
                                // building continues.
                                if (!graph.addEdge(new IterEdge(n1, n2, n1.OutParams[j], n2.InParams[n2_p.param_index])))
                                    Rhino.RhinoApp.WriteLine("error: adding edge failed.");
                            }
                        }
                }
            }
            return graph;
        }

        /// <summary>
        /// Build inputs, graph and outputs from grasshopper document and propagate + receiver objects into the given document.
        /// </summary>
        public void BuildDocument(IteratorDocument document,
            List<Guid> excludeObjectInstances, 
            List<ParameterWrapper> propagates, 
            List<ParameterWrapper> receivers, 
            List<IterController> controllers, 
            GH_Document doc, 
            bool onlyRelevantObjects,
            bool save)
        { 
            // Validation runs first so invalid external parameters abort before the document is
            // copied or rewired.
            CheckPreconditions(propagates, receivers, doc);

            #region exclusion intialization

            // Duplicate guids in the exclusion list collapse to one entry in the set.
            HashSet<Guid> excl_obj_map = new HashSet<Guid>();
            for (int i = 0; i < excludeObjectInstances.Count; i++)
                if (!excl_obj_map.Contains(excludeObjectInstances[i]))
                    excl_obj_map.Add(excludeObjectInstances[i]);

            #endregion

            #region network generation

            // Successors of the propagates and predecessors of the receivers are the start and end
            // points of the relevant network.
            List<IGH_DocumentObject> propagate_sucessors = GrasshopperGraphUtils.getParametersSuccessors(propagates);
            List<IGH_DocumentObject> receiver_predecessors = GrasshopperGraphUtils.getParametersPredecessors(receivers);

            List<IGH_DocumentObject> relevantObjects = null;

            // Collects every target parameter of every propagate; their incoming wires are cut
            // further down so the propagate becomes their only feed.
            List<IGH_Param> propagate_targets =  new List<IGH_Param>();

            for(int i = 0; i < propagates.Count; ++i)
                for (int j = 0; j < propagates[i].Targets.Count; j++)
                    propagate_targets.Add(propagates[i].Targets[j]);

            // Guards against one object being claimed by two controllers: the later claim is
            // logged and skipped, so the first controller keeps it.
            HashSet<Guid> objects_direct_controllers = new HashSet<Guid>();

            foreach (IterController c in controllers)
            {
                foreach (IGH_DocumentObject o in c.Targets)
                {
                    if (objects_direct_controllers.Contains(o.InstanceGuid))
                    {
                        Rhino.RhinoApp.WriteLine(">> Object referenced by more than one controller.");
                        continue;
                    }
                    
                    // A controller target joins the propagate successors as an extra start point,
                    // and for a component its input parameters are added to the targets whose
                    // sources get cut.
                    if (!propagate_sucessors.Contains(o))
                    {
                        propagate_sucessors.Add(o);
                        if (!(o is IGH_Param))
                        {
                            List<IGH_Param> input_params = GrasshopperGraphUtils.getObjectsParamters(o, 0);
                            propagate_targets.AddRange(input_params);
                        }
                    }
                    objects_direct_controllers.Add(o.InstanceGuid);
                }
            }

            if (onlyRelevantObjects)
            {
                relevantObjects = GrasshopperGraphUtils.GetNetwork(doc, excl_obj_map, propagate_sucessors, receiver_predecessors, propagate_targets);
            }
            else
            {
                // Without filtering, every object of the document is taken.
                relevantObjects = (List<IGH_DocumentObject>)doc.Objects;
            }

            // Maps each IteratorComponent's InstanceGuid string to the instance before copying, so
            // each copy can find its original; Dictionary.Add throws if the same guid appears
            // twice.
            Dictionary<string, IteratorComponent> old_evaluation_units = new Dictionary<string, IteratorComponent>();
            for (int i = 0; i < relevantObjects.Count; i++)
            {
                IGH_DocumentObject n = relevantObjects[i];

                if (n is IteratorComponent)
                {
                    IteratorComponent ec = (IteratorComponent)n;
                    old_evaluation_units.Add(ec.InstanceGuid.ToString(), ec);
                }
            }

            // When not saving, the build works on a duplicate so the caller's document stays
            // untouched.
            if (!save)
            {
                if (onlyRelevantObjects)
                {
                    doc = NetworkDuplicator.duplicateObjects(relevantObjects); 
                    relevantObjects = (List<IGH_DocumentObject>)doc.Objects;
                }
                else
                {
                    doc = NetworkDuplicator.duplicateDocument(doc);
                    relevantObjects = (List<IGH_DocumentObject>)doc.Objects;
                }

                for (int i = 0; i < relevantObjects.Count; i++)
                {
                    IGH_DocumentObject n = relevantObjects[i];

                    if (n is IteratorComponent)
                    {
                        IteratorComponent ec = (IteratorComponent)n;
                        IteratorComponent old_ec = null;

                        // A copied IteratorComponent whose InstanceGuid has no original in the map
                        // aborts the build.
                        if (!old_evaluation_units.TryGetValue(ec.InstanceGuid.ToString(), out old_ec))
                            throw new Exception("Iterator component not found");

                        // The original's inner document is written into an archive chunk named
                        // "doc" and read back into a new IteratorDocument, so the copy does not
                        // share the original's instance.
                        GH_Archive current_archive = new GH_Archive();
                        GH_IWriter currentWriter = current_archive.CreateTopLevelNode("doc");
                        old_ec.Document.Write(currentWriter);

                        IteratorDocument loadTempDocument = new IteratorDocument();
                        GH_IReader loadReader = current_archive.GetRootNode.FindChunk("doc");
                        loadTempDocument.Read(loadReader);

                        // After the new inner document is assigned, each evaluation unit is
                        // rebuilt against it.
                        ec.Rebuild = false;
                        ec.Document = loadTempDocument;

                        foreach (EvaluationUnit unit in ec.EvaluationUnits.EvalUnits)
                            ec.Document.BuildEvaluationUnit(unit);
                    }
                }
            }

            //--remove sources--
            for (int i = 0; i < propagate_targets.Count; i++)
            {
                // Targets are looked up in the current (possibly copied) document by guid; a
                // target not found there is skipped.
                IGH_Param target = doc.FindParameter(propagate_targets[i].InstanceGuid);

                if (target != null)
                {
                    // Each source first drops the target from its recipients, then the target's
                    // source list is cleared, so both ends of every wire are removed.
                    for (int j = 0; j < target.SourceCount; j++)
                    {
                        IGH_Param g = target.Sources[j];
                        g.Recipients.Remove(target);
                    }

                    target.Sources.Clear();
                }

            }

            // The graph is built only after the wires are cut, from the same object list that was
            // rewired.
            Graph<IterNode, IterEdge, double> graph = BuildGraph(excl_obj_map, relevantObjects);

            #endregion

            #region input generation

            List<ExternalParameter> inputs = new List<ExternalParameter>();
            
            for (int i = 0; i < propagates.Count; i++)
            {
                ParameterWrapper w = propagates[i];
                // Each propagate is duplicated, given floating attributes if it has none or other
                // ones, and added to the document; a refused add throws.
                IGH_Param nParam = NetworkDuplicator.DuplicateParameter(w.Parameter);

                if (nParam.Attributes == null || !(nParam.Attributes is GH_FloatingParamAttributes))
                {
                    nParam.CreateAttributes();
                    nParam.Attributes.PerformLayout();
                }

                if (!doc.AddObject(nParam, false, Int32.MaxValue))
                    throw new ArgumentException("External parameter could not be added to internal grasshopper document");

                // The external input keeps the wrapper's id and is typed Propagate.
                ExternalParameter newEx = new ExternalParameter(w.Id, nParam, IterParameter.ParamType.Propagate);
                inputs.Add(newEx);

                List<IGH_Param> targets = new List<IGH_Param>();

                for (int j = 0; j < w.Targets.Count; j++)
                {
                    IGH_Param target = w.Targets[j];
                    IGH_DocumentObject obj = GrasshopperGraphUtils.getParameterParent(target);

                    // Targets on excluded objects are skipped, because those objects have no graph
                    // node.
                    if (!excl_obj_map.Contains(obj.InstanceGuid))
                    {
                        // The target's position among its parent's inputs selects the matching
                        // node input parameter, which becomes a target of the external input.
                        int srcIndex = GrasshopperGraphUtils.getInputParameterIndex(target, obj);
                        NodeParameter nParameter = graph.getNodeByData(obj.InstanceGuid).InParams[srcIndex];
                        targets.Add(nParameter.GHParam);
                        newEx.AddTarget(nParameter, true);
                    }
                }
            }

            #endregion

            #region output generation
            
            List<ExternalParameter> outputs = new List<ExternalParameter>();
            
            for (int i = 0; i < receivers.Count; i++)
            {
                ParameterWrapper w = receivers[i];
                // Receivers mirror the inputs, but with type Receiver and linked to node output
                // parameters through the output index.
                IGH_Param nParam = NetworkDuplicator.DuplicateParameter(w.Parameter);

                if (nParam.Attributes == null || !(nParam.Attributes is GH_FloatingParamAttributes))
                {
                    nParam.CreateAttributes();
                    nParam.Attributes.PerformLayout();
                }

                if (!doc.AddObject(nParam, false, Int32.MaxValue))
                    throw new ArgumentException("External parameter could not be added to internal grasshopper document");

                
                ExternalParameter newEx = new ExternalParameter(receivers[i].Id, nParam, IterParameter.ParamType.Receiver);
                outputs.Add(newEx);

                List<IGH_Param> targets = new List<IGH_Param>();

                for (int j = 0; j < w.Targets.Count; j++)
                {
                    IGH_Param target = w.Targets[j];
                    IGH_DocumentObject obj = GrasshopperGraphUtils.getParameterParent(target);

                    if (!excl_obj_map.Contains(obj.InstanceGuid))
                    {
                        int targetIndex = GrasshopperGraphUtils.getOutputParameterIndex(target, obj);
                        NodeParameter nParameter = graph.getNodeByData(obj.InstanceGuid).OutParams[targetIndex];
                        targets.Add(nParameter.GHParam);
                        newEx.AddTarget(nParameter, true);
                    }
                }
            }
            
            #endregion

            // When not saving, the graph holds copied objects, so each controller is duplicated
            // and retargeted to the graph node found by the original target's guid; when saving,
            // the original controllers are passed on unchanged.
            List<IterController> loaded_controllers = new List<IterController>();
            
            if (!save)
            {
                foreach (IterController c in controllers)
                {
                    IterController load = c.Duplicate();
                    load.Targets.Clear();
                    foreach (IGH_DocumentObject o in c.Targets)
                      load.AddTarget(graph.getNodeByData(o.InstanceGuid).GHObject);
                    loaded_controllers.Add(load);
                }
            }
            else
            {
                loaded_controllers = controllers;
            }
            
            // Graph, working document, inputs, outputs and controllers are handed over together.
            document.SetData(graph, doc, inputs, outputs, loaded_controllers);
            return;
        }

        /// <summary>
        /// Convenience overload that fills and returns a new IteratorDocument.
        /// </summary>
        public IteratorDocument BuildDocument(
            List<Guid> excludeObjectInstances,
            List<ParameterWrapper> propagates,
            List<ParameterWrapper> receivers,
            List<IterController> controllers,
            GH_Document doc,
            bool onlyRelevantObjects,
            bool save)
        {
            IteratorDocument result = new IteratorDocument();
            BuildDocument(result, excludeObjectInstances, propagates, receivers, controllers, doc, onlyRelevantObjects, save);
            return result;
        }
    }
}
