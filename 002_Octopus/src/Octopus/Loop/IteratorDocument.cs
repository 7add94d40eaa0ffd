/*
 * Keeps a graph of IterNode and IterEdge objects built over an internal Grasshopper document,
 * together with external propagate and receiver parameters, surrogates and controllers, each with
 * an id lookup map. Every editing call (connections, nodes, propagates, receivers, surrogates,
 * list setters) ends in onChanged, which raises Changed and then rebuilds the global evaluation
 * and execution contexts from the current state. BuildEvaluationUnit and PrepareThreadData derive
 * per-unit contexts and per-thread duplicated documents from that global state. Hit-testing uses
 * the parameter maps that RegisterParameters fills during SetData. Write and Read store the
 * Grasshopper document plus the propagates and receivers in chunks, and Read ends by calling
 * SetData.
 */
using Grasshopper.Kernel;
using GH_IO.Serialization;
using Octopus.Loop.graph;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Rhino;

namespace Octopus.Loop
{
    public class IteratorDocument
    {
        /// <summary>
        /// Returns true when doc is the same object as the internal document; otherwise the answer
        /// comes from DocumentComparator.DocumentsEqual for this document.
        /// </summary>
        public bool DetectChanges(GH_Document doc)
        {
            if (doc == internalDocument)
            {
                return true;
            }

            DocumentComparator comp = new DocumentComparator(this);
            return comp.DocumentsEqual(doc);
        }
        /// <summary>
        /// Selects which grips FindParameter searches. INOUT searches the input side first and the
        /// output side only if nothing matched there.
        /// </summary>
        public enum PARAM_SIDE
        {
            IN,
            OUT,
            INOUT
        }

        /// <summary>
        /// Rebuilds both global contexts, evaluation first because the execution context is built
        /// from it. Exceptions are only logged. If EvaluationContext.build throws, the previous
        /// evaluation context stays. If ExecutionContext.build throws, the new evaluation context
        /// is already stored and the execution field already holds the new object.
        /// </summary>
        protected virtual void UpdateGlobalEvalContext()
        {
            try
            {
                globalEvaluationContext = EvaluationContext.build(this);

                globalExecutionContext = new ExecutionContext();
                globalExecutionContext.build(globalEvaluationContext);
            }
            catch (Exception e)
            {
                RhinoApp.WriteLine(e.ToString());
            }

        }

        public void BuildCodeData()
        {
            IterNode[] n = Nodes;
            for (int i = 0; i < n.Length; i++)
            {

            }
        }

        /// <summary>
        /// Derives a unit's evaluation from the global context, building that context lazily on
        /// first use. Afterwards the unit's state reflects the worst message severity. A thrown
        /// exception turns into an Error state plus its message rather than propagating; only a
        /// missing global context throws out of this method.
        /// </summary>
        public void BuildEvaluationUnit(EvaluationUnit unit)
        {
            if (globalEvaluationContext == null)
            {
                UpdateGlobalEvalContext();
            }
            if (globalEvaluationContext == null)
            {
                throw new InvalidOperationException("Global evaluation unit invalid");
            }


            // Reset before evaluating, so neither a Ready state nor messages from an earlier build
            // survive a failed or partial run.
            unit.State = EvaluationUnit.UnitState.NotReady;
            unit.Messages.clearMessages();
            try
            {
                // The unit's id collections are snapshotted into arrays, which are the id form
                // buildEvaluation takes for propagates, receivers and controllers.
                string[] propagateIds = unit.Propagates.ToArray();
                string[] receiverIds = unit.Receivers.ToArray();
                string[] controllerIds = unit.Controllers.ToArray();
                EvaluationResult res = globalEvaluationContext.buildEvaluation(propagateIds, receiverIds, controllerIds);

                unit.Messages.set(res.Messages);
                // Errors outrank warnings. A result with both becomes Error, and only a message
                // set with neither becomes Ready.
                if (res.Messages.ContainsError)
                {
                    unit.State = EvaluationUnit.UnitState.Error;
                }
                else if (res.Messages.ContainsWarning)
                {
                    unit.State = EvaluationUnit.UnitState.Warning;
                }
                else
                {
                    unit.State = EvaluationUnit.UnitState.Ready;
                }
                // When the result has no context, the unit keeps whatever EvaluationContext and
                // ExecutionContext it already had, even though its state was updated above.
                if (res.Context != null)
                {
                    var context = res.Context;
                    unit.EvaluationContext = context;
                    var execContext = new ExecutionContext();
                    execContext.build(context);
                    unit.ExecutionContext = execContext;
                }
            }
            catch (Exception e)
            {
                unit.State = EvaluationUnit.UnitState.Error;
                unit.Messages.addError(e.Message);
            }
        }

        /// <summary>
        /// Thread data is only prepared for a Ready unit with a context and at least two threads.
        /// With num_threads of 0 or 1, LWDocuments on the context is left untouched.
        /// </summary>
        public void PrepareThreadData(EvaluationUnit unit, int num_threads)
        {
            if (unit == null)
                return;
            if (num_threads < 2)
                return;

            if (unit.State != EvaluationUnit.UnitState.Ready)
                return;
            if (unit.EvaluationContext == null)
                return;

            PrepareThreadData(unit.EvaluationContext, num_threads);
        }
        /// <summary>
        /// Makes num_threads independent copies of the part of the network that takes part in the
        /// evaluation, so each thread can solve its own Grasshopper objects. Each copy is wrapped
        /// in a LightWeightDocument with maps from graph node id, propagate id and receiver id to
        /// the copied objects. The result replaces ectx.LWDocuments.
        /// </summary>
        public void PrepareThreadData(EvaluationContext ectx, int num_threads)
        {
            List<IGH_DocumentObject> objects = new List<IGH_DocumentObject>();
            Dictionary<Guid, long> guid_to_nodeId = new Dictionary<Guid, long>();
            // Only nodes in the Eval or DataProvider state are copied. The guid map later
            // translates each copied object back to its graph node id.
            foreach (var kp in ectx.NodeStates)
            {
                IterNode n = (IterNode)graph.getNode(kp.Key);
                if (kp.Value == EvaluationContext.NodeEvalState.Eval || kp.Value == EvaluationContext.NodeEvalState.DataProvider)
                {
                    objects.Add(n.GHObject);
                    // Dictionary.Add throws if two selected nodes share one Grasshopper object
                    // guid.
                    guid_to_nodeId.Add(n.GHObject.InstanceGuid, n.Id);
                }
            }
            List<LightWeightDocument> docs = new List<LightWeightDocument>();
            for (int i = 0; i < num_threads; i++)
            {
                // A fresh duplicate per iteration, so no two threads share a Grasshopper object.
                // For example, num_threads 4 yields four separate documents.
                GH_Document doc = NetworkDuplicator.duplicateObjects(objects);
                Dictionary<string, IGH_Param> propagate_map = new Dictionary<string, IGH_Param>();
                Dictionary<string, IGH_Param> receiver_map = new Dictionary<string, IGH_Param>();

                for (int j = 0; j < ectx.Propagates.Length; j++)
                {
                    // The original external parameter is taken from this document's propagate map
                    // by the context's id, and an id missing from the map throws
                    // KeyNotFoundException. Its copy is then wired to the duplicated recipients.
                    IGH_Param orig = propagateParamMap[ectx.Propagates[j].Id].GHParam;
                    IGH_Param copy = (IGH_Param)NetworkDuplicator.duplicateObject(orig);
                    propagate_map.Add(ectx.Propagates[j].Id, copy);

                    for (int k = 0; k < orig.Recipients.Count; k++)
                    {
                        IGH_Param rec = orig.Recipients[k];
                        // Recipients are matched in the copy by InstanceGuid, so the duplicate
                        // must keep the guids of the originals. A recipient that is not in the
                        // copy, for instance one whose node was not selected above, is only logged
                        // and left unwired.
                        IGH_Param targ = doc.FindParameter(rec.InstanceGuid);
                        if (targ != null)
                        {
                            targ.Sources.Add(copy);
                            copy.Recipients.Add(targ);
                        }
                        else
                        {
                            RhinoApp.WriteLine("duplication failed.");
                        }
                    }
                }
                // Mirrors the propagate step in the other direction: each receiver copy is added
                // as a recipient of the duplicated sources that fed the original receiver.
                for (int j = 0; j < ectx.Receivers.Length; j++)
                {
                    IGH_Param orig = receiverParamMap[ectx.Receivers[j].Id].GHParam;
                    IGH_Param copy = (IGH_Param)NetworkDuplicator.duplicateObject(orig);
                    receiver_map.Add(ectx.Receivers[j].Id, copy);

                    for (int k = 0; k < orig.Sources.Count; k++)
                    {
                        IGH_Param rec = orig.Sources[k];
                        IGH_Param targ = doc.FindParameter(rec.InstanceGuid);
                        if (targ != null)
                        {
                            targ.Recipients.Add(copy);
                            copy.Sources.Add(targ);
                        }
                        else
                        {
                            RhinoApp.WriteLine("duplication failed.");
                        }
                    }

                }
                // Keys each copied object by its graph node id through the guid map. Every object
                // in the copy must have a guid from the selected set and must be an
                // IGH_ActiveObject, or the lookup or cast throws.
                Dictionary<long, IGH_ActiveObject> subMap = new Dictionary<long, IGH_ActiveObject>();
                for (int j = 0; j < doc.Objects.Count; j++)
                {
                    subMap.Add(guid_to_nodeId[doc.Objects[j].InstanceGuid], (IGH_ActiveObject)doc.Objects[j]);
                }

                LightWeightDocument lightWeight = new LightWeightDocument(doc, subMap, propagate_map, receiver_map);
                docs.Add(lightWeight);
            }
            ectx.LWDocuments = docs;
        }


        /// <summary>
        /// Selects the nodes whose state is neither Eval nor DataProvider, which is the complement
        /// of the set PrepareThreadData copies. It wraps the context's propagates and receivers
        /// with this document's Grasshopper parameters and builds a sub-document and an evaluation
        /// context from them.
        /// </summary>
        public void ExtractEvaluation(EvaluationContext ectx)
        {
            if (ectx == null)
            {
                return;
            }
            List<Guid> subGuidIds = new List<Guid>();
            foreach (KeyValuePair<long, EvaluationContext.NodeEvalState> kp in ectx.NodeStates)
            {
                IterNode n = (IterNode)graph.getNode(kp.Key);
                if (kp.Value != EvaluationContext.NodeEvalState.Eval && kp.Value != EvaluationContext.NodeEvalState.DataProvider)
                {
                    subGuidIds.Add(n.GHObject.InstanceGuid);
                }
            }

            List<ParameterWrapper> subPropagates = new List<ParameterWrapper>();
            List<ParameterWrapper> subReceivers = new List<ParameterWrapper>();
            for (int i = 0; i < ectx.Propagates.Length; i++)
            {
                // The wrappers keep the context's ids but take the Grasshopper parameter from this
                // document's map, so every id in the context must be registered here.
                subPropagates.Add(new ParameterWrapper(ectx.Propagates[i].Id, this.propagateParamMap[ectx.Propagates[i].Id].GHParam));
            }
            for (int i = 0; i < ectx.Receivers.Length; i++)
            {
                subReceivers.Add(new ParameterWrapper(ectx.Receivers[i].Id, this.receiverParamMap[ectx.Receivers[i].Id].GHParam));
            }

            DocumentBuilder docBuilder = new DocumentBuilder();
            // The sub-document is built from the selected guids and the internal Grasshopper
            // document, with no controllers.
            IteratorDocument subDoc = docBuilder.BuildDocument(subGuidIds, subPropagates, subReceivers, null, internalDocument, true, false);
            EvaluationContext.build(subDoc);

        }

        /// <summary>
        /// New ParameterWrapper objects are made for every propagate and receiver, but they point
        /// at the same Grasshopper parameters. The controller list is passed as the same reference,
        /// so the returned document shares parameters and controllers with this one while building
        /// from an empty guid list.
        /// </summary>
        public IteratorDocument Duplicate()
        {
            List<ParameterWrapper> copyPropagates = new List<ParameterWrapper>();
            List<ParameterWrapper> copyReceivers = new List<ParameterWrapper>();
            for (int i = 0; i < propagateParams.Count; i++)
            {
                copyPropagates.Add(new ParameterWrapper(propagateParams[i].Id, propagateParams[i].GHParam));
            }
            for (int i = 0; i < receiverParams.Count; i++)
            {
                copyReceivers.Add(new ParameterWrapper(receiverParams[i].Id, receiverParams[i].GHParam));
            }

            DocumentBuilder builder = new DocumentBuilder();
            IteratorDocument sub = builder.BuildDocument(new List<Guid>(), copyPropagates, copyReceivers, controllers, internalDocument, false, false);
            return sub;
        }

        /// <summary>
        /// Starts as an empty graph so Nodes, Edges and Graph work before SetData, which replaces
        /// it.
        /// </summary>
        private Graph<IterNode, IterEdge, double> graph = new Graph<IterNode, IterEdge, double>();

        /***************************************
        * Input and output parameters
        ***************************************/
        private List<ExternalParameter> propagateParams;
        /// <summary>
        /// Lookup maps by id. They are filled in SetData and kept up to date by addPropagate and
        /// addReceiver.
        /// </summary>
        private Dictionary<string, ExternalParameter> propagateParamMap;
        /// <summary>
        /// Surrogates have no id map and are not written by Write. SetData and Read start them
        /// empty, and they are only added through addSurrogate.
        /// </summary>
        private List<IterSurrogate> surrogate_propagates;

        private List<ExternalParameter> receiverParams;
        /// <summary>
        /// Filled in SetData and updated by addReceiver; GetReceiver reads only this map.
        /// </summary>
        private Dictionary<string, ExternalParameter> receiverParamMap;

        private List<IterController> controllers;
        /// <summary>
        /// GetController reads only this map, which is filled from the list handed to SetData.
        /// </summary>
        private Dictionary<string, IterController> controllerMap;
        /***************************************
        * Collection of shortcut paramter references
        ***************************************/

        Dictionary<Guid, NodeParameter> in_parameter_id_map;
        /// <summary>
        /// Both maps are keyed by the Grasshopper parameter's InstanceGuid. They stay null until
        /// RegisterParameters runs from SetData, so after the parameterless constructor both
        /// FindParameter overloads throw.
        /// </summary>
        Dictionary<Guid, NodeParameter> out_parameter_id_map;

        /***************************************
        * Connection to a grasshopper document
        * it might be superflous, but there is no 
        * clean way to use a abstracted algorithm for
        * building the grasshopper document. 
        ***************************************/
        private GH_Document internalDocument;

        /// <summary>
        /// Rebuilt on every onChanged and built lazily by BuildEvaluationUnit and
        /// removeDisconnectedNodes; null until one of these runs successfully.
        /// </summary>
        private EvaluationContext globalEvaluationContext;
        private ExecutionContext globalExecutionContext;

        /// <summary>
        /// Creates an empty document. The graph has no registered parameters, surrogate_propagates
        /// starts empty and no evaluation context exists until SetData is called.
        /// </summary>
        public IteratorDocument()
        {
            internalDocument = new GH_Document();
            propagateParams = new List<ExternalParameter>();
            receiverParams = new List<ExternalParameter>();
            controllers = new List<IterController>();
            propagateParamMap = new Dictionary<string, ExternalParameter>();
            receiverParamMap = new Dictionary<string, ExternalParameter>();
            controllerMap = new Dictionary<string, IterController>();
            surrogate_propagates = new List<IterSurrogate>();
        }

        /// <summary>
        /// Does all of its setup through SetData, so this constructor also builds the parameter
        /// maps and the global contexts.
        /// </summary>
        public IteratorDocument(Graph<IterNode, IterEdge, double> gr, GH_Document internalDocument, List<ExternalParameter> props, List<ExternalParameter> recs, List<IterController> contrs)
        {
            SetData(gr, internalDocument, props, recs, contrs);
        }
        /// <summary>
        /// Replaces all state in one step and does not raise Changed. The lists are stored as
        /// given, so later addPropagate or addReceiver calls grow the caller's lists too. A
        /// duplicate Id in props, recs or contrs makes Dictionary.Add throw after some fields are
        /// already replaced. The maps are built before RegisterParameters and the global context
        /// rebuild run.
        /// </summary>
        public void SetData(Graph<IterNode, IterEdge, double> gr, GH_Document internalDocument, List<ExternalParameter> props, List<ExternalParameter> recs, List<IterController> contrs)
        {
            this.graph = gr;
            propagateParams = props;
            receiverParams = recs;
            this.internalDocument = internalDocument;
            controllers = contrs;
            //create look up maps
            propagateParamMap = new Dictionary<string, ExternalParameter>();
            receiverParamMap = new Dictionary<string, ExternalParameter>();
            controllerMap = new Dictionary<string, IterController>();
            foreach (var p in props)
            {
                propagateParamMap.Add(p.Id, p);
            }
            foreach (var p in recs)
            {
                receiverParamMap.Add(p.Id, p);
            }
            foreach (var p in contrs)
            {
                controllerMap.Add(p.Id, p);
            }
            // Surrogates from before SetData are dropped.
            surrogate_propagates = new List<IterSurrogate>();

            //create internal optimized references
            RegisterParameters();
            UpdateGlobalEvalContext();
            BuildCodeData();
        }

        /// <summary>
        /// Raised by onChanged after a successful edit, before the global contexts are rebuilt.
        /// </summary>
        public event DocumentChangedEventHandler Changed;

        public GH_Document InternalDocument
        {
            get { return internalDocument; }
        }

        /// <summary>
        /// Removes every node the global context marks NoEval. Each graph node must have an entry
        /// in NodeStates or the indexer throws. Nodes are collected first and removed in one
        /// removeNodes call, which raises a single Changed and a single rebuild.
        /// </summary>
        public void removeDisconnectedNodes()
        {
            if (globalEvaluationContext == null)
                UpdateGlobalEvalContext();
            if (globalEvaluationContext == null)
                return;
            List<IterNode> all_nodes = this.graph.Nodes;
            List<IterNode> remove_nodes = new List<IterNode>(); ;
            for (int n = 0; n < all_nodes.Count; n++)
            {
                if (globalEvaluationContext.NodeStates[all_nodes[n].Id] == EvaluationContext.NodeEvalState.NoEval)
                {
                    remove_nodes.Add(all_nodes[n]);
                }
            }
            removeNodes(remove_nodes);
        }
        /// <summary>
        /// Handles four cases. Two node parameters become a graph edge between their owners. A node
        /// end paired with a surrogate or external parameter is registered as a target on that
        /// non-node end. Two non-node ends do nothing and return false. A non-node end that is
        /// neither surrogate nor external fails the cast; the exception is logged and false is
        /// returned. Changed fires only on success.
        /// </summary>
        public bool addConnection(IterParameter source, IterParameter target)
        {
            bool success = false;
            try
            {
                if (source is NodeParameter && target is NodeParameter)
                {
                    success = graph.addEdge(new IterEdge(((NodeParameter)source).Owner, ((NodeParameter)target).Owner,
                            (NodeParameter)source, (NodeParameter)target));
                }
                else if (source is NodeParameter)
                {
                    if (target is SurrogateParameter)
                    {
                        var surr_target = (SurrogateParameter)target;
                        // The node parameter is added as a target of the surrogate whichever way
                        // round the wire was drawn.
                        success = surr_target.addTarget((NodeParameter)source);
                    }
                    else
                    {
                        var ext_target = (ExternalParameter)target;
                        // Any non-node end that is not a surrogate is assumed to be an
                        // ExternalParameter.
                        success = ext_target.AddTarget((NodeParameter)source, true);
                    }
                }
                else if (target is NodeParameter)
                {
                    if (source is SurrogateParameter)
                    {
                        var surr_source = (SurrogateParameter)source;
                        success = surr_source.addTarget((NodeParameter)target);
                    }
                    else
                    {
                        var ext_source = (ExternalParameter)source;
                        success = ext_source.AddTarget((NodeParameter)target, true);
                    }
                }
            }
            catch (Exception e)
            {
                RhinoApp.WriteLine(e.Message);
            }

            if (success)
                onChanged(EventArgs.Empty);

            return success;
        }

        /// <summary>
        /// As in addConnection, a surrogate end has its target removed; any other non-node end is
        /// an ExternalParameter.
        /// </summary>
        public bool removeConnection(IterParameter source, IterParameter target)
        {
            bool success = false;
            try
            {
                if (source is NodeParameter && target is NodeParameter)
                {
                    IterNode nSrc = ((NodeParameter)source).Owner;
                    IterNode nTarg = ((NodeParameter)target).Owner;
                    // A new edge with the same ends is built only as a search key; when no equal
                    // edge exists the method returns false without raising Changed.
                    IterEdge tar = graph.findEqualEdge(new IterEdge(nSrc, nTarg, (NodeParameter)source, (NodeParameter)target));
                    if (tar == null)
                        return false;
                    success = graph.removeEdge(tar);
                }
                else if (source is NodeParameter)
                {
                    success = target is SurrogateParameter ? ((SurrogateParameter)target).removeTarget((NodeParameter)source) : ((ExternalParameter)target).RemoveTarget((NodeParameter)source, true);
                }
                else if (target is NodeParameter)
                {
                    success = source is SurrogateParameter ? ((SurrogateParameter)source).removeTarget((NodeParameter)target) : ((ExternalParameter)source).RemoveTarget((NodeParameter)target, true);
                }
            }
            catch (Exception e)
            {

                RhinoApp.WriteLine(e.Message);
            }

            if (success)
                onChanged(EventArgs.Empty);

            return success;
        }

        /// <summary>
        /// Deregistration and Changed run even when graph.removeNode reports failure. An exception
        /// skips the rest and is logged, and no event is raised.
        /// </summary>
        public bool removeNode(IterNode node)
        {
            bool success = false;
            try
            {
                success = graph.removeNode(node);
                DeregisterParameter(node);
                onChanged(EventArgs.Empty);
            }
            catch (Exception e)
            {

                RhinoApp.WriteLine(e.Message);
            }
            return success;
        }

        /// <summary>
        /// Always returns true. An exception stops the loop at that node, leaving earlier nodes
        /// removed, and Changed is still raised once at the end.
        /// </summary>
        public bool removeNodes(List<IterNode> nodes)
        {
            try
            {
                for (int i = 0; i < nodes.Count; i++)
                {
                    graph.removeNode(nodes[i]);
                    DeregisterParameter(nodes[i]);
                }
            }
            catch (Exception e)
            {

                RhinoApp.WriteLine(e.Message);
            }
            onChanged(EventArgs.Empty);
            return true;
        }


        /// <summary>
        /// Both the list and the id map are updated, so GetPropagate finds this parameter.
        /// </summary>
        public bool addPropagate(ExternalParameter prop)
        {
            // List.Contains compares with Equals. A different object with an Id already used
            // passes this check, so both end up in the list while the map points only at the newer
            // one.
            if (propagateParams.Contains(prop))
                return false;
            propagateParams.Add(prop);
            propagateParamMap[prop.Id] = prop;
            onChanged(EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Returns false if the surrogate is already in the list.
        /// </summary>
        public bool addSurrogate(IterSurrogate sg)
        {
            // Surrogates go only into the list, since they have no id map.
            if (surrogate_propagates.Contains(sg))
                return false;
            surrogate_propagates.Add(sg);
            onChanged(EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Same rules as addPropagate, applied to the receiver list and map.
        /// </summary>
        public bool addReceiver(ExternalParameter rec)
        {
            if (receiverParams.Contains(rec))
                return false;

            receiverParams.Add(rec);
            receiverParamMap[rec.Id] = rec;
            onChanged(EventArgs.Empty);
            return true;
        }

        public Graph<IterNode, IterEdge, double> Graph
        { get { return graph; } }



        public EvaluationContext GlobalEvaluationContext
        {
            get
            {
                return globalEvaluationContext;
            }
        }

        /// <summary>
        /// Uses the dictionary indexer, so an unknown id throws KeyNotFoundException instead of
        /// returning null; the same holds for GetReceiver and GetController.
        /// </summary>
        public ExternalParameter GetPropagate(string id)
        {
            return propagateParamMap[id];
        }
        public ExternalParameter GetReceiver(string id)
        {
            return receiverParamMap[id];
        }
        public IterController GetController(string id)
        {
            return controllerMap[id];
        }
        /**********************************************************
        * GETTERS & SETTERS
        **********************************************************/

        public List<ExternalParameter> Propagate
        {
            get
            {
                return propagateParams;
            }
            // Replaces the list and raises Changed, but propagateParamMap is not rebuilt, so
            // GetPropagate and PrepareThreadData still resolve ids through the old map. The same
            // applies to the Receive and Controllers setters and their maps.
            set { propagateParams = value; onChanged(EventArgs.Empty); }
        }
        public List<IterController> Controllers
        {
            get
            {
                return controllers;
            }
            set { controllers = value; onChanged(EventArgs.Empty); }
        }

        public List<IterSurrogate> Surrogates
        {
            get
            {
                return surrogate_propagates;
            }
        }

        public List<ExternalParameter> Receive
        {
            get
            {
                return receiverParams;
            }
            set { receiverParams = value; onChanged(EventArgs.Empty); }
        }

        /// <summary>
        /// Handlers run before UpdateGlobalEvalContext, so inside a Changed handler
        /// GlobalEvaluationContext still reflects the state before the edit.
        /// </summary>
        protected virtual void onChanged(EventArgs e)
        {
            if (Changed != null)
                Changed(this, e);
            UpdateGlobalEvalContext();
        }

        /// <summary>
        /// Removes a node's input and output parameters from the guid maps so hit-testing no longer
        /// finds them. The maps must already exist.
        /// </summary>
        private void DeregisterParameter(IterNode n)
        {
            for (int i = 0; i < n.InParams.Length; i++)
            {
                if (in_parameter_id_map.ContainsKey(n.InParams[i].GHParam.InstanceGuid))
                {
                    in_parameter_id_map.Remove(n.InParams[i].GHParam.InstanceGuid);
                }
            }
            for (int i = 0; i < n.OutParams.Length; i++)
            {
                if (out_parameter_id_map.ContainsKey(n.OutParams[i].GHParam.InstanceGuid))
                {
                    out_parameter_id_map.Remove(n.OutParams[i].GHParam.InstanceGuid);
                }
            }
        }

        /// <summary>
        /// Rebuilds both maps from scratch over the current graph nodes, skipping null nodes. When
        /// two parameters share a guid, the first one seen is kept. If the graph is null the maps
        /// keep their previous value, which may still be null.
        /// </summary>
        private void RegisterParameters()
        {
            if (graph == null)
                return;
            in_parameter_id_map = new Dictionary<Guid, NodeParameter>();
            out_parameter_id_map = new Dictionary<Guid, NodeParameter>();
            foreach (IterNode n in graph.getNodesT())
            {
                if (!(n == null))
                {
                    for (int i = 0; i < n.InParams.Length; i++)
                    {
                        if (!in_parameter_id_map.ContainsKey(n.InParams[i].GHParam.InstanceGuid))
                        {
                            in_parameter_id_map.Add(n.InParams[i].GHParam.InstanceGuid, n.InParams[i]);
                        }
                    }
                    for (int i = 0; i < n.OutParams.Length; i++)
                    {
                        if (!out_parameter_id_map.ContainsKey(n.OutParams[i].GHParam.InstanceGuid))
                        {
                            out_parameter_id_map.Add(n.OutParams[i].GHParam.InstanceGuid, n.OutParams[i]);
                        }
                    }
                }
            }
        }

        public void analyze()
        {

        }

        /**********************************************************
        * Return all static object within a specified area of
        * the window.
        * 
        * Does not contain Propagate and Receivers, because
        * this function is supposed for selection.
        **********************************************************/
        public List<IteratorObjectLayout> GetObjectsInArea(RectangleF area, bool touching)
        {
            // Collects node and surrogate layouts that insideArea accepts. An exception is logged
            // and the layouts gathered so far are returned.
            List<IteratorObjectLayout> objects = new List<IteratorObjectLayout>();
            try
            {
                IterNode[] nodes = Nodes;
                foreach (IterNode n in nodes)
                {
                    if (n.Layout.insideArea(area, touching))
                        objects.Add(n.Layout);
                }

                foreach (IterSurrogate sur in surrogate_propagates)
                {
                    if (sur.Layout.insideArea(area, touching))
                        objects.Add(sur.Layout);
                }
            }
            catch (Exception e)
            {
                RhinoApp.WriteLine(e.ToString());
            }
            return objects;
        }

        /**********************************************************
        * Find input paramter that is at the specified position
        * withing a given tolerence radius
        **********************************************************/
        public IterParameter FindParameter(PointF pt, float rad, PARAM_SIDE side)
        {
            // The squared radius is compared with squared distances, so no square root is taken
            // and the boundary counts as a hit. For example, rad 5 gives 25, and a grip offset by
            // (3, 4) gives 9 + 16 = 25, which is returned.
            double sqRad = (double)rad * rad;
            NodeParameter[] allInputs;
            if (in_parameter_id_map == null || out_parameter_id_map == null)
            {
                throw new Exception("Getting paramter failed (maps are null). Call registerParameters()first.");
            }
            // The input side checks node input grips, then receivers, then surrogate parameters.
            // The first grip within the radius is returned, not the nearest one, in map
            // enumeration and list order.
            if (side == PARAM_SIDE.IN || side == IteratorDocument.PARAM_SIDE.INOUT)
            {
                allInputs = new NodeParameter[in_parameter_id_map.Count];
                in_parameter_id_map.Values.CopyTo(allInputs, 0);

                for (int i = 0; i < allInputs.Length; i++)
                {
                    PointF p = allInputs[i].GHParam.Attributes.InputGrip;
                    if ((p.X - pt.X) * (p.X - pt.X) + (p.Y - pt.Y) * (p.Y - pt.Y) <= sqRad)
                    {
                        return allInputs[i];
                    }
                }
                for (int i = 0; i < receiverParams.Count; i++)
                {
                    PointF p = receiverParams[i].GetGrip();
                    if ((p.X - pt.X) * (p.X - pt.X) + (p.Y - pt.Y) * (p.Y - pt.Y) <= sqRad)
                    {
                        return receiverParams[i];
                    }
                }
                for (int i = 0; i < surrogate_propagates.Count; i++)
                {
                    PointF p = surrogate_propagates[i].Parameter.GetGrip();
                    if ((p.X - pt.X) * (p.X - pt.X) + (p.Y - pt.Y) * (p.Y - pt.Y) <= sqRad)
                    {
                        return surrogate_propagates[i].Parameter;
                    }
                }
            }
            // The output side checks node output grips and then propagates; surrogates are
            // searched only on the input side.
            if (side == PARAM_SIDE.OUT || side == IteratorDocument.PARAM_SIDE.INOUT)
            {
                allInputs = new NodeParameter[out_parameter_id_map.Count];
                out_parameter_id_map.Values.CopyTo(allInputs, 0);
                for (int i = 0; i < allInputs.Length; i++)
                {
                    PointF outp = allInputs[i].GHParam.Attributes.OutputGrip;
                    if ((outp.X - pt.X) * (outp.X - pt.X) + (outp.Y - pt.Y) * (outp.Y - pt.Y) <= sqRad)
                    {
                        return allInputs[i];
                    }
                }
                for (int i = 0; i < propagateParams.Count; i++)
                {
                    PointF p = propagateParams[i].GetGrip();
                    if ((p.X - pt.X) * (p.X - pt.X) + (p.Y - pt.Y) * (p.Y - pt.Y) <= sqRad)
                    {
                        return propagateParams[i];
                    }
                }

            }
            return null;
        }

        /**********************************************************
        * Finds an static wire at the specified position
        **********************************************************/
        public IterEdge FindWireAtPoint(PointF pt, float rad)
        {
            // Returns the first edge whose layout contains the point. The order is that of
            // graph.Edges.
            List<IterEdge> edges = this.Edges;
            for (int i = 0; i < edges.Count; i++)
            {
                if (edges[i].Layout.contains(pt))
                {
                    return edges[i];
                }
            }
            return null;
        }

        /// <summary>
        /// A direct guid lookup that returns null when nothing is found. INOUT tries the input map
        /// first and falls back to the output map.
        /// </summary>
        public NodeParameter FindParameter(Guid id, PARAM_SIDE side)
        {
            NodeParameter p = null;
            if (in_parameter_id_map == null || out_parameter_id_map == null)
            {
                throw new Exception("Getting paramter failed (maps are null). Call registerParameters()first.");
            }
            if (side == PARAM_SIDE.IN)
            {
                in_parameter_id_map.TryGetValue(id, out p);
            }
            else if (side == PARAM_SIDE.OUT)
            {
                out_parameter_id_map.TryGetValue(id, out p);
            }
            else if (side == PARAM_SIDE.INOUT)
            {
                in_parameter_id_map.TryGetValue(id, out p);
                if (p == null)
                {
                    out_parameter_id_map.TryGetValue(id, out p);
                }
            }
            return p;
        }

        /**********************************************************
        * Check for intersects of  object layout and position
        * 
        **********************************************************/
        public IteratorObjectLayout FindObjectAtPoint(PointF pt)
        {
            // Nodes are tested before surrogates. A node without a layout is logged and stops the
            // whole search with null, even if a later node or surrogate would match.
            if (graph == null)
                return null;
            IterNode[] nodes = graph.getNodesT();
            if (nodes == null)
                return null;
            for (int i = 0; i < nodes.Length; i++)
            {
                IteratorObjectLayout l = nodes[i].Layout;

                if (l == null)
                {
                    RhinoApp.WriteLine("error: node does not have a valid layout");
                    return null;
                }
                if (l.boundContain(pt))
                {
                    return l;
                }
            }
            for (int i = 0; i < surrogate_propagates.Count; i++)
            {
                if (surrogate_propagates[i].Layout.boundContain(pt))
                {
                    return surrogate_propagates[i].Layout;
                }
            }

            return null;
        }

        public IterNode[] Nodes
        {
            get { return graph.getNodesT(); }
        }
        public List<IterEdge> Edges
        {
            get { return graph.Edges; }
        }


        /*****************************
         * Serialization Components
         * ***************************/

        public bool Write(GH_IWriter writer)
        {
            // The chunk layout is iteratorDocument, containing ghdoc, then propagates and
            // receivers, each with a count and indexed child chunks. Read expects exactly this.
            // Surrogates and controllers are not written.
            GH_IWriter chunk = writer.CreateChunk("iteratorDocument");
            GH_IWriter ghdoc_chunk = chunk.CreateChunk("ghdoc");
            internalDocument.Write(ghdoc_chunk);

            GH_IWriter prop_chunk = chunk.CreateChunk("propagates");
            GH_IWriter rec_chunk = chunk.CreateChunk("receivers");
            //Propagates
            prop_chunk.SetInt32("count", Propagate.Count);
            for (int i = 0; i < Propagate.Count; i++)
            {
                ExternalParameter p = Propagate[i];
                GH_IWriter child_chunk = prop_chunk.CreateChunk("propagate", i);
                WriteParameter(child_chunk, p);
            }
            //Receivers
            rec_chunk.SetInt32("count", Receive.Count);
            for (int i = 0; i < Receive.Count; i++)
            {
                ExternalParameter p = Receive[i];
                GH_IWriter child_chunk = rec_chunk.CreateChunk("receiver", i);
                WriteParameter(child_chunk, p);
            }
            return true;

        }

        /// <summary>
        /// Rebuilds everything from the chunks written by Write. Any missing chunk or failed check
        /// returns false before SetData, so this document stays unchanged on failure. Controllers
        /// always come back empty and surrogates are cleared by SetData.
        /// </summary>
        public bool Read(GH_IReader reader)
        {
            GH_IReader chunk = reader.FindChunk("iteratorDocument");
            if (chunk == null)
                return false;
            GH_IReader ghdoc_chunk = chunk.FindChunk("ghdoc");
            if (ghdoc_chunk == null)
                return false;
            GH_Document ghdoc = new GH_Document();
            if (!ghdoc.Read(ghdoc_chunk))
                return false;
            HashSet<Guid> node_ids = new HashSet<Guid>();


            DocumentBuilder builder = new DocumentBuilder();
            // The graph is built over the objects of the freshly read Grasshopper document, not
            // over the current internal document.
            Graph<IterNode, IterEdge, double> gh_graph = builder.BuildGraph(node_ids, ghdoc.Objects);

            GH_IReader prop_chunk = chunk.FindChunk("propagates");
            GH_IReader rec_chunk = chunk.FindChunk("receivers");
            if (prop_chunk == null || rec_chunk == null)
                return false;

            List<ExternalParameter> propagates = new List<ExternalParameter>();
            List<ExternalParameter> receivers = new List<ExternalParameter>();
            int count = prop_chunk.GetInt32("count");

            for (int i = 0; i < count; i++)
            {
                GH_IReader child_chunk = prop_chunk.FindChunk("propagate", i);
                if (child_chunk == null)
                    return false;// order of reading in equal to writing

                string id;
                Guid guid;
                List<Guid> targets = new List<Guid>();
                if (!ReadParameter(child_chunk, out id, out guid, out targets))
                    return false;
                IGH_Param param = ghdoc.FindParameter(guid);
                if (param == null)
                {
                    return false;
                }

                // A propagate acts as a pure source, so a stored parameter with incoming wires is
                // rejected. Its recipient count must also equal the number of saved targets.
                if (param.Sources.Count != 0)//check for requirment 1
                {
                    RhinoApp.WriteLine("Propagate paramter must not have any sources");
                    return false;
                }
                if (param.Recipients.Count != targets.Count)
                {
                    RhinoApp.WriteLine("Propagate target count miss-match");
                    return false;
                }

                //expose parameter
                ExternalParameter ex_param = new ExternalParameter(id, param, Octopus.Loop.graph.IterParameter.ParamType.Propagate);
                propagates.Add(ex_param);

                //create connections to all target nodes
                // (actually these are parameters on nodes)
                for (int t = 0; t < targets.Count; t++)
                {
                    // Saved targets are matched by position. Recipients[t] must be the same object
                    // as the parameter found by the t-th saved guid, so a change in recipient
                    // order fails the read.
                    IGH_Param tar_param = param.Recipients[t];//this is unsafe - but if there is a grasshopper function for getting ordered inputs
                    // this could be achieved a lot easier
                    Guid tar_guid = targets[t];

                    IGH_Param tar_param_alternative = ghdoc.FindParameter(targets[t]);
                    if (tar_param_alternative == null)
                    {
                        return false;
                    }
                    if (tar_param_alternative != tar_param)
                    {
                        return false;
                    }
                    IGH_DocumentObject obj = GrasshopperGraphUtils.getParameterParent(tar_param);
                    // The target is turned into a graph input parameter by its owner's guid and
                    // its index among the owner's inputs.
                    int input_param_index = GrasshopperGraphUtils.getInputParameterIndex(tar_param, obj);
                    NodeParameter iterTarjParam = gh_graph.getNodeByData(obj.InstanceGuid).InParams[input_param_index];
                    ex_param.AddTarget(iterTarjParam, false);
                }

            }

            count = rec_chunk.GetInt32("count");
            for (int i = 0; i < count; i++)
            {
                GH_IReader child_chunk = rec_chunk.FindChunk("receiver", i);
                if (child_chunk == null)
                    return false;// order of reading in equal to writing

                string id;
                Guid guid;
                List<Guid> targets = new List<Guid>();
                if (!ReadParameter(child_chunk, out id, out guid, out targets))
                    return false;
                IGH_Param param = ghdoc.FindParameter(guid);
                if (param == null)
                {
                    return false;
                }
                // Receivers mirror propagates: no outgoing wires are allowed, and the source count
                // must equal the saved target count.
                if (param.Recipients.Count != 0)//check for requirment 1
                {
                    RhinoApp.WriteLine("Receiver paramter must not have any receipients");
                    return false;
                }
                if (param.Sources.Count != targets.Count)
                {
                    RhinoApp.WriteLine("Receiver source count miss-match");
                    return false;
                }

                //expose parameter
                ExternalParameter ex_param = new ExternalParameter(id, param, Octopus.Loop.graph.IterParameter.ParamType.Receiver);
                receivers.Add(ex_param);

                //create connections to all target nodes
                // (actually these are parameters on nodes)
                for (int t = 0; t < targets.Count; t++)
                {
                    // Matched by position exactly as for propagates, but against Sources and the
                    // owner's output parameters.
                    IGH_Param src_param = param.Sources[t];//this is unsafe - but if there is a grasshopper function for getting ordered inputs
                    // this could be achieved a lot easier
                    Guid tar_guid = targets[t];

                    IGH_Param src_param_alternative = ghdoc.FindParameter(targets[t]);
                    if (src_param_alternative == null)
                    {
                        return false;
                    }
                    if (src_param_alternative != src_param)
                    {
                        return false;
                    }
                    IGH_DocumentObject obj = GrasshopperGraphUtils.getParameterParent(src_param);
                    int outp_param_index = GrasshopperGraphUtils.getOutputParameterIndex(src_param, obj);
                    NodeParameter iterTarjParam = gh_graph.getNodeByData(obj.InstanceGuid).OutParams[outp_param_index];
                    ex_param.AddTarget(iterTarjParam, false);


                }
            }

            // An empty controller list is passed because Write stores no controllers.
            List<IterController> controllers = new List<IterController>();
            SetData(gh_graph, ghdoc, propagates, receivers, controllers);
            return true;
        }

        /// <summary>
        /// Stores the parameter's id, the Grasshopper parameter guid, and the guids of its target
        /// parameters in order; ReadParameter reads the same keys. Always returns true.
        /// </summary>
        private bool WriteParameter(GH_IWriter writer, ExternalParameter parameter)
        {
            writer.SetString("id", parameter.Id);
            writer.SetGuid("paramId", parameter.GHParam.InstanceGuid);
            //Target information
            GH_IWriter target_chunk = writer.CreateChunk("targets");
            target_chunk.SetInt32("count", parameter.Targets.Count);
            for (int i = 0; i < parameter.Targets.Count; i++)
            {
                target_chunk.SetGuid("target", i, parameter.Targets[i].GHParam.InstanceGuid);
            }
            return true;
        }
        /// <summary>
        /// Returns false only when the targets chunk is missing. The id and parameter guid are read
        /// before that check, and whether the guid exists in the document is checked by the caller.
        /// </summary>
        private bool ReadParameter(GH_IReader reader, out string id, out Guid paramId, out List<Guid> targets)
        {
            targets = null;
            id = reader.GetString("id");
            paramId = reader.GetGuid("paramId");
            targets = new List<Guid>();

            //TARGET INFO
            GH_IReader target_chunk = reader.FindChunk("targets");
            if (target_chunk == null)
                return false;
            int tar_count = target_chunk.GetInt32("count");
            for (int tar = 0; tar < tar_count; tar++)
            {
                Guid tar_obj = target_chunk.GetGuid("target", tar);
                targets.Add(tar_obj);
            }
            return true;

        }
    }
}
