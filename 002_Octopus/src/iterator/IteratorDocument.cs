/*
 * Holds a graph of nodes and edges built from an internal Grasshopper document. Alongside it, it
 * keeps external propagate and receiver parameters, surrogates, controllers, and lookup maps for
 * parameter grips. Editing calls (connections, node removal, added parameters) go through
 * onChanged, which raises Changed and then rebuilds the global evaluation and execution contexts
 * that BuildEvaluationUnit and removeDisconnectedNodes read. Hit-test methods turn canvas points
 * into parameters, wires or object layouts by searching nodes first and the external parameters or
 * surrogates after. Write and Read store the internal document plus the propagate and receiver
 * wiring in GH_IO chunks; Read rebuilds everything and hands it to SetData, which must run before
 * the parameter maps and contexts are usable. PrepareThreadData copies the evaluated part of the
 * network once per thread into lightweight documents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using GH_IO.Serialization;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualBasic;
namespace iterator
{
    using graph;
    using cil;


    /// <summary>
    /// Owns the graph, the external parameters and the derived lookup maps; every structural change
    /// is expected to pass through one of its methods so that Changed fires and the global contexts
    /// are rebuilt.
    /// </summary>
    public class IteratorDocument
    {
        /// <summary>
        /// Replaced wholesale by SetData; node removal, edge lookup and the point hit tests all
        /// work on whichever instance is stored here.
        /// </summary>
        private Graph<IterNode, IterEdge, double> graph;

        /// <summary>
        /// The list keeps the order that Write serializes and FindParameter searches; the map,
        /// keyed by ExternalParameter.Id, serves GetPropagate, PrepareThreadData and
        /// ExtractEvaluation.
        /// </summary>
        private List<ExternalParameter> propagateParams;
        private Dictionary<string, ExternalParameter> propagateParamMap;

        /// <summary>
        /// Surrogates live only in this list: Write does not serialize them and SetData resets it
        /// to empty.
        /// </summary>
        private List<IterSurrogate> surrogate_propagates;

        /// <summary>
        /// Receiver counterparts of the propagate list and map, used the same way.
        /// </summary>
        private List<ExternalParameter> receiverParams;
        private Dictionary<string,ExternalParameter> receiverParamMap;

        /// <summary>
        /// Controllers are passed to Duplicate's document builder; Read always supplies an empty
        /// list.
        /// </summary>
        private List<IterController> controllers;
        private Dictionary<string, IterController> controllerMap;

        /// <summary>
        /// Both maps are keyed by the InstanceGuid of the Grasshopper parameter behind each
        /// NodeParameter, one map for node inputs and one for node outputs. RegisterParameters
        /// rebuilds them and DeregisterParameter drops a removed node's entries.
        /// </summary>
        private Dictionary<Guid, NodeParameter> in_parameter_id_map;
        private Dictionary<Guid, NodeParameter> out_parameter_id_map;

        /// <summary>
        /// Both are null until UpdateGlobalEvalContext first succeeds; if a rebuild throws, they
        /// keep whatever they held before.
        /// </summary>
        private EvaluationContext globalEvaluationContext;
        private ExecutionContext globalExecutionContext;

        private GH_Document internalDocument;

        /// <summary>
        /// Raised by onChanged before the global contexts are rebuilt, so a handler still sees the
        /// previous GlobalEvaluationContext.
        /// </summary>
        public event DocumentChangedEventHandler Changed;

        /// <summary>
        /// Selects which grips FindParameter searches: IN covers node input grips, receivers and
        /// surrogates; OUT covers node output grips and propagates; INOUT searches both, with the
        /// IN side first.
        /// </summary>
        public enum PARAM_SIDE
        {
            IN,OUT,INOUT
        }

        /// <summary>
        /// Starts with an empty graph and document; RegisterParameters and the context build are
        /// not run here, so the global contexts stay null until the first change or a lazy rebuild.
        /// </summary>
        public IteratorDocument()
        {
            this.graph = new Graph<IterNode, IterEdge, double>();
            this.internalDocument = new GH_Document();

            propagateParams = new List<ExternalParameter>();
            receiverParams = new List<ExternalParameter>();
            controllers = new List<IterController>();

            propagateParamMap = new Dictionary<string, ExternalParameter>();
            receiverParamMap = new Dictionary<string, ExternalParameter>();
            controllerMap = new Dictionary<string, IterController>();

            surrogate_propagates = new List<IterSurrogate>();
            in_parameter_id_map = new Dictionary<Guid, NodeParameter>();
            out_parameter_id_map = new Dictionary<Guid, NodeParameter>();
            
        }

        /// <summary>
        /// All the real setup is done by SetData, so this constructor and Read end in the same
        /// state.
        /// </summary>
        public IteratorDocument(Graph<IterNode, IterEdge, double> gr, 
            GH_Document internalDocument, 
            List<ExternalParameter> props,
            List<ExternalParameter> recs,
            List<IterController> contrs
            )
        {
            this.SetData(gr, internalDocument,props,recs,contrs);
        }

        /// <summary>
        /// The order matters: the fields and id maps are filled first, RegisterParameters then
        /// reads the new graph, and only after that is the global context built from this whole
        /// document. The lists are stored by reference, so the caller's lists become the document's
        /// lists. Changed is not raised here.
        /// </summary>
        public void SetData(Graph<IterNode, IterEdge, double> gr,
            GH_Document internalDocument,
            List<ExternalParameter> props,
            List<ExternalParameter> recs,
            List<IterController> contrs
            )
        {
            this.graph = gr;

            this.propagateParams = props;
            this.receiverParams = recs;
            this.internalDocument = internalDocument;
            this.controllers = contrs;

            // Dictionary.Add throws ArgumentException when two parameters or controllers share an
            // Id; that exception reaches the caller after the fields above have already been
            // replaced.
            this.propagateParamMap = new Dictionary<string, ExternalParameter>();
            this.receiverParamMap = new Dictionary<string, ExternalParameter>();
            this.controllerMap = new Dictionary<string, IterController>();

            foreach (ExternalParameter ep in props)
            {
                this.propagateParamMap.Add(ep.Id, ep);
            }
            foreach (ExternalParameter ep in recs)
            {
                this.receiverParamMap.Add(ep.Id, ep);
            }
            foreach (IterController ic in contrs)
            {
                this.controllerMap.Add(ic.Id, ic);
            }

            // Surrogates are not an argument, so any surrogates held before SetData are dropped.
            this.surrogate_propagates = new List<IterSurrogate>();

            RegisterParameters();
            UpdateGlobalEvalContext();
            BuildCodeData();
        }

        public GH_Document InternalDocument
        {
            get { return this.internalDocument; }
        }

        /// <summary>
        /// Returns true immediately when doc is the very same object as the internal document;
        /// otherwise the answer comes from DocumentComparator.DocumentsEqual, comparing doc against
        /// this document.
        /// </summary>
        public bool DetectChanges(GH_Document doc)
        {
            if(doc == this.internalDocument)
            {return true;}


            DocumentComparator dc = new DocumentComparator(this);
            return dc.DocumentsEqual(doc);
        }

        /// <summary>
        /// Builds the evaluation context from this whole document and then an execution context
        /// from it. Any exception is printed to the Rhino command line instead of propagating, so
        /// callers must check the fields for null.
        /// </summary>
        protected virtual void UpdateGlobalEvalContext()
        {
            try
            {
                this.globalEvaluationContext = EvaluationContext.build(this);
                this.globalExecutionContext = new ExecutionContext();
                this.globalExecutionContext.build(this.globalEvaluationContext);
            }catch(Exception e)
            {
                Rhino.RhinoApp.WriteLine(e.ToString());
            }
        }

        public void BuildCodeData()
        {

            ComponentAnalyzer analyzer = new ComponentAnalyzer();

            IterNode[] nodes = this.Nodes;
            for(int i=0;i<nodes.Length;i++)
            {
                
            }


        }

        /// <summary>
        /// Lazily builds the global context, then throws InvalidOperationException if it is still
        /// null. The unit is reset to NotReady with cleared messages before the attempt, so a
        /// throwing build ends with state Error and the exception's message. An error outranks a
        /// warning, and a warning outranks Ready. The unit's contexts are replaced only when a
        /// context comes back, so otherwise its earlier contexts remain.
        /// </summary>
        public void BuildEvaluationUnit(EvaluationUnit unit)
        {

            if (this.globalEvaluationContext == null)
            {
                UpdateGlobalEvalContext();
            }
            if (this.globalEvaluationContext == null)
            {
                throw new InvalidOperationException("Global evaluation unit invalid");
            }

            unit.State = EvaluationUnit.UnitState.NotReady;
            unit.Messages.clearMessages();
            try
            {
                // The global context narrows the evaluation to the unit's chosen propagates,
                // receivers and controllers; the result carries the messages and, possibly, the
                // narrowed context.
                EvaluationResult result = this.globalEvaluationContext.
                    buildEvaluation(unit.Propagates.ToArray(),
                    unit.Receivers.ToArray(),
                    unit.Controllers.ToArray());


                unit.Messages.set(result.Messages);
                if (result.Messages.ContainsError)
                {
                    unit.State = EvaluationUnit.UnitState.Error;
                }
                else if (result.Messages.ContainsWarning)
                {
                    unit.State = EvaluationUnit.UnitState.Warning;
                }
                else
                {
                    unit.State = EvaluationUnit.UnitState.Ready;
                }
                if (result.Context != null)
                {
                    EvaluationContext ec = result.Context;
                    unit.EvaluationContext = ec;
                    

                    // Each unit gets its own execution context built from its own evaluation
                    // context, separate from the global one.
                    ExecutionContext ectx = new ExecutionContext();
                    ectx.build(ec);
                    unit.ExecutionContext = ectx;
                }

            }
            catch (Exception e)
            {
                unit.State = EvaluationUnit.UnitState.Error;
                unit.Messages.addError(e.Message);
            }
        }

        /// <summary>
        /// Subscribers run first and the global contexts are rebuilt afterwards, so every mutation
        /// leaves the contexts matching the current graph once this returns.
        /// </summary>
        protected virtual void onChanged(EventArgs e)
        {
            if (this.Changed != null)
            {
                this.Changed(this, e);
            }
            UpdateGlobalEvalContext();
        }

        /// <summary>
        /// Removes every node whose state in the global context is NoEval. If the context cannot be
        /// built, nothing is removed.
        /// </summary>
        public void removeDisconnectedNodes()
        {
            if (this.globalEvaluationContext == null)
            {
                UpdateGlobalEvalContext();
            }
            if (this.globalEvaluationContext == null)
            {
                return;
            }
            List<IterNode> nodes = this.graph.Nodes;

            // The nodes are collected first and removed afterwards, because removing inside the
            // loop would change the graph's node list while it is being indexed.
            List<IterNode> rmNodes = new List<IterNode>();

            for (int i = 0; i < nodes.Count; i++)
            {
                if (this.globalEvaluationContext.NodeStates[nodes[i].Id] == EvaluationContext.NodeEvalState.NoEval)
                {
                    rmNodes.Add(nodes[i]);
                }
            }

            // removeNodes raises Changed once, even when no node was collected.
            this.removeNodes(rmNodes);
        }

        /// <summary>
        /// Covers three cases: node to node adds a graph edge; node with a surrogate or external
        /// parameter on either side adds the node parameter as that object's target, whatever the
        /// direction; anything else returns false. A source or target of another IterParameter type
        /// fails its cast, which is logged, and false is returned. Changed fires only on success.
        /// </summary>
        public bool addConnection(IterParameter source, IterParameter target)
        {
            bool result = false;
            try
            {
                if (source is NodeParameter && target is NodeParameter)
                {
                    // The edge's endpoints are the owners of the two parameters, and the
                    // parameters themselves are kept on the edge so that removeConnection can
                    // match it later.
                    result = this.graph.addEdge(new IterEdge(
                        ((NodeParameter)source).Owner,
                        ((NodeParameter)target).Owner,
                        (NodeParameter)source,
                        (NodeParameter)target));
                }
                else if (source is NodeParameter)
                {
                    if (target is SurrogateParameter)
                    {
                        result = ((SurrogateParameter)target).addTarget((NodeParameter)source);
                    }else
                    {
                        result = ((ExternalParameter)target).AddTarget((NodeParameter)source, true);
                    }
                    
                }
                else if (target is NodeParameter)
                {
                    if (source is SurrogateParameter)
                    {
                        result = ((SurrogateParameter)source).addTarget((NodeParameter)target);
                    }else
                    {
                        result = ((ExternalParameter)source).AddTarget((NodeParameter)target, true);
                    }
                }
            }
            catch (Exception e)
            {
                Rhino.RhinoApp.WriteLine(e.Message);
            }
            if (result)
            {
                this.onChanged(new EventArgs());
            }
            return result;
        }

        /// <summary>
        /// Mirrors addConnection. For node to node, a probe edge with the same endpoints and
        /// parameters is built and matched with findEqualEdge, because removeEdge needs the stored
        /// instance.
        /// </summary>
        public bool removeConnection(IterParameter source, IterParameter target)
        {
            bool result = false;
            try
            {
                if (source is NodeParameter && target is NodeParameter)
                {
                    IterNode sourceN = ((NodeParameter)source).Owner;
                    IterNode targetN = ((NodeParameter)target).Owner;

                    IterEdge edge = this.graph.findEqualEdge(new IterEdge(sourceN, targetN, (NodeParameter)source, (NodeParameter)target));
                    if (edge == null)
                    {
                        // Returning here leaves before the Changed check, so a missing edge never
                        // raises Changed.
                        return false;
                    }
                    result = this.graph.removeEdge(edge);
                }
                else if (source is NodeParameter)
                {
                    result = target is SurrogateParameter ? ((SurrogateParameter)target).removeTarget((NodeParameter)source) : ((ExternalParameter)target).RemoveTarget((NodeParameter)source, true);
                }
                else if (target is NodeParameter)
                {
                    result = source is SurrogateParameter ? ((SurrogateParameter)source).removeTarget((NodeParameter)target) : ((ExternalParameter)source).RemoveTarget((NodeParameter)target, true);
                }
            }
            catch (Exception e)
            {
                Rhino.RhinoApp.WriteLine(e.Message);
            }
            if (result)
            {
                this.onChanged(new EventArgs());
            }
            return result;
        }

        /// <summary>
        /// Changed is raised after the removal attempt whatever graph.removeNode returned. It is
        /// skipped only if an exception is thrown, and in that case the result stays false.
        /// </summary>
        public bool removeNode(IterNode node)
        {
            bool result = false;

            try
            {
                result = this.graph.removeNode(node);

                this.DeregisterParameter(node);

                this.onChanged(new EventArgs());
            }
            catch (Exception e)
            {
                Rhino.RhinoApp.WriteLine(e.Message);
            }

            return result;
        }

        /// <summary>
        /// Always returns true and always raises Changed. If one removal throws, the loop stops
        /// there, and the nodes removed before it stay removed.
        /// </summary>
        public bool removeNodes(List<IterNode> nodes)
        {
            try
            {
                for (int i = 0; i < nodes.Count; i++)
                {
                    this.graph.removeNode(nodes[i]);
                    this.DeregisterParameter(nodes[i]);
                }
            }
            catch (Exception e)
            {
                Rhino.RhinoApp.WriteLine(e.Message);
            }
            this.onChanged(new EventArgs());
            return true;
        }


        /// <summary>
        /// A different object with an Id already in the map passes the Contains check, overwrites
        /// the map entry, and leaves both objects in the list.
        /// </summary>
        public bool addPropagate(ExternalParameter prop)
        {
            // Contains uses the parameter's equality. The id map is updated as well, so
            // GetPropagate finds parameters added this way.
            if(!this.propagateParams.Contains(prop))
            {
                this.propagateParams.Add(prop);
                this.propagateParamMap[prop.Id] = prop;
                this.onChanged(new EventArgs());
                return true;;
            }
            return false;
        }

        /// <summary>
        /// Surrogates take part in FindParameter on the IN side, in GetObjectsInArea and in
        /// FindObjectAtPoint; Changed fires only when one is actually added.
        /// </summary>
        public bool addSurrogate(IterSurrogate sg)
        {
            if (!this.surrogate_propagates.Contains(sg))
            {
                this.surrogate_propagates.Add(sg);
                this.onChanged(new EventArgs());
                return true;;
            }
            return false;
        }
        /// <summary>
        /// Contains uses the parameter's equality; Changed fires only when the receiver was not
        /// already present.
        /// </summary>
        public bool addReceiver(ExternalParameter rec)
        {
            if(!this.receiverParams.Contains(rec))
            {
                this.receiverParams.Add(rec);
                this.onChanged(new EventArgs());
                return true;;
            }
            return false;
        }

        public Graph<IterNode, IterEdge, double> Graph
        {
            get { return this.graph; }
        }

        public EvaluationContext GlobalEvaluationContext
        {
            get { return this.globalEvaluationContext; }
        }
        
        /// <summary>
        /// The lookups use the dictionary indexer, so an unknown id throws KeyNotFoundException
        /// instead of returning null.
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
            return this.controllerMap[id];
        }

        /// <summary>
        /// The setter stores the given list reference and raises Changed, so the global contexts
        /// are rebuilt against it.
        /// </summary>
        public List<ExternalParameter> Propagate
        {
            get { return this.propagateParams; }
            set { this.propagateParams = value; this.onChanged(new EventArgs()); }
        }
        public List<IterController> Controllers
        {
            get { return this.controllers; }
            set { this.controllers = value; this.onChanged(new EventArgs()); }
        }

        public List<IterSurrogate> Surrogates
        {
            get { return this.surrogate_propagates; }
        }

        public List<ExternalParameter> Receive
        {
            get { return this.receiverParams; }
            set { this.receiverParams = value; this.onChanged(new EventArgs()); }
        }

        /// <summary>
        /// Drops the input and output grip entries of node n from the two id maps, using the
        /// InstanceGuid of each node parameter's Grasshopper object; parameters that are not
        /// registered are skipped.
        /// </summary>
        private void DeregisterParameter(IterNode n)
        {
            for (int i = 0; i < n.InParams.Length; i++)
            {
                if (this.in_parameter_id_map.ContainsKey(
                    ((IGH_DocumentObject)n.InParams[i].GHParam).InstanceGuid
                    ))
                {
                    this.in_parameter_id_map.Remove(
                        ((IGH_DocumentObject)n.InParams[i].GHParam).InstanceGuid);
                }
            }
            for (int i = 0; i < n.OutParams.Length; i++)
            {

                if (this.out_parameter_id_map.ContainsKey(
                    ((IGH_DocumentObject)n.OutParams[i].GHParam).InstanceGuid
                    ))
                {
                    this.out_parameter_id_map.Remove(
                        ((IGH_DocumentObject)n.OutParams[i].GHParam).InstanceGuid);
                }

            }
        }
        /// <summary>
        /// Rebuilds both id maps from scratch from the graph's nodes. Null nodes are skipped, and
        /// when two parameters share an InstanceGuid the first one encountered is kept. With a null
        /// graph the maps keep their previous contents.
        /// </summary>
        private void RegisterParameters()
        {
            if (this.graph == null)
            {
                return;
            }

            this.in_parameter_id_map = new Dictionary<Guid, NodeParameter>();
            this.out_parameter_id_map = new Dictionary<Guid, NodeParameter>();
            foreach (IterNode iterNode in this.graph.getNodesT())
            {
                if (null != iterNode)
                {
                    for (int i = 0; i < iterNode.InParams.Length; i++)
                    {
                        if (!this.in_parameter_id_map.ContainsKey(
                            ((IGH_DocumentObject)iterNode.InParams[i].GHParam).InstanceGuid
                            ))
                        {
                            this.in_parameter_id_map.Add(
                                ((IGH_DocumentObject)iterNode.InParams[i].GHParam).InstanceGuid,
                                iterNode.InParams[i]);
                        }
                    }
                    for (int i = 0; i < iterNode.OutParams.Length; i++)
                    {

                        if (!this.out_parameter_id_map.ContainsKey(
                            ((IGH_DocumentObject)iterNode.OutParams[i].GHParam).InstanceGuid
                            ))
                        {
                            this.out_parameter_id_map.Add(
                                ((IGH_DocumentObject)iterNode.OutParams[i].GHParam).InstanceGuid,
                                iterNode.OutParams[i]);
                        }

                    }
                }

            }
        }

        public void analyze()
        {

        }

        /// <summary>
        /// Returns node layouts first and surrogate layouts second; the touching flag is passed
        /// unchanged to insideArea. If an exception is thrown, it is logged and the layouts
        /// gathered so far are returned.
        /// </summary>
        public List<IteratorObjectLayout> GetObjectsInArea(RectangleF area, bool touching)
        {
            List<IteratorObjectLayout> ret = new List<IteratorObjectLayout>();

            try
            {
                foreach (IterNode n in this.Nodes)
                {
                    if (n.Layout.insideArea(area, touching))
                    {
                        ret.Add(n.Layout);
                    }
                }
                foreach (IterSurrogate sg in this.surrogate_propagates)
                {
                    if (sg.Layout.insideArea(area, touching))
                    {
                        ret.Add(sg.Layout);
                    }
                }
            }
            catch (Exception e)
            {
                Rhino.RhinoApp.WriteLine(e.ToString());
            }
            
            return ret;
        }

        /// <summary>
        /// Returns the first grip, in search order, within rad of pt; it is not necessarily the
        /// nearest grip. Comparing squared distances avoids a square root. For example, with rad 5
        /// (rad2 25), a grip at (103,104) and pt at (100,100) give 9 + 16 = 25, which counts as a
        /// hit because the test is inclusive. Returns null when nothing is in range.
        /// </summary>
        public IterParameter FindParameter(PointF pt, float rad, PARAM_SIDE side)
        {
            // The product is taken in double to hold the squared radius; the grip differences
            // themselves are computed in float.
            double rad2 = (double)rad * (double)rad;

            if (this.in_parameter_id_map == null || this.out_parameter_id_map == null)
                throw new Exception("Getting paramter failed (maps are null). Call registerParameters()first.");

            NodeParameter[] param = null;
            if (side == PARAM_SIDE.IN || side == PARAM_SIDE.INOUT)
            {
                param = new NodeParameter[this.in_parameter_id_map.Count];

                // The order of the copied values follows dictionary enumeration, so the order in
                // which overlapping grips win is not guaranteed.
                this.in_parameter_id_map.Values.CopyTo(param, 0);
                for (int i = 0; i < param.Length; i++)
                {
                    // Input-side parameters are matched at their InputGrip, and the output side
                    // below uses OutputGrip.
                    PointF p = param[i].GHParam.Attributes.InputGrip;
                    if ((((p.X - pt.X) * (p.X - pt.X)) + ((p.Y - pt.Y) * (p.Y - pt.Y))) <= rad2)
                    {
                        return param[i];
                    }
                }

                //check receivers and surrogates

                for (int i = 0; i < this.receiverParams.Count; i++)
                {
                    PointF p = this.receiverParams[i].GetGrip();
                    if ((((p.X - pt.X) * (p.X - pt.X)) + ((p.Y - pt.Y) * (p.Y - pt.Y))) <= rad2)
                    {
                        return this.receiverParams[i];
                    }

                }
                for (int i = 0; i < this.surrogate_propagates.Count; i++)
                {
                    PointF p = this.surrogate_propagates[i].Parameter.GetGrip();
                    if ((((p.X - pt.X) * (p.X - pt.X)) + ((p.Y - pt.Y) * (p.Y - pt.Y))) <= rad2)
                    {
                        // The surrogate's Parameter is returned, not the surrogate itself, so
                        // callers receive an IterParameter they can pass to addConnection.
                        return this.surrogate_propagates[i].Parameter;
                    }

                }
            }
            if (side == PARAM_SIDE.OUT || side == PARAM_SIDE.INOUT)
            {
                param = new NodeParameter[this.out_parameter_id_map.Count];

                this.out_parameter_id_map.Values.CopyTo(param, 0);
                for (int i = 0; i < param.Length; i++)
                {
                    PointF p = param[i].GHParam.Attributes.OutputGrip;
                    if ((((p.X - pt.X) * (p.X - pt.X)) + ((p.Y - pt.Y) * (p.Y - pt.Y))) <= rad2)
                    {
                        return param[i];
                    }
                }

                //check propagates
                for (int i = 0; i < this.propagateParams.Count; i++)
                {
                    PointF p = this.propagateParams[i].GetGrip();
                    if ((((p.X - pt.X) * (p.X - pt.X)) + ((p.Y - pt.Y) * (p.Y - pt.Y))) <= rad2)
                    {
                        return this.propagateParams[i];
                    }

                }
            
            }

            return null;
        }


        /// <summary>
        /// Hit testing is left entirely to each edge layout's contains; the first matching edge, in
        /// graph edge order, wins.
        /// </summary>
        public IterEdge FindWireAtPoint(PointF pt, float rad)
        {
            //iterate all edges and contains.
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
        /// Looks a Grasshopper parameter's InstanceGuid up in the chosen map and returns null when
        /// it is absent. For INOUT, the input map is checked first, so a Guid present in both maps
        /// yields the input entry.
        /// </summary>
        public NodeParameter FindParameter(Guid id, PARAM_SIDE side)
        {
            NodeParameter result = null;
            // Both constructors and RegisterParameters assign these maps, so this guard only
            // triggers if they are set to null some other way.
            if (this.in_parameter_id_map == null || this.out_parameter_id_map == null)
                throw new Exception("Getting paramter failed (maps are null). Call registerParameters()first.");

            if (side == PARAM_SIDE.IN)
            {
                this.in_parameter_id_map.TryGetValue(id, out result);
            }
            else if (side == PARAM_SIDE.OUT)
            {
                this.out_parameter_id_map.TryGetValue(id, out result);
            }
            else if (side == PARAM_SIDE.INOUT)
            {
                this.in_parameter_id_map.TryGetValue(id, out result);
                if (result != null)
                {
                    return result;           
                }
                
                this.out_parameter_id_map.TryGetValue(id, out result);
            }
            return result;
        }

        /// <summary>
        /// Checks node layouts first, then surrogates, and returns the first bounds containing pt.
        /// </summary>
        public IteratorObjectLayout FindObjectAtPoint(PointF pt)
        {
            if (this.graph == null)
            {
                return null;
            }

            IterNode[] nodes = this.graph.getNodesT();
            
            if (nodes == null)
            {
                return null;
            }

            for (int i = 0; i < nodes.Length; i++)
            {
                IteratorObjectLayout layout = nodes[i].Layout;
                // A node without a layout ends the whole search with null, so nodes after it and
                // all surrogates are never checked.
                if(layout == null)
                {
                    Rhino.RhinoApp.WriteLine("error: node does not have a valid layout");
                    return null;
                }
                if (layout.boundContain(pt))
                {
                    return layout;
                }
            }

            for (int i = 0; i < this.surrogate_propagates.Count; i++)
            {
                if (this.surrogate_propagates[i].Layout.boundContain(pt))
                {
                    return this.surrogate_propagates[i].Layout;
                }
            
            }
            
            return null;
        }

        public IterNode[] Nodes
        {
            get { return this.graph.getNodesT(); }
        }

        public List<IterEdge> Edges
        {
            get { return this.graph.Edges; }
        }

        /// <summary>
        /// Writes an "iteratorDocument" chunk holding "ghdoc" (the internal Grasshopper document),
        /// then "propagates" and "receivers". Each of these stores a "count" and indexed child
        /// chunks written by WriteParameter. Surrogates and controllers are not written. Read
        /// expects exactly this layout.
        /// </summary>
        public bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            GH_IO.Serialization.GH_IWriter cnk = writer.CreateChunk("iteratorDocument");
            
            /*
             * First write out internal GH document
             */
            GH_IO.Serialization.GH_IWriter ghdocCnk = cnk.CreateChunk("ghdoc");
            this.internalDocument.Write(ghdocCnk);

            GH_IO.Serialization.GH_IWriter propsCnk = cnk.CreateChunk("propagates");
            GH_IO.Serialization.GH_IWriter recsCnk = cnk.CreateChunk("receivers");

            propsCnk.SetInt32("count",this.Propagate.Count);
            for (int i = 0; i < this.Propagate.Count; i++)
            {
                ExternalParameter prop = this.Propagate[i];
                GH_IO.Serialization.GH_IWriter propCnk = propsCnk.CreateChunk("propagate",i);
                this.WriteParameter(propCnk, prop);
            
            }

            recsCnk.SetInt32("count", this.Receive.Count);
            for (int i = 0; i < this.Receive.Count; i++)
            {
                ExternalParameter rec = this.Receive[i];
                GH_IO.Serialization.GH_IWriter recCnk = recsCnk.CreateChunk("receiver",i);
                this.WriteParameter(recCnk, rec);
            }
            return true;
        }

        /// <summary>
        /// Any missing chunk or mismatch returns false. Because SetData is called only at the end,
        /// a failed Read leaves this document exactly as it was.
        /// </summary>
        public bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            GH_IO.Serialization.GH_IReader cnk = reader.FindChunk("iteratorDocument");
            if (cnk == null)
            {
                return false;
            }

            GH_IO.Serialization.GH_IReader ghdocCnk = cnk.FindChunk("ghdoc");
            if(ghdocCnk == null)
            {
                return false;
            }
            // The stored document is read into a fresh GH_Document, and the graph is built from
            // all of its objects, with an empty set as the first argument.
            GH_Document newDoc = new GH_Document();
            

            if(!newDoc.Read(ghdocCnk))
            {
                return false;
            }

            HashSet<Guid> empty = new HashSet<Guid>();

            DocumentBuilder db = new DocumentBuilder();
            Graph<IterNode, IterEdge, double> gr = db.BuildGraph(empty, newDoc.Objects);
            
            
            GH_IO.Serialization.GH_IReader propCnk = cnk.FindChunk("propagates");
            GH_IO.Serialization.GH_IReader recCnk = cnk.FindChunk("receivers");

            if(propCnk == null || recCnk == null)
            {
                return false;
            }

            List<ExternalParameter> props = new List<ExternalParameter>();

            List<ExternalParameter> recs = new List<ExternalParameter>();

    

            // GetInt32 is expected to find "count"; each index from 0 to count-1 must then have
            // its own "propagate" chunk.
            int count = propCnk.GetInt32("count");

            
            for (int i = 0; i < count; i++)
            {
                
                GH_IO.Serialization.GH_IReader uCnk = propCnk.FindChunk("propagate",i);
                if(uCnk == null)
                {
                    return false;
                }
                string params_id; 
                System.Guid params_paramgd;
                List<Guid> params_targets = new List<Guid>();

                if (!ReadParameter(uCnk, out params_id, out params_paramgd, out params_targets))
                    {
                        return false;
                    }

                //find param
                IGH_Param p = newDoc.FindParameter(params_paramgd);
                if(p == null)
                {
                    return false;
                }
                // A propagate parameter may have no sources, and its recipient count must equal
                // the number of saved targets.
                if(p.Sources.Count != 0)
                {
                    Rhino.RhinoApp.WriteLine("Propagate paramter must not have any sources");
                    return false;
                }

                if(p.Recipients.Count != params_targets.Count)
                {
                    Rhino.RhinoApp.WriteLine("Propagate target count miss-match");
                    return false;
                }
                //create IterParam
                ExternalParameter pep = new ExternalParameter(params_id,p,IterParameter.ParamType.Propagate);
                props.Add(pep);

                //fill targets
                for (int j = 0; j < params_targets.Count; j++)
                {

                    // Target j must resolve, by Guid, to the very same object as Recipients[j]; a
                    // different order from the one at write time fails the read.
                    IGH_Param temp = p.Recipients[j];

                    //find across graph
                    IGH_Param graphResult = newDoc.FindParameter(params_targets[j]);
                    if (graphResult == null)
                    {
                        return false;
                    }

                    if(graphResult != temp)
                    {
                        return false;
                    }

                    // The recipient's parent object and the recipient's input index identify the
                    // graph node, found by the parent's InstanceGuid, and the NodeParameter at
                    // that same input index.
                    IGH_DocumentObject temp2 = GrasshopperGraphUtils.getParameterParent(temp);
                    int index = GrasshopperGraphUtils.getInputParameterIndex(temp, temp2);
                    //find object in the graph
                    IterNode node = gr.getNodeByData(temp2.InstanceGuid);
                    NodeParameter found = node.InParams[index];
                    // The target is registered with false here, while the interactive connection
                    // methods pass true.
                    pep.AddTarget(found,false);

                }
            }

            count = recCnk.GetInt32("count");
            for (int i = 0; i < count; i++)
            {
                GH_IO.Serialization.GH_IReader uCnk = recCnk.FindChunk("receiver", i);
                if (uCnk == null)
                {
                    return false;
                }
                string params_id;
                System.Guid params_paramgd;
                List<Guid> params_sources = new List<Guid>();

                if (!ReadParameter(uCnk, out params_id, out params_paramgd, out params_sources))
                {
                    return false;
                }
                
                //find param
                IGH_Param p = newDoc.FindParameter(params_paramgd);
                if (p == null)
                {
                    return false;
                }
                // Receivers mirror propagates: no recipients are allowed, the source count must
                // match, and each source maps to a node's output parameter by its output index.
                if(p.Recipients.Count != 0)
                {
                    Rhino.RhinoApp.WriteLine("Receiver paramter must not have any receipients");
                    return false;
                }
                if(p.Sources.Count != params_sources.Count)
                {
                    Rhino.RhinoApp.WriteLine("Receiver source count miss-match");
                    return false;
                }

                //create IterParam
                ExternalParameter pep = new ExternalParameter(params_id, p,IterParameter.ParamType.Receiver);
                recs.Add(pep);

                //fill targets
                for (int j = 0; j < params_sources.Count; j++)
                {

                    IGH_Param temp = p.Sources[j];

                    //find across graph
                    IGH_Param graphResult = newDoc.FindParameter(params_sources[j]);
                    if (graphResult == null)
                    {
                        return false;
                    }

                    if (graphResult != temp)
                    {
                        return false;
                    }

                    IGH_DocumentObject temp2 = GrasshopperGraphUtils.getParameterParent(temp);
                    int index = GrasshopperGraphUtils.getOutputParameterIndex(temp, temp2);
                    //find object in the graph
                    IterNode node = gr.getNodeByData(temp2.InstanceGuid);
                    NodeParameter found = node.OutParams[index];
                    pep.AddTarget(found, false);

                }
            }
            // Controllers are not serialized, so the rebuilt document always starts with none.
            List<IterController> controllers = new List<IterController>();

            this.SetData(gr, newDoc, props, recs, controllers);

            return true;
        }
        /*
         * write/read for external parameters.
         */
        private bool WriteParameter(GH_IO.Serialization.GH_IWriter writer,
            ExternalParameter parameter)
        {
            // Stores the parameter's Id string, its Grasshopper InstanceGuid, and a "targets"
            // chunk with one indexed Guid per target; for receivers these are the node outputs
            // that feed it.
            writer.SetString("id", parameter.Id);
            writer.SetGuid("paramId", parameter.GHParam.InstanceGuid);

            GH_IO.Serialization.GH_IWriter targetsCnk = writer.CreateChunk("targets");
            targetsCnk.SetInt32("count",parameter.Targets.Count);
            for (int i = 0; i < parameter.Targets.Count; i++)
            {
                targetsCnk.SetGuid("target", i, parameter.Targets[i].GHParam.InstanceGuid);
            }
            return true;
        }
        /// <summary>
        /// All out values are assigned on every path, as C# requires. It returns false only when
        /// the "targets" chunk is missing; "count" zero yields an empty list.
        /// </summary>
        private bool ReadParameter(GH_IO.Serialization.GH_IReader reader, out string id, out Guid paramId, out List<Guid> targets)
        {
            targets = null;
            id = reader.GetString("id");
            paramId = reader.GetGuid("paramId");

            targets = new List<Guid>();
            GH_IO.Serialization.GH_IReader targetsCnk = reader.FindChunk("targets");
            if (targetsCnk == null)
            {
                return false;
            }
            int count = targetsCnk.GetInt32("count");

            for (int i = 0; i < count; i++)
            {
                Guid g = targetsCnk.GetGuid("target", i);
                targets.Add(g);
            }
            return true;
        }

        /// <summary>
        /// Does nothing unless the unit exists, at least two threads are requested, its state is
        /// Ready and it has an evaluation context; in those cases any LWDocuments already on the
        /// context are left untouched.
        /// </summary>
        public void PrepareThreadData(EvaluationUnit unit, int num_threads)
        {
            if (unit == null)
            {
                return;
            }
            if (num_threads < 2) { return; }
            if (unit.State != EvaluationUnit.UnitState.Ready) { return; }
            if (unit.EvaluationContext == null)
            {
                return;
            }
            this.PrepareThreadData(unit.EvaluationContext, num_threads);                                
        }
        /// <summary>
        /// Gathers the Grasshopper objects of nodes in state Eval or DataProvider and records node
        /// id by InstanceGuid. For each thread it copies those objects into a new document and
        /// copies every propagate and receiver Grasshopper parameter. Each copy is wired to the
        /// copies of its original recipients or sources, which are found in the new document by the
        /// original InstanceGuid. For example, 4 threads and 10 evaluated nodes give 4 documents,
        /// each holding 10 copies.
        /// </summary>
        public void PrepareThreadData(EvaluationContext ectx, int num_threads)
        {
            //collect the nodes from the graph that are in the evaluation.

            List<IGH_DocumentObject> doList = new List<IGH_DocumentObject>();
            Dictionary<Guid, long> clust_node_map = new Dictionary<Guid, long>();

            foreach (KeyValuePair<long, EvaluationContext.NodeEvalState> nodeState in ectx.NodeStates)
            {
                IterNode n = (IterNode)this.graph.getNode(nodeState.Key);
                if (nodeState.Value == EvaluationContext.NodeEvalState.Eval || nodeState.Value == EvaluationContext.NodeEvalState.DataProvider)
                {
                    doList.Add(n.GHObject);
                    clust_node_map.Add(n.GHObject.InstanceGuid, n.Id);
                }

            }
            List<LightWeightDocument> documents = new List<LightWeightDocument>();
            for (int i = 0; i < num_threads; i++)
            {
                GH_Document d = NetworkDuplicator.duplicateObjects(doList);

                Dictionary<string, IGH_Param> prop_map = new Dictionary<string, IGH_Param>();
                Dictionary<string, IGH_Param> rec_map = new Dictionary<string, IGH_Param>();

                for (int j = 0; j < ectx.Propagates.Length; j++)
                {
                    // Propagates are looked up through the id map, so an Id missing from
                    // propagateParamMap throws KeyNotFoundException.
                    IGH_Param orig = this.propagateParamMap[ectx.Propagates[j].Id].GHParam;
                    IGH_Param dup = (IGH_Param)NetworkDuplicator.duplicateObject(orig);
                    prop_map.Add(ectx.Propagates[j].Id, dup);

                    for (int k = 0; k < orig.Recipients.Count; k++)
                    {
                        IGH_Param recp = orig.Recipients[k];
                        IGH_Param recp_dup = d.FindParameter(recp.InstanceGuid);
                        if (recp_dup != null)
                        {
                            recp_dup.Sources.Add(dup);
                            dup.Recipients.Add(recp_dup);
                        }
                        else
                        {
                            // A recipient copy that cannot be found is reported, and only that
                            // link is skipped; the rest of the copy is kept.
                            Rhino.RhinoApp.WriteLine("duplication failed.");
                        }
                    }

                }
                for (int j = 0; j < ectx.Receivers.Length; j++)
                {
                    IGH_Param orig = this.receiverParamMap[ectx.Receivers[j].Id].GHParam;
                    IGH_Param dup = (IGH_Param)NetworkDuplicator.duplicateObject(orig);
                    rec_map.Add(ectx.Receivers[j].Id, dup);
                    for (int k = 0; k < orig.Sources.Count; k++)
                    {
                        IGH_Param rec = orig.Sources[k];

                        IGH_Param recp_dup = d.FindParameter(rec.InstanceGuid);
                        if (recp_dup != null)
                        {
                            recp_dup.Recipients.Add(dup);
                            dup.Sources.Add(recp_dup);
                        }
                        else
                        {
                            Rhino.RhinoApp.WriteLine("duplication failed.");
                        }
                    }

                }

                // Maps each node id to its copied object by looking up the copy's InstanceGuid in
                // clust_node_map; any object in d whose Guid was not collected above makes the
                // indexer throw.
                Dictionary<long, IGH_ActiveObject> idMap = new Dictionary<long, IGH_ActiveObject>();
                for (int j = 0; j < d.Objects.Count; j++)
                {
                    idMap.Add(clust_node_map[d.Objects[j].InstanceGuid], (IGH_ActiveObject)d.Objects[j]);
                }

                LightWeightDocument docu = new LightWeightDocument(d, idMap, prop_map, rec_map);
                documents.Add(docu);
            }
            // The list on the context is replaced, one lightweight document per thread, in
            // creation order.
            ectx.LWDocuments = documents;
        }

        /// <summary>
        /// Collects the InstanceGuids of nodes that are neither Eval nor DataProvider, and wraps
        /// each propagate and receiver of ectx by Id with its Grasshopper parameter. From these and
        /// the internal document it builds a new IteratorDocument through DocumentBuilder, then
        /// builds an evaluation context for it.
        /// </summary>
        public void ExtractEvaluation(EvaluationContext ectx)
        {
            if (ectx == null)
            {
                return;
            }

            //collect the nodes from the graph that are in the evaluation.
            List<Guid> compNodes = new List<System.Guid>();

            foreach (KeyValuePair<long, EvaluationContext.NodeEvalState> nodeState in ectx.NodeStates)
            {
                IterNode n = (IterNode)this.graph.getNode(nodeState.Key);
                if (nodeState.Value != EvaluationContext.NodeEvalState.Eval && nodeState.Value != EvaluationContext.NodeEvalState.DataProvider)
                {
                    compNodes.Add(n.GHObject.InstanceGuid);
                }

            }
            List<ParameterWrapper> propsEval = new List<ParameterWrapper>();
            List<ParameterWrapper> recsEval = new List<ParameterWrapper>();

            for (int j = 0; j < ectx.Propagates.Length; j++)
            {
                propsEval.Add(new ParameterWrapper(ectx.Propagates[j].Id, this.propagateParamMap[ectx.Propagates[j].Id].GHParam));
            }
            for (int j = 0; j < ectx.Receivers.Length; j++)
            {
                recsEval.Add(new ParameterWrapper(ectx.Receivers[j].Id, this.receiverParamMap[ectx.Receivers[j].Id].GHParam));
            }
            DocumentBuilder db = new DocumentBuilder();
            IteratorDocument iteratorDoc = db.BuildDocument(compNodes, propsEval, recsEval, null, this.internalDocument, true, false);

            EvaluationContext.build(iteratorDoc);
            
        }

        /// <summary>
        /// Wraps every propagate and receiver by Id and Grasshopper parameter, then has
        /// DocumentBuilder build a new document from the internal document and the current
        /// controllers. It passes an empty Guid list and both flags false, where ExtractEvaluation
        /// passes true for the first flag. Surrogates are not passed.
        /// </summary>
        public IteratorDocument Duplicate()
        {
            List<ParameterWrapper> properties = new List<ParameterWrapper>();
            List<ParameterWrapper> receivers = new List<ParameterWrapper>();

            for (int i = 0; i < this.propagateParams.Count; i++)
            {
                properties.Add(new ParameterWrapper(this.propagateParams[i].Id, this.propagateParams[i].GHParam));
            }
            for (int i = 0; i < this.receiverParams.Count; i++)
            {
                receivers.Add(new ParameterWrapper(this.receiverParams[i].Id, this.receiverParams[i].GHParam));
            }
            DocumentBuilder db = new DocumentBuilder();
            List<Guid> guids = new List<Guid>();
            return db.BuildDocument(guids, properties, receivers, this.controllers, this.internalDocument,false,false);
        }
    }
}
