/*
 * Builds an IteratorDocument from a Grasshopper definition. BuildDocument first checks the
 * floating propagate and receiver parameters, then gathers the objects that they and the
 * controllers reach. Unless saving, it works on a duplicate of those objects or of the whole
 * document. It then cuts incoming wires into the boundary parameters, turns the chosen objects
 * into an IterNode/IterEdge graph with BuildGraph, and adds copies of the external parameters to
 * the working document, wired to the graph's node parameters. Controllers are either duplicated
 * and retargeted at the copied objects or passed through, and everything goes to
 * IteratorDocument.SetData; objects and nodes are matched by InstanceGuid throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using GH_IO;
using GH_IO.Serialization;

using System.Windows.Forms;

using iterator.grasshopper;
using iterator.graph;
using iterator.graph.marker;

namespace iterator.graph
{
    /// <summary>
    /// Assists in finding all of controllers within a document, as well as generating the IteratorDocument, which represents
    /// chain of copies of the external subnetwork parameters.
    /// </summary>
    public class DocumentBuilder
    {
        public DocumentBuilder()
        {
        }

        /// <summary>
        /// Runs CheckExternalParameter over every propagate and then every receiver. The first
        /// offending parameter aborts the build with an ArgumentException before any object is
        /// gathered or copied.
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
            IGH_Param param = parameter.Parameter;

            // External parameters must be floating: a single existing wire on either side is
            // rejected, because the builder creates and wires its own copies later.
            if (param.Sources.Count > 0 || param.Recipients.Count > 0)
                throw new ArgumentException("Propagate grasshopper parameter must not have sources or targets");

            // The parameter must also be absent from the document, looked up by its InstanceGuid.
            if (document.FindParameter(param.InstanceGuid) != null)
                throw new ArgumentException("Propagate grasshopper parameter must not belong to grasshopper document");
        }

        /// <summary>
        /// Constructs a graph corresponds to the topology of the grasshopper objects. 
        /// </summary>
        /// <param name="excl_obj_map">Objects excluded from the subnetwork</param>
        /// <returns></returns>
        public Graph<IterNode, IterEdge, double> BuildGraph(HashSet<Guid> excl_obj_map, IList<IGH_DocumentObject> objects)
        {
            Graph<IterNode, IterEdge, double> graph = new Graph<IterNode, IterEdge, double>();
            // Node ids are handed out in list order starting from 0, so three eligible objects get
            // ids 0, 1 and 2. Only IGH_ActiveObject instances whose guid is not excluded become
            // nodes.
            int uid = 0;

            for (int i = 0; i < objects.Count; i++)
            {
                IGH_DocumentObject obj = objects[i];
                if (obj is IGH_ActiveObject && !excl_obj_map.Contains(obj.InstanceGuid))
                {
                    IterNode n = new IterNode(uid++, (IGH_ActiveObject)obj);
                    graph.addNode(n);
                }
            }

            // The snapshot is taken once. The edge pass adds no nodes, so the array length matches
            // nodeCount() in the loop below.
            IterNode[] nodes = graph.getNodesT();

            for (int i = 0; i < graph.nodeCount(); i++)
            {
                IterNode src_node = nodes[i];
                // The outer list is indexed by the source's output parameter, which is why index j
                // later selects src_node.OutParams[j]. Each inner entry names a downstream object
                // and the index of the input its wire enters, and a null entry means that output
                // has nothing to report.
                List<List<NodeParamPair>> successors = GrasshopperGraphUtils.getObjectSuccessorParameters(src_node.GHObject);

                for (int j = 0; j < successors.Count; j++)
                {
                    if (successors[j] == null)
                        continue;

                    for (int k = 0; k < successors[j].Count; k++)
                    {
                        NodeParamPair data = successors[j][k];

                        // Wires into excluded objects are dropped, so excluded objects never
                        // appear as edge targets.
                        if (data == null || excl_obj_map.Contains(data.obj.InstanceGuid))
                            continue;

                        // The target is found through the graph's data map using the downstream
                        // object's InstanceGuid, which IterNode passes to its base constructor.
                        // The downstream object is therefore expected to be among the supplied
                        // objects.
                        IterNode target = (IterNode)graph.getNodeByData(data.obj.InstanceGuid);
                        // addEdge refuses an edge that is already attached to the source's
                        // out-edges. A repeated wire is only logged to the Rhino command line and
                        // does not abort the build.
                        if (!graph.addEdge(new IterEdge(src_node, target, src_node.OutParams[j], target.InParams[data.param_index])))
                            Rhino.RhinoApp.WriteLine("error: adding edge failed.");
                    }
                }
            }

            return graph;
        }

        /// <summary>
        /// Fills the given document in place. With save false, a duplicate is built and edited, and
        /// the original canvas keeps its wiring. With save true, the live doc itself is edited and
        /// the caller's controllers are passed through.
        /// </summary>
        public void BuildDocument(IteratorDocument document, List<Guid> excludeObjectInstances, List<ParameterWrapper> propagates,
            List<ParameterWrapper> receivers, List<IterController> controllers, GH_Document doc, bool onlyRelevantObjects, bool save)
        {
            #region "internal"
            CheckPreconditions(propagates, receivers, doc);

            // Duplicates in the exclusion list collapse into one set entry. The set is shared by
            // graph building and by the external-parameter wiring below.
            HashSet<Guid> excl_obj_map = new HashSet<Guid>();
            for (int i = 0; i < excludeObjectInstances.Count; i++)
            {
                if (!excl_obj_map.Contains(excludeObjectInstances[i]))
                    excl_obj_map.Add(excludeObjectInstances[i]);
            }

            // The list from the propagates' side seeds the network search together with the
            // controller targets. The receivers' side gives the other boundary passed to
            // GetNetwork.
            List<IGH_DocumentObject> predecessors = GrasshopperGraphUtils.getParametersSuccessors(propagates);
            List<IGH_DocumentObject> successors = GrasshopperGraphUtils.getParametersPredecessors(receivers);

            List<IGH_DocumentObject> graph_objs = null;
            List<IGH_Param> ext_params = new List<IGH_Param>();

            // Every input that a propagate drives is recorded as an external parameter, so its
            // incoming wires are cut after duplication.
            for (int i = 0; i < propagates.Count; i++)
            {
                for (int j = 0; j < propagates[i].Targets.Count; j++)
                    ext_params.Add(propagates[i].Targets[j]);
            }

            // Holds the guids of controller targets already claimed. A target seen again, whether
            // by a later controller or twice in one list, is logged and skipped, so the first
            // controller to list it keeps it.
            HashSet<Guid> obj_map = new HashSet<Guid>();

            // Loop over each controller.  
            // Gather all objects referenced by controllers
            // Skipped when: multiple controllers reference same object
            foreach (IterController c in controllers)
            {
                foreach (IGH_DocumentObject obj in c.Targets)
                {
                    if (obj_map.Contains(obj.InstanceGuid))
                    {
                        Rhino.RhinoApp.WriteLine(">> Object referenced by more than one controller.");
                        continue;
                    }

                    // Each target joins the seed list at most once.
                    if (!predecessors.Contains(obj))
                    {
                        predecessors.Add(obj);

                        // If the target is not an external param
                        // Add it IParams to list of target params
                        if (!(obj is IGH_Param))
                        {
                            // For a component target, the parameters returned for it (second
                            // argument 0) are treated as external, so their incoming wires are cut
                            // further down as well. A target that is itself a parameter is left as
                            // it is.
                            List<IGH_Param> target_params = GrasshopperGraphUtils.getObjectsParamters(obj, 0);
                            ext_params.AddRange(target_params);
                        }
                    }

                    obj_map.Add(obj.InstanceGuid);
                } // for each object in controller
            } // for each controller

            // get objects from document that are reachable from 
            // targets of the controllers AND sources of receiver params
            if (onlyRelevantObjects)
            {
                // Restricts the graph to the objects GetNetwork collects from the seeds and the
                // receivers' side, leaving out excluded guids. Otherwise every object of the
                // document is taken.
                graph_objs = GrasshopperGraphUtils.GetNetwork(doc, excl_obj_map, predecessors, successors, ext_params);
            }
            else
            {
                graph_objs = doc.Objects as List<IGH_DocumentObject>;
            }

            // Records the IteratorComponents among the chosen objects by guid string before any
            // copying, so each clone can later find the original whose IteratorDocument it copies.
            // A repeated guid makes Dictionary.Add throw.
            Dictionary<string, IteratorComponent> unclone_ghit_mapping = new Dictionary<string, IteratorComponent>();
            for (int i = 0; i < graph_objs.Count; i++)
            {
                IGH_DocumentObject ghdoc = graph_objs[i];

                if (ghdoc is IteratorComponent)
                {
                    IteratorComponent ghit = (IteratorComponent)ghdoc;
                    unclone_ghit_mapping.Add(ghit.InstanceGuid.ToString(), ghit);
                }
            }

            // duplicate objects of the sub-network
            if (!save)
            {
                if (onlyRelevantObjects)
                {
                    // From here on, doc and graph_objs refer to the duplicate, so every later
                    // lookup, edit and added parameter lands in the copy.
                    doc = NetworkDuplicator.duplicateObjects(graph_objs);
                    graph_objs = doc.Objects as List<IGH_DocumentObject>;
                }
                else
                {
                    doc = NetworkDuplicator.duplicateDocument(doc);
                    graph_objs = doc.Objects as List<IGH_DocumentObject>;
                }

                for (int i = 0; i < graph_objs.Count; i++)
                {
                    IGH_DocumentObject ghdoc = graph_objs[i];

                    if (ghdoc is IteratorComponent)
                    {
                        IteratorComponent cloned_ghit = (IteratorComponent)ghdoc;
                        IteratorComponent unclone_ghit = null;

                        // The clone is matched to its original only by InstanceGuid string, so
                        // this works only if duplication kept the guids. A missing match aborts
                        // the build.
                        bool found = unclone_ghit_mapping.TryGetValue(cloned_ghit.InstanceGuid.ToString(), out unclone_ghit);

                        // this shouldn't happen
                        if (!found)
                            throw new Exception("Iterator component not found");

                        // The original's nested IteratorDocument is written into an in-memory
                        // GH_Archive under the chunk "doc" and read back into a new instance. The
                        // clone thus receives its own document object rather than the original's
                        // reference.
                        GH_Archive graph_archive = new GH_IO.Serialization.GH_Archive();

                        GH_IWriter h_writer = graph_archive.CreateTopLevelNode("doc");
                        unclone_ghit.Document.Write(h_writer);

                        IteratorDocument new_doc = new IteratorDocument();
                        GH_IReader h_reader = graph_archive.GetRootNode.FindChunk("doc");
                        new_doc.Read(h_reader);

                        // Rebuild is cleared before the document is replaced, and then every
                        // evaluation unit of the clone is built against the new document.
                        cloned_ghit.Rebuild = false;
                        cloned_ghit.Document = new_doc;

                        foreach (EvaluationUnit unit in cloned_ghit.EvaluationUnits.EvalUnits)
                            cloned_ghit.Document.BuildEvaluationUnit(unit);
                    }
                }
            }

            // Removed external sources
            // (disconnect any "external" ext params a graph object might receive)
            for (int i = 0; i < ext_params.Count; i++)
            {
                // Parameters are looked up by guid in the current doc, which is the copy unless
                // save is set. Guids absent from it are skipped.
                IGH_Param cur_param = doc.FindParameter(ext_params[i].InstanceGuid);

                if (cur_param != null)
                {
                    // Each upstream parameter first drops this recipient, and then the source list
                    // is cleared, so the wire disappears from both ends. SourceCount stays valid
                    // during the loop because only the other side's Recipients lists shrink.
                    for (int j = 0; j < cur_param.SourceCount; j++)
                        cur_param.Sources[j].Recipients.Remove(cur_param);

                    cur_param.Sources.Clear();
                }
            }
            #endregion

            Graph<IterNode, IterEdge, double> graph;                               // sub-network graph
            List<ExternalParameter> internal_propagates;                           // mapping of duplicated external parameters are subnetwork
            List<ExternalParameter> internal_receivers;                            // mapping of duplicated external parameters are subnetwork
            List<IterController> internal_controllers;                             // controllers corresponding to this subnetwork

            // The graph is built after duplication and rewiring, so its nodes wrap the objects of
            // the working doc.
            graph = BuildGraph(excl_obj_map, graph_objs);
            #region "createRegionParams"
            internal_propagates = new List<ExternalParameter>();
            for (int i = 0; i < propagates.Count; i++)
            {
                ParameterWrapper cur_propagate = propagates[i];
                IGH_Param cur_propagate_copy;

                // Each propagate is copied, so the caller's floating parameter itself is never
                // added to a document.
                cur_propagate_copy = cur_propagate_copy = NetworkDuplicator.DuplicateParameter(cur_propagate.Parameter);

                // A copy lacking floating-parameter attributes gets fresh attributes and a layout
                // pass before it is added.
                if (cur_propagate_copy.Attributes == null || !(cur_propagate_copy.Attributes is GH_FloatingParamAttributes))
                {
                    cur_propagate_copy.CreateAttributes();
                    cur_propagate_copy.Attributes.PerformLayout();
                }

                // The copy is appended to the working doc without triggering an update. A refused
                // add aborts the build with an ArgumentException.
                if (!doc.AddObject(cur_propagate_copy, false, int.MaxValue))
                    throw new ArgumentException("External parameter could not be added to internal grasshopper document");

                // The wrapper carries the caller's Id, with the copy as its Grasshopper parameter.
                ExternalParameter propagate = new ExternalParameter(cur_propagate.Id, cur_propagate_copy, IterParameter.ParamType.Propagate);
                internal_propagates.Add(propagate);

                List<IGH_Param> external_targets = new List<IGH_Param>();
                for (int j = 0; j < cur_propagate.Targets.Count; j++)
                {
                    IGH_Param tg = cur_propagate.Targets[j];
                    IGH_DocumentObject target = GrasshopperGraphUtils.getParameterParent(tg);

                    // Targets on excluded objects are skipped. For the rest, the target's input
                    // index picks the matching NodeParameter from the graph node with that guid,
                    // which links the internal propagate to the graph rather than to the original
                    // object.
                    if (!excl_obj_map.Contains(target.InstanceGuid))
                    {
                        int in_index = GrasshopperGraphUtils.getInputParameterIndex(tg, target);
                        NodeParameter target_param = graph.getNodeByData(target.InstanceGuid).InParams[in_index];

                        external_targets.Add(target_param.GHParam);
                        propagate.AddTarget(target_param, true);
                    }
                }
            }

            internal_receivers = new List<ExternalParameter>();
            for (int i = 0; i < receivers.Count; i++)
            {
                ParameterWrapper cur_receiver = receivers[i];
                IGH_Param cur_receiver_copy;

                // Receivers mirror the propagate pass, except that each target belongs to an
                // upstream object and is resolved through its output index into OutParams.
                cur_receiver_copy = cur_receiver_copy = NetworkDuplicator.DuplicateParameter(cur_receiver.Parameter);

                if (cur_receiver_copy.Attributes == null || !(cur_receiver_copy.Attributes is GH_FloatingParamAttributes))
                {
                    cur_receiver_copy.CreateAttributes();
                    cur_receiver_copy.Attributes.PerformLayout();
                }

                if (!doc.AddObject(cur_receiver_copy, false, int.MaxValue))
                    throw new ArgumentException("External parameter could not be added to internal grasshopper document");

                ExternalParameter receiver = new ExternalParameter(receivers[i].Id, cur_receiver_copy, IterParameter.ParamType.Receiver);
                internal_receivers.Add(receiver);

                List<IGH_Param> external_targets = new List<IGH_Param>();
                for (int j = 0; j < cur_receiver.Targets.Count; j++)
                {
                    IGH_Param tg = cur_receiver.Targets[j];
                    IGH_DocumentObject source = GrasshopperGraphUtils.getParameterParent(tg);

                    if (!excl_obj_map.Contains(source.InstanceGuid))
                    {
                        int out_index = GrasshopperGraphUtils.getOutputParameterIndex(tg, source);
                        NodeParameter source_param = graph.getNodeByData(source.InstanceGuid).OutParams[out_index];

                        external_targets.Add(source_param.GHParam);
                        receiver.AddTarget(source_param, true);
                    }
                }
            }
            #endregion

            #region "createControllers"
            internal_controllers = new List<IterController>();
            // Without save, each controller is duplicated. The copy's target list is cleared and
            // refilled with the graph node objects found by each original target's guid, which
            // points the copy at the working doc's objects.
            if (!save)
            {
                foreach (IterController c in controllers)
                {
                    IterController internal_c = c.Duplicate();
                    internal_c.Targets.Clear(); // duplicate didnt duplicate target list
                    foreach (IGH_DocumentObject target in c.Targets)
                    {
                        internal_c.AddTarget(graph.getNodeByData(target.InstanceGuid).GHObject);
                    }
                    internal_controllers.Add(internal_c);
                }
            }
            else
            {
                // With save, the caller's controller list itself is handed over, still targeting
                // the original objects.
                internal_controllers = controllers;
            }
            #endregion

            // Hands the graph, working doc, external parameters and controllers to the
            // IteratorDocument in one call.
            document.SetData(graph, doc, internal_propagates, internal_receivers, internal_controllers);
        }

        /// <summary>
        /// This overload creates a new IteratorDocument, fills it through the in-place overload and
        /// returns it.
        /// </summary>
        public IteratorDocument BuildDocument(List<Guid> excludeObjectInstances, List<ParameterWrapper> propagates,
            List<ParameterWrapper> receivers, List<IterController> controllers, GH_Document doc, bool onlyRelevantObjects, bool save)
        {
            IteratorDocument document = new IteratorDocument();
            BuildDocument(document, excludeObjectInstances, propagates, receivers, controllers, doc, onlyRelevantObjects, save);
            return document;
        }
    }
}
