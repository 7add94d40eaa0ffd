/*
 * Keeps the editable state of an iterator: a graph of IterNode and IterEdge objects, the external
 * propagate and receiver parameters with id maps, surrogates, controllers and an internal
 * GH_Document. Editing methods change the graph or a parameter's targets and then call onChanged,
 * which raises Changed and rebuilds the global EvaluationContext and ExecutionContext. SetData
 * swaps in all state at once and rebuilds the id maps and the Guid-to-NodeParameter maps, and the
 * FindParameter lookups throw until it has run. Write and Read move this state through GH_IO
 * chunks. BuildEvaluationUnit and PrepareThreadData derive per-unit contexts and per-thread
 * duplicated documents from it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Octopus.ghSharpNeatLib.Iterator.graph;
using GH_IO;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino;
using Octopus.ghSharpNeatLib.Iterator;
using Octopus.ghSharpNeatLib.Iterator.cil;

namespace Octopus.ghSharpNeatLib.Iterator
{
    /// <summary>
    /// Mutable container shared by editing, hit-testing, serialization and evaluation code; none of
    /// its members lock, so it is used from one thread at a time.
    /// </summary>
    public class IteratorDocument
    {
        /// <summary>
        /// Raised by onChanged before the global contexts are rebuilt, so handlers see the changed
        /// graph while GlobalEvaluationContext still holds the previous state.
        /// </summary>
        public event DocumentChangedEventHandler Changed;

        /// <summary>
        /// Nodes are looked up both by their long id (getNode, used with
        /// EvaluationContext.NodeStates) and by the Guid of their Grasshopper object
        /// (getNodeByData, used by Read).
        /// </summary>
        private Graph<IterNode,IterEdge,double> graph;
        private List<ExternalParameter> propagateParams;
        /// <summary>
        /// Keyed by ExternalParameter.Id. It is filled in SetData and addPropagate, so the
        /// Propagate setter does not update it, and GetPropagate throws KeyNotFoundException for ids
        /// that are not in it.
        /// </summary>
        private Dictionary<string, ExternalParameter> propagateParamMap;
        /// <summary>
        /// Not in any map and not serialized; SetData resets it to an empty list. It is still
        /// searched by FindParameter on the input side and by the layout hit tests.
        /// </summary>
        private List<IterSurrogate> surrogate_propagates;
        private List<ExternalParameter> receiverParams;
        /// <summary>
        /// Keyed by ExternalParameter.Id; PrepareThreadData and ExtractEvaluation index it with ids
        /// from an EvaluationContext, so each receiver in a context must be present here or a
        /// KeyNotFoundException is thrown.
        /// </summary>
        private Dictionary<string, ExternalParameter> receiverParamMap;
        private List<IterController> controllers;
        /// <summary>
        /// Filled only in SetData; the Controllers setter replaces the list but leaves this map as
        /// it was.
        /// </summary>
        private Dictionary<string, IterController> controllerMap;

        private Dictionary<Guid, NodeParameter> in_parameter_id_map; //IMPORTANT: before using the mapping, call RegisterParameters()
        /// <summary>
        /// Output-side counterpart of the input map, keyed by the InstanceGuid of each node's
        /// output GH parameter.
        /// </summary>
        private Dictionary<Guid, NodeParameter> out_parameter_id_map;

        /// <summary>
        /// Null until a rebuild succeeds. When EvaluationContext.build throws, the assignment is
        /// skipped, so the previously built context (or null) stays in place.
        /// </summary>
        private EvaluationContext globalEvaluationContext;
        private ExecutionContext globalExecutionContext;


        /**
         * this is the document that contains all neccessary elements for the iterator:
         * - a list of all iteration parameters
         * - a list of all receivers
         * - a graph containing all required objects: propagateParams, also called external propagates
         * and the required algorithm components. this graph does no longer contain receivers
         * - a list of all controllers
         * 
         * also, we need to store the references between the propagat parameters and the algorithm components
         * which must be maintained when the objects should be duplicated
         */
        private GH_Document internalDocument;

        /// <summary>
        /// Starts empty, with empty lists and id maps.
        /// </summary>
        public IteratorDocument()
        {
            // The Guid parameter maps are not created here, so FindParameter throws until SetData
            // has run.
            graph = new Graph<IterNode, IterEdge, double>();
            internalDocument = new GH_Document();
            propagateParams = new List<ExternalParameter>();
            receiverParams = new List<ExternalParameter>();
            controllers = new List<IterController>();
            propagateParamMap = new Dictionary<string, ExternalParameter>();
            receiverParamMap = new Dictionary<string, ExternalParameter>();
            controllerMap = new Dictionary<string, IterController>();
            surrogate_propagates = new List<IterSurrogate>();
        }


        /**
         * Copy Contstructor
         * Members do not get copied, only references are referenced are assigned!
         */
        public IteratorDocument(Graph<IterNode, IterEdge, double> gr, Grasshopper.Kernel.GH_Document internalDocument, List<ExternalParameter> props, List<ExternalParameter> recs, List<IterController> contrs)
        {
            // The lists and graph are stored by reference, so later calls such as addPropagate
            // also change the caller's lists.
            SetData(gr,internalDocument,props,recs,contrs);
        }

        /// <summary>
        /// Replaces everything, rebuilds the id maps and Guid maps, then rebuilds the global
        /// contexts; it does not raise Changed. Dictionary.Add throws ArgumentException on a
        /// duplicate Id, and by then the graph and lists are already replaced.
        /// </summary>
        public void SetData(Graph<IterNode,IterEdge,double> gr, Grasshopper.Kernel.GH_Document internalDocument, List<ExternalParameter> props, List<ExternalParameter> recs, List<IterController> contrs)
        {
            this.graph = gr;
            this.propagateParams = props;

			 
            this.receiverParams = recs;
            this.internalDocument = internalDocument;
            this.controllers = contrs;

            // Fresh maps keep ids of the previous data from staying resolvable.
            propagateParamMap = new Dictionary<string, ExternalParameter>();
            receiverParamMap = new Dictionary<string, ExternalParameter>();
            controllerMap = new Dictionary<string, IterController>();

            foreach (ExternalParameter p in props)
            {
                propagateParamMap.Add(p.Id, p);
            }

            foreach (ExternalParameter e in recs)
            {
                receiverParamMap.Add(e.Id, e);
            }
            foreach (IterController c in contrs)
            {
                controllerMap.Add(c.Id, c);
            }

            // Surrogates are not part of the passed data, so any existing ones are dropped.
            surrogate_propagates = new List<IterSurrogate>();
            
 
            
            // Rebuilds the Guid-to-NodeParameter maps from the new graph; FindParameter and
            // DeregisterParameter depend on them.
            RegisterParameters();
            UpdateGlobalEvalContext();

            BuildCodeData();
        }

        public Grasshopper.Kernel.GH_Document InternalDocument
        {
            get { return internalDocument; }
        }

        /// <summary>
        /// Returns true when doc is this document's own GH_Document instance; otherwise a
        /// DocumentComparator built over this document decides through DocumentsEqual.
        /// </summary>
        public bool DetectChanges(Grasshopper.Kernel.GH_Document doc)
        {
            if (doc == internalDocument)
                return true;

            DocumentComparator dc = new DocumentComparator(this);
            return dc.DocumentsEqual(doc);
        }

        /// <summary>
        /// Exceptions are only written to the Rhino command line, so callers test
        /// GlobalEvaluationContext for null instead of catching.
        /// </summary>
        protected virtual void UpdateGlobalEvalContext()
        {
            try
            {
                globalEvaluationContext = ghSharpNeatLib.Iterator.EvaluationContext.build(this);
                globalExecutionContext = new ExecutionContext();
                globalExecutionContext.build(globalEvaluationContext);
                

            }catch(Exception e)
            {
                RhinoApp.WriteLine(e.ToString());
            }

            


        }

        public void BuildCodeData()
        {
            ComponentAnalyzer analyzer = new ComponentAnalyzer();
        }



        /// <summary>
        /// Builds the global context lazily and throws InvalidOperationException only when it is
        /// still null. The unit is reset to NotReady with cleared messages. Its state then follows
        /// the most severe message: for example, one warning and no error gives Warning. An
        /// exception during evaluation sets Error and adds the exception message.
        /// </summary>
        public void BuildEvaluationUnit(EvaluationUnit unit)
        {
            if(globalEvaluationContext == null)
            {
                UpdateGlobalEvalContext();
            }

            if (globalEvaluationContext == null)
            {
                throw new InvalidOperationException("Global evaluation unit invalid");
            }
                

            unit.State = EvaluationUnit.UnitState.NotReady;
            unit.Messages.clearMessages();


            try
            {
                // The evaluation is limited to the unit's own propagates, receivers and
                // controllers, passed as arrays.
                EvaluationResult eval = globalEvaluationContext.buildEvaluation(unit.Propagates.ToArray(), unit.Receivers.ToArray(), unit.Controllers.ToArray());

                unit.Messages.set(eval.Messages);

                if (eval.Messages.ContainsError)
                    unit.State = EvaluationUnit.UnitState.Error;
                else if (eval.Messages.ContainsWarning)
                    unit.State = EvaluationUnit.UnitState.Warning;
                else
                    unit.State = EvaluationUnit.UnitState.Ready;

                

                // Without a context, the unit keeps whatever EvaluationContext and
                // ExecutionContext it had before this call.
                if (eval.Context != null)
                {
                    EvaluationContext ctx = eval.Context;
                    unit.EvaluationContext = ctx;
                    

                    // Each unit gets its own ExecutionContext built from its evaluation context,
                    // separate from the global one.
                    ExecutionContext execCtx = new ExecutionContext();
                    execCtx.build(ctx);
                    unit.ExecutionContext = execCtx;
                }



            }catch(Exception e)
            {
                unit.State = EvaluationUnit.UnitState.Error;
                unit.Messages.addError(e.Message);
            }
            
            
        }

        /// <summary>
        /// Runs after every successful edit, so a full context rebuild is paid for each change; the
        /// event fires first.
        /// </summary>
        protected virtual void onChanged(EventArgs e)
        {
            if (Changed != null)
                Changed(this, e);

            UpdateGlobalEvalContext();

        }
        
        /// <summary>
        /// Removes every graph node whose state in the global context is NoEval. NodeStates needs
        /// an entry for each node id, because the lookup is not guarded. Returns quietly when no
        /// global context can be built.
        /// </summary>
        public void removeDisconnectedNodes()
        {
            if(globalEvaluationContext == null)
            {
                UpdateGlobalEvalContext();
            }

            if(globalEvaluationContext == null)
            {
                return;
            }

            List<IterNode> nodes = graph.Nodes;
            // Nodes are collected first and removed afterwards, so graph.Nodes is not changed
            // while it is being iterated.
            List<IterNode> remNodes = new List<IterNode>();

            for (int c = 0; c < nodes.Count; c++)
            {
                if(globalEvaluationContext.NodeStates[nodes[c].Id] == EvaluationContext.NodeEvalState.NoEval)
                {
                    remNodes.Add(nodes[c]);
                }
            }

            removeNodes(remNodes);

        }


        /**
         * adds a connection between the given parameters to the inner documents representation. 
         * Ensures correct graph represents the order of evaluation
         */
        public bool addConnection(IterParameter source, IterParameter target)
        {
            // Node-to-node links become graph edges. When exactly one end is a NodeParameter, the
            // other end (surrogate or external) records that node parameter as a target. Two
            // non-node ends leave success false. Any other parameter type fails the
            // ExternalParameter cast, which is caught and logged. Changed is raised only on
            // success.
            bool success = false;
            try
            {
                if (source is NodeParameter && target is NodeParameter)
                    success = graph.addEdge(new IterEdge(((NodeParameter)source).Owner, ((NodeParameter)target).Owner, (NodeParameter)source, (NodeParameter)target));
                else if (source is NodeParameter)
                {
                    if (target is SurrogateParameter)
                    {
                        success = ((SurrogateParameter)target).addTarget((NodeParameter)source);
                    }
                    else
                    {
                        // Read calls AddTarget with false for the same kind of link while
                        // rebuilding a document.
                        success = ((ExternalParameter)target).AddTarget((NodeParameter)source, true);
                    }
                }
                else if (target is NodeParameter)
                {
                    if (source is SurrogateParameter)
                    {
                        success = ((SurrogateParameter)source).addTarget((NodeParameter)target);
                    }
                    else
                    {
                        success = ((ExternalParameter)source).AddTarget((NodeParameter)target, true);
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


        /**
         * Removes the connection between the given parameters in the graph
         */
        public bool removeConnection(IterParameter source, IterParameter target)
        {
            bool success = false;
            try
            {
                if (source is NodeParameter && target is NodeParameter)
                {
                    IterNode sourceNode = ((NodeParameter)source).Owner;
                    IterNode targetNode = ((NodeParameter)target).Owner;
                    // The probe edge is built only to match an existing edge with the same owners
                    // and parameters; when none exists, the method returns false without raising
                    // Changed.
                    IterEdge potEdge = graph.findEqualEdge(new IterEdge(sourceNode, targetNode, (NodeParameter)source, (NodeParameter)target));
                    if (potEdge == null)
                        return false;
                    success = graph.removeEdge(potEdge);
                }
                else if (source is NodeParameter)
                {
                    // As in addConnection, a SurrogateParameter end has its target removed.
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


        /**
         * removes the given node from the represention graph and the documents proteded intermediate graph.
         * The node to be removed should be given as the original node (not a duplicate)
         */
        public bool removeNode(IterNode node)
        {
            // Changed is raised even when graph.removeNode returns false, as long as nothing
            // threw. Deregistering afterwards stops FindParameter from returning the node's
            // parameters.
            bool bRemoved = false;
            try
            {
                bRemoved = graph.removeNode(node);
                this.DeregisterParameter(node);
 
                onChanged(EventArgs.Empty);

            }
            catch (Exception e)
            {
                RhinoApp.WriteLine(e.Message);
            }

            return bRemoved;
        }


        /// <summary>
        /// Returns true in every case. An exception ends the loop at the failing node and is
        /// logged, while earlier removals stay. Changed is then raised once, including for an empty
        /// list.
        /// </summary>
        public bool removeNodes(List<IterNode> nodes)
        {
            try
            {
                for (int i = 0; i < nodes.Count; i++)
                {
                    graph.removeNode(nodes[i]);
                    this.DeregisterParameter(nodes[i]);
                }
                    
            }
            catch(Exception e)
            {
                RhinoApp.WriteLine(e.Message);
            }


            onChanged(EventArgs.Empty);
            return true;

        }


        /**
         * adds the given propagate to the documents list of propagates and sets the document as modified
         */
        public bool addPropagate(ExternalParameter prop)
        {
            // Duplicates are detected by list Contains. The map entry is set through the indexer,
            // so a different parameter with an existing Id replaces that map entry while both stay
            // in the list.
            if (!propagateParams.Contains(prop))
            {
                propagateParams.Add(prop);
                propagateParamMap[prop.Id] = prop;
                onChanged(EventArgs.Empty);
                return true;
            }
            else
                return false;

        }

        /// <summary>
        /// Returns false if the surrogate is already in the list.
        /// </summary>
        public bool addSurrogate(IterSurrogate sg)
        {
            // Surrogates have no id map, so list membership is the only duplicate check.
            if (!this.surrogate_propagates.Contains(sg))
            {
                surrogate_propagates.Add(sg);
                onChanged(EventArgs.Empty);
                return true;
            }
            else
                return false;
        }



        /**
         * adds the given receiver to the documents list of receivers and sets the document as modified
         */
        public bool addReceiver(ExternalParameter rec)
        {
            // Same duplicate rule as addPropagate: list Contains decides, and the map entry for
            // rec.Id is overwritten.
            if (!receiverParams.Contains(rec))
            {
                receiverParams.Add(rec);
                receiverParamMap[rec.Id] = rec;
                onChanged(EventArgs.Empty);
                return true;
            }
            else
                return false;
        }

        /**
         * Returns the internal graph representation for the iterator document 
         */
        public Graph<IterNode, IterEdge, double> Graph
        {
            // The live graph; edits made directly on it bypass this class's Changed event and the
            // Guid map updates.
            get { return graph; }
        }
        
        /// <summary>
        /// May be null when no rebuild has succeeded yet.
        /// </summary>
        public EvaluationContext GlobalEvaluationContext
        {
            get { return globalEvaluationContext; }
        }


        public ExternalParameter GetPropagate(string id)
        {
            return propagateParamMap[id];
        }

        /// <summary>
        /// Throws KeyNotFoundException for an id that is not in receiverParamMap.
        /// </summary>
        public ExternalParameter GetReceiver(string id)
        {
            return receiverParamMap[id];
        }

        /// <summary>
        /// Throws KeyNotFoundException for an id that is not in controllerMap, which only SetData
        /// fills.
        /// </summary>
        public IterController GetController(String id)
        {
            return controllerMap[id];
        }

        public List<ExternalParameter> Propagate
        {
            get
            {
                return propagateParams;
            }
            set
            {
                propagateParams = value;
                onChanged(EventArgs.Empty);
            }
        }


        public List<IterController> Controllers
        {
            get
            {
                return controllers;
            }
            set
            {
                // controllerMap is not rebuilt here, so GetController keeps resolving the old
                // controllers.
                controllers = value;
                onChanged(EventArgs.Empty);
            }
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
            set
            {
                // receiverParamMap is not rebuilt here, so GetReceiver and PrepareThreadData keep
                // resolving ids against the old receivers.
                receiverParams = value;
                onChanged(EventArgs.Empty);
            }
        }


        /// <summary>
        /// Removes each in and out parameter of n by its GH InstanceGuid; the ContainsKey checks
        /// make keys that are already gone harmless. Both maps must be non-null.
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
        /// Does nothing when graph is null, which leaves the previous maps (or null). Null nodes
        /// are skipped, and when two parameters share a Guid the first one seen keeps the entry.
        /// </summary>
        private void RegisterParameters()
        {
            if (graph == null)
                return;


            in_parameter_id_map = new Dictionary<Guid, NodeParameter>();
            out_parameter_id_map = new Dictionary<Guid, NodeParameter>();

            foreach (IterNode n in graph.getNodesT())
            {
                if (n != null)
                {
                    
                    for (int i = 0; i < n.InParams.Length; i++)
                    {
                        if(!in_parameter_id_map.ContainsKey(n.InParams[i].GHParam.InstanceGuid))
                            in_parameter_id_map.Add(n.InParams[i].GHParam.InstanceGuid, n.InParams[i]);
                    }

                    for (int i = 0; i < n.OutParams.Length; i++)
                    {
                        if (!out_parameter_id_map.ContainsKey(n.OutParams[i].GHParam.InstanceGuid))
                            out_parameter_id_map.Add(n.OutParams[i].GHParam.InstanceGuid, n.OutParams[i]);
                    }
                    
                }
            }
            
        }

        public void analyze()
        {

        }

        /// <summary>
        /// Collects node layouts and then surrogate layouts that insideArea accepts, with touching
        /// passed through. An exception is logged, and whatever was collected before it is
        /// returned.
        /// </summary>
        public List<IteratorObjectLayout> GetObjectsInArea(RectangleF area, bool touching)
        {
            List<IteratorObjectLayout> layouts = new List<IteratorObjectLayout>();
            try
            {
                foreach (IterNode n in this.Nodes)
                {
                    if (n.Layout.insideArea(area, touching))
                        layouts.Add(n.Layout);
                }

                foreach (IterSurrogate s in surrogate_propagates)
                {
                    if (s.Layout.insideArea(area, touching))
                        layouts.Add(s.Layout);
                }
            }
            catch (Exception e)
            {
                RhinoApp.WriteLine(e.ToString());
            }

            return layouts;

        }



        /**
         * This enum specifies what side of the object to look for parameters
         */
        public enum PARAM_SIDE
        {
            /// <summary>
            /// IN searches input grips, receivers and surrogate parameters; OUT searches output
            /// grips and propagates; INOUT does IN first.
            /// </summary>
            IN, OUT, INOUT
        };


        /// <summary>
        /// Returns the first parameter whose grip lies within rad of pt, using squared distances to
        /// avoid a square root. With rad 5 the limit is 25; a grip at (3,4) and pt at (0,0) gives
        /// 9+16=25, which counts as a hit. The order of map values is not specified, so overlapping
        /// grips may resolve to either parameter.
        /// </summary>
        public IterParameter FindParameter(PointF pt, float rad, PARAM_SIDE side)
        {
            double rad_squared;
            IterParameter ip;
            NodeParameter[] param;

            rad_squared = (double)rad * (double)rad;

            if (in_parameter_id_map == null || out_parameter_id_map == null)
            {
                throw new Exception("Getting paramter failed (maps are null). Call registerParameters()first.");
            }

            if (side == PARAM_SIDE.IN || side == PARAM_SIDE.INOUT)
            {

                param = new NodeParameter[in_parameter_id_map.Count];
                // Values are copied into an array so the scan works on a snapshot of the map.
                in_parameter_id_map.Values.CopyTo(param, 0);

                for (int c = 0; c < param.Length; c++)
                {
                    PointF p = param[c].GHParam.Attributes.InputGrip;
                    if ((p.X - pt.X) * (p.X - pt.X) + (p.Y - pt.Y) * (p.Y - pt.Y) <= rad_squared)
                    {
                        return (IterParameter)(param[c]);
                    }
                }

                for (int c = 0; c < receiverParams.Count; c++)
                {
                    PointF p = receiverParams[c].GetGrip();
                    if ((p.X - pt.X) * (p.X - pt.X) + (p.Y - pt.Y) * (p.Y - pt.Y) <= rad_squared)
                    {
                        return (IterParameter)(receiverParams[c]);
                    }
                }

                // Surrogate parameters are only matched on the input side.
                for (int c = 0; c < surrogate_propagates.Count; c++)
                {
                    PointF p = surrogate_propagates[c].Parameter.GetGrip();
                    if ((p.X - pt.X) * (p.X - pt.X) + (p.Y - pt.Y) * (p.Y - pt.Y) <= rad_squared)
                    {
                        return (IterParameter)(surrogate_propagates[c].Parameter);
                    }
                }

            }

            if (side == PARAM_SIDE.OUT || side == PARAM_SIDE.INOUT)
            {
                param = new NodeParameter[out_parameter_id_map.Count];
                out_parameter_id_map.Values.CopyTo(param, 0);
                for (int c = 0; c < param.Length; c++)
                {
                    ip = param[c];
                    PointF p = param[c].GHParam.Attributes.OutputGrip;
                    if ((p.X - pt.X) * (p.X - pt.X) + (p.Y - pt.Y) * (p.Y - pt.Y) <= rad_squared)
                    {
                        return ip;
                    }
                }

                // Propagates are only matched on the output side, after all node output grips.
                for (int c = 0; c < propagateParams.Count; c++)
                {
                    PointF p = propagateParams[c].GetGrip();
                    if ((p.X - pt.X) * (p.X - pt.X) + (p.Y - pt.Y) * (p.Y - pt.Y) <= rad_squared)
                    {
                        return (IterParameter)(propagateParams[c]);
                    }
                }
            }

            return null;
        }


        /**
         * Goes through all the wires in this iterator document and tries to find a wire, which contains the (absolute) point pt with the given precision rad i.e.
         * a wire with containedPoint is returned if the absolut point contained is at a maximum distance of rad to the wire.
         */
        public IterEdge FindWireAtPoint(PointF pt, float rad)
        {
            // Returns the first edge, in graph.Edges order, whose layout contains pt, or null when
            // none does.
            foreach (IterEdge edge in Edges)
            {
                if(edge.Layout.contains(pt))
                {
                    return edge;
                }             
            }
            return null;
        }

        //Find a parameter for the given id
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


        /**
         * runtime complexity O(n)
         */
        public IteratorObjectLayout FindObjectAtPoint(PointF pt)
        {
            if (graph == null) return null;

            IterNode[] nodes = graph.getNodesT();

            if (nodes == null)
                return null;

            for (int c = 0; c < nodes.Length; c++)
            {
                IteratorObjectLayout layout = nodes[c].Layout;
                if (layout == null)
                {
                    RhinoApp.WriteLine("error: node does not have a valid layout");
                    return null;
                }

                if (layout.boundContain(pt)) return layout;

            }

            for(int c=0;c<surrogate_propagates.Count;c++)
            {
                if (surrogate_propagates[c].Layout.boundContain(pt))
                    return surrogate_propagates[c].Layout;
            }


            return null;
        }

        public IterNode[] Nodes
        {
            get
            {
                // Returns whatever array getNodesT yields; FindObjectAtPoint tests that value for
                // null.
                return graph.getNodesT();
            }
        }

        public List<IterEdge> Edges
        {
            get
            {
                return graph.Edges;
            }
        }


        /// <summary>
        /// Writes the chunk tree iteratorDocument → ghdoc, propagates (count plus indexed propagate
        /// chunks) and receivers (count plus indexed receiver chunks). Surrogates and controllers
        /// are not written, and Read restores an empty controller list.
        /// </summary>
        public bool Write(GH_IWriter writer)
        {
            GH_IWriter dwriter = writer.CreateChunk("iteratorDocument");
            //write the gh document

            GH_IWriter dewriter = dwriter.CreateChunk("ghdoc");
            this.internalDocument.Write(dewriter);
            List<ExternalParameter> parameters;
            List<ExternalParameter> receivers;

            GH_IWriter pwriter = dwriter.CreateChunk("propagates");
            GH_IWriter rwriter = dwriter.CreateChunk("receivers");

            //write propagates
            parameters = Propagate;
            // The count is stored so that Read knows how many indexed chunks to fetch.
            pwriter.SetInt32("count", parameters.Count);
            for (int c = 0; c < parameters.Count; c++)
            {
                ExternalParameter p = parameters[c];
                GH_IWriter iwriter = pwriter.CreateChunk("propagate", c);
                this.WriteParameter(iwriter, p);
            }

            //write receivers
            receivers = Receive;
            rwriter.SetInt32("count", receivers.Count);
            for (int c = 0; c < receivers.Count; c++)
            {
                ExternalParameter r = receivers[c];
                GH_IWriter iwriter = rwriter.CreateChunk("receiver", c);
                this.WriteParameter(iwriter, r);
            }

            return true;
        }

        /// <summary>
        /// Builds everything into locals and calls SetData only at the end, so any false return
        /// leaves this document as it was. Each propagate must have no sources, and each receiver
        /// no recipients. Their saved target Guids must match the parameter's recipients or sources
        /// in the same order: saved [A,B] against recipients [A,B] passes, while [B,A] fails.
        /// </summary>
        public bool Read(GH_IReader reader)
 {
            GH_IReader dreader = reader.FindChunk("iteratorDocument");
            if (dreader == null)
                return false;


            //read the gh document
            GH_IReader dereader = dreader.FindChunk("ghdoc");
            if (dereader == null)
                return false;

            GH_Document idoc = new GH_Document();
            if (!idoc.Read(dereader))
                return false;

            /*
             * Read the internal graph
             */
            HashSet<Guid> protObjects = new HashSet<Guid>();
            DocumentBuilder builder = new DocumentBuilder();
            // The graph is rebuilt from the objects of the freshly read GH_Document, with an empty
            // set of protected object ids.
            Graph<IterNode, IterEdge, double> gr = builder.BuildGraph(protObjects, idoc.Objects);

            GH_IReader preader = dreader.FindChunk("propagates");
            GH_IReader rreader = dreader.FindChunk("receivers");

            if (preader == null || rreader == null)
                return false;

            //read propagates
            List<ExternalParameter> propagates = new List<ExternalParameter>();
            List<ExternalParameter> receivers = new List<ExternalParameter>();

            int scount = preader.GetInt32("count");
            for (int c = 0; c < scount; c++)
            {
                GH_IReader pareader = preader.FindChunk("propagate", c);
                if (pareader == null)
                    return false;

                String id;
                Guid paramId;
                List<Guid> targets = new List<Guid>();

                
                if (!ReadParameter(pareader, out id, out paramId, out targets))
                    return false;

                IGH_Param para = idoc.FindParameter(paramId);
                if (para == null)
                    return false;

                if (para.Sources.Count != 0)
                {
                    RhinoApp.WriteLine("Propagate paramter must not have any sources");
                    return false;
                }

                // A different count means the saved wiring no longer matches the read document, so
                // the read is rejected.
                if (para.Recipients.Count != targets.Count)
                {
                    RhinoApp.WriteLine("Propagate target count miss-match");
                    return false;
                }

                ExternalParameter extParam = new ExternalParameter(id, para, IterParameter.ParamType.Propagate);
                propagates.Add(extParam);

                for (int d = 0; d < targets.Count; d++)
                {
                    IGH_Param target = para.Recipients[d];
                    IGH_Param ttarget = idoc.FindParameter(targets[d]);
                    if (ttarget == null)
                        return false;
                    // Comparing by reference checks both the identity and the position of each
                    // recipient against the saved list.
                    if (ttarget != target)
                        return false;

                    //now, add the items as target of the node param which represents the GH Parameter Param in the new graph
                    IGH_DocumentObject parParent = GrasshopperGraphUtils.getParameterParent(target);
                    int index = GrasshopperGraphUtils.getInputParameterIndex(target, parParent);

                    // The owning component is found by Guid in the new graph, and the target's
                    // position in that component's inputs selects the matching NodeParameter.
                    NodeParameter tNodeParam = gr.getNodeByData(parParent.InstanceGuid).InParams[index];
                    extParam.AddTarget(tNodeParam, false);

                }

            }



            //read receivers
            scount = rreader.GetInt32("count");
            for (int c = 0; c < scount; c++)
            {
                GH_IReader rareader = rreader.FindChunk("receiver", c);
                if (rareader == null)
                    return false;

                String id;
                Guid paramId;
                List<Guid> targets = new List<Guid>();

                if (!ReadParameter(rareader, out id, out paramId, out targets))
                    return false;

                IGH_Param para = idoc.FindParameter(paramId);
                if (para == null)
                    return false;

                if (para.Recipients.Count != 0)
                {
                    RhinoApp.WriteLine("Receiver paramter must not have any receipients");
                    return false;
                }

                if (para.Sources.Count != targets.Count)
                {
                    RhinoApp.WriteLine("Receiver source count miss-match");
                    return false;
                }

                ExternalParameter extParam = new ExternalParameter(id, para, IterParameter.ParamType.Receiver);
                receivers.Add(extParam);

                for (int d = 0; d < targets.Count; d++)
                {
                    IGH_Param target = para.Sources[d];
                    IGH_Param ttarget = idoc.FindParameter(targets[d]);
                    if (ttarget == null)
                        return false;
                    if (ttarget != target)
                        return false;

                    //now, add the items as target of the node param which represents the GH Parameter Param in the new graph
                    IGH_DocumentObject parParent = GrasshopperGraphUtils.getParameterParent(target);
                    // Receivers link to outputs, so the output index is used here where propagates
                    // use the input index.
                    int index = GrasshopperGraphUtils.getOutputParameterIndex(target, parParent);

                    NodeParameter tNodeParam = gr.getNodeByData(parParent.InstanceGuid).OutParams[index];
                    extParam.AddTarget(tNodeParam, false);
                }


            }

            // Controllers are not serialized, so the restored document starts with none.
            List<IterController> iterControllers= new List<IterController>();

            //now, apply the changes!
            SetData(gr, idoc, propagates, receivers, iterControllers);

            return true;


            

           




        }


        /**
         * writes the given parameter @param parameter to the given writer
         */
        private bool WriteParameter(GH_IWriter writer, ExternalParameter parameter)
        {
            // Targets are written in list order because Read compares them by index against the GH
            // parameter's recipients or sources.
            writer.SetString("id", parameter.Id);
            writer.SetGuid("paramId", parameter.GHParam.InstanceGuid);
            GH_IWriter twriter = writer.CreateChunk("targets");
            twriter.SetInt32("count", parameter.Targets.Count);
            for (int c = 0; c < parameter.Targets.Count; c++)
            {
                twriter.SetGuid("target", c, parameter.Targets[c].GHParam.InstanceGuid);
            }

            return true;

        }

        /// <summary>
        /// Returns false only when the targets chunk is missing; id and paramId are read beforehand
        /// either way.
        /// </summary>
        private bool ReadParameter(GH_IReader reader, out String id, out Guid paramId, out List<Guid> targets)
        {
            targets = null;
            id = reader.GetString("id");
            paramId = reader.GetGuid("paramId");
            targets = new List<Guid>();
            GH_IReader treader = reader.FindChunk("targets");
            if (treader == null)
                return false;

            int count = treader.GetInt32("count");
            for (int c = 0; c < count; c++)
            {
                Guid t = treader.GetGuid("target", c);
                targets.Add(t);
            }

            return true;
        }

        /// <summary>
        /// Does nothing unless at least two threads are requested and the unit is Ready with a
        /// context; a unit in Warning or Error state is skipped, as is num_threads 1.
        /// </summary>
        public void PrepareThreadData(EvaluationUnit unit, int num_threads)
        {
            if (unit == null || num_threads < 2)
                return;

            if (unit.State != EvaluationUnit.UnitState.Ready)
                return;


            if (unit.EvaluationContext == null)
                return;

            PrepareThreadData(unit.EvaluationContext, num_threads);

        }




        /**
         * prepares the thread-safe documents of the given evaluation context for multithreaded computation
         */
        public void PrepareThreadData(EvaluationContext ectx, int num_threads)
        {

            List<IGH_DocumentObject> docObj = new List<IGH_DocumentObject>();
            Dictionary<Guid, long> id_map = new Dictionary<Guid, long>();

            //first, extract all objects which do have to be evaluated

            foreach (KeyValuePair<long, EvaluationContext.NodeEvalState> kvp in ectx.NodeStates)
            {
                IterNode n = (IterNode)this.graph.getNode(kvp.Key);

                if (kvp.Value != EvaluationContext.NodeEvalState.NoEval && kvp.Value != EvaluationContext.NodeEvalState.DataProvider)
                {
                    docObj.Add(n.GHObject);
                    // Remembers the graph node id for each object Guid so that each duplicate can
                    // be mapped back to its long node id below.
                    id_map.Add(n.GHObject.InstanceGuid, n.Id);
                }

            }


            List<LightWeightDocument> lwDocuments = new List<LightWeightDocument>();

            //create thread safe documents
            for (int c = 0; c < num_threads; c++)
            {

                GH_Document dup = NetworkDuplicator.duplicateObjects(docObj);

                //keep references to the parameters

                Dictionary<String, IGH_Param> paramMapProp = new Dictionary<string, IGH_Param>();
                Dictionary<String, IGH_Param> paramMapReceiver = new Dictionary<string, IGH_Param>();

                for (int r = 0; r < ectx.Propagates.Length; r++)
                {
                    // propagateParamMap must hold every propagate id in the context, or the
                    // indexer throws.
                    IGH_Param orig = propagateParamMap[ectx.Propagates[r].Id].GHParam;

                    IGH_Param duplicate = (IGH_Param)NetworkDuplicator.duplicateObject(orig);
                    paramMapProp.Add(ectx.Propagates[r].Id, duplicate);


                    for (int s = 0; s < orig.Recipients.Count; s++)
                    {

                        //Duplicate the references to the target pars
                        IGH_Param target_org = orig.Recipients[s];
                        IGH_Param target_dup = dup.FindParameter(target_org.InstanceGuid);
                        if (target_dup != null)
                        {
                            // Both directions are linked so that the duplicated parameter and its
                            // duplicated recipient see each other.
                            target_dup.Sources.Add(duplicate);
                            duplicate.Recipients.Add(target_dup);
                        }
                        else
                        {
                            RhinoApp.WriteLine("duplication failed.");
                        }
                    }
                }

                for (int r = 0; r < ectx.Receivers.Length; r++)
                {
                    IGH_Param orig = receiverParamMap[ectx.Receivers[r].Id].GHParam;

                    IGH_Param duplicate = (IGH_Param)NetworkDuplicator.duplicateObject(orig);
                    paramMapReceiver.Add(ectx.Receivers[r].Id, duplicate);


                    for (int s = 0; s < orig.Sources.Count; s++)
                    {

                        //Duplicate the references to the target pars
                        IGH_Param target_org = orig.Sources[s];
                        IGH_Param target_dup = dup.FindParameter(target_org.InstanceGuid);
                        if (target_dup != null)
                        {
                            target_dup.Recipients.Add(duplicate);
                            duplicate.Sources.Add(target_dup);
                        }
                        else
                        {
                            RhinoApp.WriteLine("duplication failed.");
                        }
                    }
                }

                //put back the id

                Dictionary<long, IGH_ActiveObject> id_to_obj_map = new Dictionary<long, IGH_ActiveObject>();
                for (int s = 0; s < dup.Objects.Count; s++)
                {
                    // Every object in the duplicate must carry a Guid recorded in id_map, or the
                    // indexer throws KeyNotFoundException; the cast requires each object to be an
                    // IGH_ActiveObject.
                    id_to_obj_map.Add(id_map[dup.Objects[s].InstanceGuid], (IGH_ActiveObject)dup.Objects[s]);
                }


                LightWeightDocument lwdoc = new LightWeightDocument(dup, id_to_obj_map, paramMapProp, paramMapReceiver);
                lwDocuments.Add(lwdoc);
            }

            // Replaces any earlier list of thread documents on the context.
            ectx.LWDocuments = lwDocuments;


        }


        /// <summary>
        /// Builds a separate IteratorDocument from the same evaluated nodes and from this context's
        /// propagates and receivers, taken from this document's internal GH_Document, and builds an
        /// EvaluationContext for it. Returns at once for a null context.
        /// </summary>
        public void ExtractEvaluation(EvaluationContext ectx)
        {

            if (ectx == null)
                return;

            List<Guid> nodeIds = new List<Guid>();
            
            foreach (KeyValuePair<long, EvaluationContext.NodeEvalState> kvp in ectx.NodeStates)
            {
                IterNode n = (IterNode)this.graph.getNode(kvp.Key);

                // Selects the same nodes that PrepareThreadData copies.
                if (kvp.Value != EvaluationContext.NodeEvalState.NoEval && kvp.Value != EvaluationContext.NodeEvalState.DataProvider)
                {
                    nodeIds.Add(n.GHObject.InstanceGuid);
                }
            }

            List<ParameterWrapper> propagates = new List<ParameterWrapper>();
            List<ParameterWrapper> receivers = new List<ParameterWrapper>();

            for (int c = 0; c < ectx.Propagates.Length; c++)
            {
                // Wrappers pair each context id with the GH parameter this document maps it to; an
                // unknown id throws KeyNotFoundException.
                propagates.Add(new ParameterWrapper(ectx.Propagates[c].Id, propagateParamMap[ectx.Propagates[c].Id].GHParam));
            }

            for (int c = 0; c < ectx.Receivers.Length; c++)
            {
                receivers.Add(new ParameterWrapper(ectx.Receivers[c].Id, receiverParamMap[ectx.Receivers[c].Id].GHParam));
            }


            DocumentBuilder builder = new DocumentBuilder();
            IteratorDocument doc2 = builder.BuildDocument(nodeIds, propagates, receivers, null, this.internalDocument, true, false);
            
            EvaluationContext.build(doc2);
            


        }



        /// <summary>
        /// Wraps every propagate and receiver by id and GH parameter and hands them to
        /// DocumentBuilder with an empty node list, the internal GH_Document and the same
        /// controllers list instance, which the builder turns into the new document.
        /// </summary>
        public IteratorDocument Duplicate()
        {

            List<ParameterWrapper> propagates = new List<ParameterWrapper>();
            List<ParameterWrapper> receivers = new List<ParameterWrapper>();


            for (int c = 0; c < propagateParams.Count; c++)
            {
                propagates.Add(new ParameterWrapper(propagateParams[c].Id, propagateParams[c].GHParam));
            }

            for (int c = 0; c < receiverParams.Count; c++)
            {
                receivers.Add(new ParameterWrapper(receiverParams[c].Id, receiverParams[c].GHParam));
            }

            DocumentBuilder builder = new DocumentBuilder();

            IteratorDocument newDocument = builder.BuildDocument(new List<Guid>(), propagates, receivers, controllers, this.internalDocument, false, false);


            return newDocument;


        }


    }
}
