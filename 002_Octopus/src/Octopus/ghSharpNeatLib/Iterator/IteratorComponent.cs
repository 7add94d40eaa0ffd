/*
 * Grasshopper component base class for iterator components: it holds the propagate, receiver and
 * controller managers and the evaluation units, builds an IteratorDocument graph of the components
 * connected to them, and passes that graph to a solver. PostConstructor calls the subclass
 * registration hooks in a fixed order, then creates the behavior and the solver. Document events,
 * link changes and each solve call BuildDocument, which replaces the graph and rebuilds every unit
 * on it. Write saves parameters as typed chunks and their targets as instance guids. Read keeps
 * those guids unresolved until DocumentContextChanged finds them in the live document and forces a
 * rebuild.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;


using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;

using Rhino;
using Rhino.Geometry;
using Rhino.Collections;

using GH_IO;
using GH_IO.Serialization;

using Octopus.ghSharpNeatLib.Iterator.graph;

namespace Octopus.ghSharpNeatLib.Iterator
{
	public abstract class IteratorComponent : GH_Component
    {
        /// <summary>
        /// The numeric values are cast to int for RemoveObjectDependency, and ParameterLink
        /// compares against 0 and 1 in the same way.
        /// </summary>
        public enum ParamSide { Propagate = 0, Receiver = 1, Controller=2}

        /// <summary>
        /// Created in PostConstructor and shared with unitManager, so unit names stamped on
        /// wrappers there are visible here.
        /// </summary>
        protected ExternalParameterManager propagates;
        protected ExternalParameterManager receiver;
        protected ControllerManager controller;
        protected EvaluationUnitManager unitManager;
        /// <summary>
        /// Obtained lazily from the subclass through SetupSolver in setupInternal; BuildDocument
        /// and the Document setter push each new graph into it.
        /// </summary>
        protected GH_Solve _solver;

        /// <summary>
        /// The most recently built graph; it stays null until a BuildDocument call gets far enough
        /// to assign it.
        /// </summary>
        protected IteratorDocument document;

        /// <summary>
        /// Neat genomes embedded in the GH file via binary serialization
        /// </summary>
        public List<SharpNeatLib.NeatGenome.NeatGenome> NeatGenomesToSerialize;
        
        /// <summary>
        /// Stops the deletion and solution-end handlers from being subscribed a second time on
        /// later resolve or link calls.
        /// </summary>
        private bool eventsRegistered;
        /// <summary>
        /// Set once this component itself shows up in a deletion event, after which solution-end
        /// rebuilds are skipped.
        /// </summary>
        private bool already_deleted;

        //Recalulate connectivity of external parameters after deserialization
        private List<Tuple<int, List<Guid>>> unresolved_propagate_targets;
        /// <summary>
        /// Each tuple pairs a parameter's position in the saved file with the target guids stored
        /// for it; the Read helpers fill it, and ResolveExternalParameters empties it.
        /// </summary>
        private List<Tuple<int, List<Guid>>> unresolved_receiver_targets;
        private List<Tuple<int, List<Guid>>> unresolved_controller_targets;

        /// <summary>
        /// Wraps the delegate from CreateBehavior; SolveInstance runs it on each solve.
        /// </summary>
        IteratorBehavior behavior;

        //Flag whehter a Dialog Window is spawned on start or not. To be viewed in that window
        bool openDialogWindow = false;

        //Flag that indicates whether an Iterator component rebuilds the document at all.
        private bool rebuild = true;

        //Pinging document changes based on AutoRebuild Flag.
        private bool RebuildEverytime = true;

        DocumentWatcher watcher = new DocumentWatcher();

        /// <summary>
        /// Called once, from PostConstructor, after all managers have been filled.
        /// </summary>
        public abstract Action<IGH_DataAccess> CreateBehavior();

        /// <summary>
        /// The registration hooks are called in PostConstructor in this order: propagates,
        /// receivers, controllers, then evaluation units.
        /// </summary>
        public abstract void RegisterPropagates(ExternalParameterManager propagateManager);
        public abstract void RegisterRecievers(ExternalParameterManager receiverManager);

        public abstract void RegisterControllers(ControllerManager controllerManager);

        public abstract void RegisterEvaluationUnits(EvaluationUnitManager unitManager);

        public abstract void Execute();

        public abstract GH_Solve SetupSolver();

        /// <summary>
        /// Only allocates the unresolved-target lists and the genome list; the managers exist only
        /// after PostConstructor has run.
        /// </summary>
        public IteratorComponent(string name, string nickname, string desc, string cat, string subcat)
        : base(name, nickname, desc, cat, subcat)
        {
            unresolved_propagate_targets = new List<Tuple<int, List<Guid>>>();
            unresolved_receiver_targets = new List<Tuple<int, List<Guid>>>();
            unresolved_controller_targets = new List<Tuple<int, List<Guid>>>();
            NeatGenomesToSerialize = new List<SharpNeatLib.NeatGenome.NeatGenome>();

        }

        /// <summary>
        /// Propagates and receivers are registered before unitManager is created and before
        /// RegisterEvaluationUnits, because RegisterUnit rejects any unit whose ids are not already
        /// in those managers. The solver is set up last, through setupInternal.
        /// </summary>
        protected override void PostConstructor()
        {
            base.PostConstructor();

            propagates = new ExternalParameterManager(this);
            receiver = new ExternalParameterManager(this);
            controller = new ControllerManager(this);

            RegisterPropagates(propagates);
            RegisterRecievers(receiver);

            unitManager = new EvaluationUnitManager(this, propagates, receiver, controller);

            RegisterControllers(controller);
            RegisterEvaluationUnits(unitManager);

            behavior = new IteratorBehavior(CreateBehavior());

            setupInternal();
        }

		public override void CreateAttributes()
        {
            m_attributes = new IteratorComponentAttribute(this);
        }

        #region Accessible members

        /// <summary>
        /// When false, BuildDocument returns at once, so no graph is built or replaced.
        /// </summary>
        public bool Rebuild
        {
            get { return rebuild; }
            set { rebuild = value; }
        }


        /// <summary>
        /// Spawns a seperate dialog window on start
        /// </summary>
        public bool OpenDialogWindow
        {
            get { return openDialogWindow; }
            set { openDialogWindow = value; }
        }


        /// <summary>
        /// Lets callers add to the propagate manager after construction; nothing is rebuilt here,
        /// so the graph picks it up at the next BuildDocument.
        /// </summary>
        public void RegisterPropagate(Action<ExternalParameterManager> register)
        {
            register(propagates);
        }

        public void RegisterReceiver(Action<ExternalParameterManager> register)
        {
            register(receiver);
        }

        /// <summary>
        /// Attaches the parameter through the manager, then rebuilds only that unit on the current
        /// graph. If no graph exists yet, the unit is built later by the unit loop in
        /// BuildDocument.
        /// </summary>
        public void AddPrameterToUnit(string id,ParamSide side, string unit, int index){
            unitManager.AddPrameterToUnit(id, side, unit, index);

            if (document != null)
            {
                EvaluationUnit eval_unit = unitManager.GetEvalUnit(unit);
                if (eval_unit != null)
                    document.BuildEvaluationUnit(eval_unit);
            }
        }

        

        /// <summary>
        /// Throws ArgumentException for an unknown id. If the wrapper names a unit, the id is first
        /// removed from that unit; a name with no matching unit raises InvalidOperationException
        /// before the parameter is removed. The Controller side is ignored, and the graph is not
        /// rebuilt here.
        /// </summary>
        public void UnregisterParameter(String id, ParamSide side)
        {
            if (side == ParamSide.Propagate)
            {
                 ParameterWrapper wrapper=propagates[id];

                 if (wrapper == null){
                     throw new ArgumentException("Propagate [" + id + "] does not exist and cannot be unregistered");
                 }

                 String unit = wrapper.EvaluationUnit;
                 if (unit != null){
                     EvaluationUnit eval_unit = EvaluationUnits.GetEvalUnit(unit);

                     if (eval_unit == null)
                         throw new InvalidOperationException("Paramter EvaluationUnit inconsistency detected");

                     eval_unit.RemovePropagate(id);
                 }

                 propagates.UnregisterParameter(id);
            }
            else if (side == ParamSide.Receiver)
            {
                ParameterWrapper wrapper = receiver[id];

                if (wrapper == null)
                {
                    throw new ArgumentException("Receiver [" + id + "] does not exist and cannot be unregistered");
                }

                String unit = wrapper.EvaluationUnit;
                if (unit != null)
                {
                    EvaluationUnit eval_unit = EvaluationUnits.GetEvalUnit(unit);

                    if (eval_unit == null)
                        throw new InvalidOperationException("Paramter EvaluationUnit inconsistency detected");

                    eval_unit.RemoveReceiver(id);
                }

                receiver.UnregisterParameter(id);
            }
        }

        public EvaluationUnitManager EvaluationUnits
        {
            get { return unitManager; }
        }

        public ParameterWrapper GetPropagate(String id)
        {
            return propagates[id];
        }

        public ParameterWrapper GetReceiver(String id)
        {
            return receiver[id];
        }

        public IterController GetController(String id)
        {
            return controller.GetController(id);
        }

        /// <summary>
        /// Exposes the live manager; ResolveExternalParameters and serialization index into it by
        /// position.
        /// </summary>
        public ExternalParameterManager Propagate
        {
            get
            {
                return this.propagates;
            }
        }

        public ExternalParameterManager Receive
        {
            get
            {
                return this.receiver;
            }
        }

        public List<IterController> Controllers
        {
            get { return this.controller.Controller; }
        }

        /// <summary>
        /// The setter writes into _solver, so it relies on setupInternal having produced a solver.
        /// </summary>
        public IteratorDocument Document
        {
            get { return this.document; }
            set { document = value; _solver.Document = document; }

        }
        #endregion


        #region Events

        /// <summary>
        /// Subscribes to whatever document OnPingDocument returns at the first call; later calls do
        /// nothing, even if the component has moved to another document.
        /// </summary>
        private void RegisterEvents()
        {
            if (!eventsRegistered)
            {
                OnPingDocument().ObjectsDeleted += Iterator_Component_ObjectsDeleted;
                OnPingDocument().SolutionEnd += Iterator_Component_SolutionEnd;
                eventsRegistered = true;
            }
        }

        /// <summary>
        /// Forces a full graph build as soon as the component lands in a document, then starts the
        /// watcher on it.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);

            BuildDocument(true);
            watcher.StartWatching(document);
        }

        /// <summary>
        /// Targets read from a file are resolved first, so the non-forced build that follows sees
        /// the restored links. ResolveExternalParameters may already have forced its own build.
        /// </summary>
        public override void DocumentContextChanged(GH_Document document, GH_DocumentContext context)
        {
            base.DocumentContextChanged(document, context);
            ResolveExternalParameters(document);

            BuildDocument(false);
        }

        /// <summary>
        /// Rebuilds after each solution unless this component has been deleted.
        /// </summary>
        void Iterator_Component_SolutionEnd(object sender, GH_SolutionEventArgs e)
        {
            if (already_deleted)
                return;
            BuildDocument(false);
        }

        void WatchObjects(GH_Document document)
        {
        }

        /// <summary>
        /// For every deleted object, including this component, its guid is dropped as a dependency
        /// from both parameter managers and handed to the controller manager.
        /// </summary>
        void Iterator_Component_ObjectsDeleted(object sender, GH_DocObjectEventArgs e)
        {
            for (int i = 0; i < e.Objects.Count; i++)
            {
                if (e.Objects[i].InstanceGuid.Equals(InstanceGuid))
                {
                    already_deleted = true;
                }
                propagates.RemoveObjectDependency(e.Objects[i].InstanceGuid, (int)ParamSide.Propagate);
                receiver.RemoveObjectDependency(e.Objects[i].InstanceGuid, (int)ParamSide.Receiver);
                controller.OnObjectDeleted(e.Objects[i]);
            }
        }

        /// <summary>
        /// Turns saved guids into live links. A parameter gets targets only if it has none yet, so
        /// existing links are not doubled. Guids that the document cannot find are dropped.
        /// Example: tuple (2, [g1, g2]) where only g1 exists adds g1 to propagate 2. Each list is
        /// cleared afterwards, so a second call finds nothing to do. A forced rebuild follows
        /// whenever any list was non-empty, even if no guid was found. The method returns true in
        /// every case.
        /// </summary>
        bool ResolveExternalParameters(GH_Document doc)
        {
            bool something_resolved = false;
            if (unresolved_propagate_targets != null && unresolved_propagate_targets.Count > 0)
            {
                for (int i = 0; i < unresolved_propagate_targets.Count; i++)
                {
                    int index = unresolved_propagate_targets[i].Item1;
                    List<Guid> targets = unresolved_propagate_targets[i].Item2;

                    // The saved position is checked against the current count, because Read may
                    // have stopped early and registered fewer parameters than were saved.
                    if (index < Propagate.Params.Count)
                    {
                        ParameterWrapper wrapper = Propagate[index];

                        if (wrapper.Targets.Count == 0)
                        {
                            for (int trgs = 0; trgs < targets.Count; trgs++)
                            {
                                IGH_Param resolved = doc.FindParameter(targets[trgs]);
                                if (resolved != null)
                                {
                                    wrapper.AddTarget(resolved);

                                }


                            }
                        }

                    }

                }
                something_resolved = true;
            }
            unresolved_propagate_targets.Clear();

            if (unresolved_receiver_targets != null && unresolved_receiver_targets.Count > 0)
            {
                for (int i = 0; i < unresolved_receiver_targets.Count; i++)
                {
                    int index = unresolved_receiver_targets[i].Item1;
                    List<Guid> targets = unresolved_receiver_targets[i].Item2;

                    if (index < Receive.Params.Count)
                    {
                        ParameterWrapper wrapper = Receive[index];

                        if (wrapper.Targets.Count == 0)
                        {
                            for (int trgs = 0; trgs < targets.Count; trgs++)
                            {
                                IGH_Param resolved = doc.FindParameter(targets[trgs]);
                                if (resolved != null)
                                {
                                    wrapper.AddTarget(resolved);

                                }


                            }
                        }

                    }

                }
                something_resolved = true;
            }
            unresolved_receiver_targets.Clear();

            if (unresolved_controller_targets != null && unresolved_controller_targets.Count > 0)
            {
                for (int i = 0; i < unresolved_controller_targets.Count; i++)
                {
                    int index = unresolved_controller_targets[i].Item1;
                    List<Guid> targets = unresolved_controller_targets[i].Item2;

                    if (index < Controllers.Count)
                    {
                        IterController controller = Controllers[index];

                        if (controller.Targets.Count == 0)
                        {
                            for (int trgs = 0; trgs < targets.Count; trgs++)
                            {
                                IGH_DocumentObject obj = doc.FindObject(targets[trgs], true);
                                if (obj != null)
                                {
                                    controller.AddTarget(obj);

                                }


                            }
                        }

                    }

                }
                something_resolved = true;
            }
            unresolved_controller_targets.Clear();

            RegisterEvents();
            // Events are registered before the forced build, so later deletions and solution ends
            // are tracked from the restored state.
            if (something_resolved)
                BuildDocument(true);

            return true;
        }

        //do entire graph construction and propagate to target components if we know that the graph changed
        public void BuildDocument( bool force )
        {
            GH_Document ghdoc = OnPingDocument();

            // Checked after the document lookup; with Rebuild off nothing below runs.
            if (!rebuild) 
                return;
            
            try
            {
                // With && binding tighter than ||, a rebuild happens when force is true, or when
                // auto-rebuild is on. Trace: force false and RebuildEverytime true gives a
                // rebuild; force false and RebuildEverytime false gives no rebuild, whatever
                // DetectChanges returns. So with auto-rebuild off, only forced calls rebuild.
                bool rebuildRequired = force || RebuildEverytime;

                if ((document != null) && (rebuildRequired == false))
                    rebuildRequired = (document.DetectChanges(ghdoc) == false);

                if (rebuildRequired && RebuildEverytime || force)
                {

                    DocumentBuilder builder = new DocumentBuilder();

                    List<Guid> guids = new List<Guid>();
                    // The graph is built outward from this component's own instance.
                    guids.Add(InstanceGuid);

                    IteratorDocument igdoc = builder.BuildDocument(
                        guids,
                        Propagate.Params,
                        Receive.Params,
                        Controllers,
                        ghdoc,
                        true,
                        false);

                    // The old graph is replaced outright, and every registered unit is rebuilt on
                    // the new one before the solver receives it.
                    document = igdoc;

                    foreach (EvaluationUnit unit in unitManager.EvalUnits)
                    {
                        document.BuildEvaluationUnit(unit);
                    }

                    _solver.Document = document;
                }
            }
            catch (Exception ex)
            {
                // Any exception during the build is written to the Rhino command line and not
                // rethrown, so a failed build never stops the caller.
                Rhino.RhinoApp.WriteLine(ex.ToString());
            }
        }

        

        /// <summary>
        /// Adds or removes one controller target, then subscribes to document events if needed and
        /// forces a rebuild, so the graph reflects the link at once.
        /// </summary>
        public void ControllerLink(IterController ctr, IGH_DocumentObject obj, bool add)
        {
            if (add)
                ctr.AddTarget(obj);
            else
                ctr.RemoveTarget(obj);
            RegisterEvents();
            BuildDocument(true);
        }

        //adds/removes targets to the parametermanagers and triggers a rebuild
        public void ParameterLink(ParameterWrapper external_param, IGH_Param target, int side, bool add)
        {

			//Sending side
            if (side == 0 ){
                // Both sides change the wrapper's target list in the same way; a side other than 0
                // or 1 changes nothing but still rebuilds.
                if (add)
                    external_param.AddTarget(target);
                else
                    external_param.RemoveTarget(target);
            }
                //Recieving side
            else if (side == 1){
                if (add)
                    external_param.AddTarget(target);
                else
                    external_param.RemoveTarget(target);
            }

            RegisterEvents();

            BuildDocument(true);
        }
     
        /// <summary>
        /// Makes sure a solver exists before the subclass Execute runs.
        /// </summary>
        public void executeInternal()
        {
            setupInternal();
            Execute();
        }

        /// <summary>
        /// SetupSolver is asked again on each call while _solver is null, so a subclass that first
        /// returns null can supply a solver later.
        /// </summary>
        private void setupInternal()
        {
            if (_solver == null)
                _solver = SetupSolver();

            if (_solver == null){
                RhinoApp.WriteLine("No solver was specified.");
                return;
            }
        }

        protected sealed override void SolveInstance(IGH_DataAccess DA)
        {
            BuildDocument(true); //needed fo proper computation because of of early behavior call that depends on connectivity info
            // The graph is rebuilt above before this check, so a component without a behavior
            // still gets a fresh graph before throwing.
            if (behavior == null)
                throw new Exception("Component has no behavior defined");

            behavior.Act(DA);
        }

        /// <summary>
        /// Runs one query on the solver; without a solver it only prints a message.
        /// </summary>
        public void Execute(Query query)
        {
            if (_solver == null)
            {
                RhinoApp.WriteLine("No solver was specified.");
                return;
            }

            _solver.execute(query);
        }

        /// <summary>
        /// Passes a batch of queries and the thread count straight to the solver.
        /// </summary>
        protected void ExecuteVector(Query[] queries, int num_threads)
        {
            if (_solver == null)
            {
                RhinoApp.WriteLine("No solver was specified.");
                return;
            }

            _solver.executeVector(queries, num_threads);
        }

        public EvaluationUnit GetEvalUnit(string name)
        {
            return unitManager.GetEvalUnit(name);
        }

        
         protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            // Forces a rebuild regardless of the auto-rebuild setting.
            Menu_AppendItem(menu, "Rebuild Connected Context", OnRebuildClick, true);
            Menu_AppendSeparator(menu);

            // The check mark shows the current RebuildEverytime value.
            Menu_AppendItem(menu, "Auto-Rebuild", OnAutoRebuild, true, RebuildEverytime);
            Menu_AppendSeparator(menu);

            Menu_AppendItem(menu, "Open Dialog Window on Start", OnOpenDialogWindow, true, OpenDialogWindow);
            Menu_AppendSeparator(menu);

            
            
        }

        private void OnRebuildClick(Object sender, EventArgs args)
        {
            BuildDocument(true);
            Instances.ActiveCanvas.Refresh();
        }

        /// <summary>
        /// Turning auto-rebuild on makes the non-forced call below rebuild at once; turning it off
        /// makes that call do nothing.
        /// </summary>
        private void OnAutoRebuild(Object sender, EventArgs args){
            RebuildEverytime = !RebuildEverytime;
            BuildDocument(false);
        }

        private void OnRebuildForcedOff(Object sender, EventArgs args){
        }

        private void OnOpenDialogWindow(Object sender, EventArgs args){
            OpenDialogWindow = !OpenDialogWindow;
        }
        #endregion

        #region serialization

        /// <summary>
        /// Layout: a "propagates" chunk with a count, then one indexed "propagate" chunk per
        /// parameter. Each holds the id, the assembly-qualified type name, a "param" sub-chunk with
        /// the parameter's own data, numTargets, and an indexed "target" guid per target. The type
        /// name lets ReadPropagates recreate the parameter with Activator; targets are stored as
        /// guids because objects can only be found again in a loaded document.
        /// </summary>
        bool WritePropagates(GH_IWriter writer)
        {
            GH_IWriter propagates_chunk = writer.CreateChunk("propagates");
            propagates_chunk.SetInt32("count", Propagate.Params.Count);
            for (int i = 0; i < Propagate.Params.Count; i++)
            {
                ParameterWrapper wrapper = Propagate.Params[i];

                GH_IWriter prop_chunk = propagates_chunk.CreateChunk("propagate", i);
                prop_chunk.SetString("id", wrapper.Id);
                prop_chunk.SetString("class", wrapper.Parameter.GetType().AssemblyQualifiedName);

                GH_IWriter param_chunk = prop_chunk.CreateChunk("param");
                prop_chunk.SetInt32("numTargets", wrapper.Targets.Count);
                wrapper.Parameter.Write(param_chunk);
                

                for (int t = 0; t < wrapper.Targets.Count; t++)
                {
                    prop_chunk.SetGuid("target", t, wrapper.Targets[t].InstanceGuid);
                }
            }
            return true;
        }

        /// <summary>
        /// Same layout as WritePropagates under "receivers"/"receiver".
        /// </summary>
        bool WriteReceivers(GH_IWriter writer)
        {
            GH_IWriter recv_chunk = writer.CreateChunk("receivers");
            recv_chunk.SetInt32("count", Receive.Params.Count);

            for (int i = 0; i < Receive.Params.Count; i++)
            {
                ParameterWrapper wrapper = Receive.Params[i];

                GH_IWriter rec_chunk = recv_chunk.CreateChunk("receiver", i);
                rec_chunk.SetString("id", wrapper.Id);
                rec_chunk.SetString("class", wrapper.Parameter.GetType().AssemblyQualifiedName);
                GH_IWriter param_chunk = rec_chunk.CreateChunk("param");
                rec_chunk.SetInt32("numTargets", wrapper.Targets.Count);

                // save old receiver source
                IList<IGH_Param> oldSource = new List<IGH_Param>(wrapper.Parameter.Sources);

                // set receiver source to empty

                wrapper.Parameter.Sources.Clear();

                // save receiver params
                Receive[i].Parameter.Write(param_chunk);

                //re-set new receiver source
                for (int s = 0; s < oldSource.Count; s++)
                {
                    Receive[i].Parameter.Sources.Add(oldSource[s]);
                }
                
                for (int t = 0; t < wrapper.Targets.Count; t++)
                {
                    rec_chunk.SetGuid("target", t, wrapper.Targets[t].InstanceGuid);
                }
            }
            return true;
        }

        bool WriteControllers(GH_IWriter writer)
        {
            return true;
        }

        /// <summary>
        /// Writes the dialog flag, the parameter chunks, the auto-rebuild flag, the evaluation
        /// units and the genome string. Results of the helper writes are ignored; only the base
        /// result is returned.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            bool super = base.Write(writer);

            #region dialog window flag
            writer.SetBoolean("dialogWindowSpawningOn", openDialogWindow);
            #endregion


            #region iter settings
            GH_IWriter set_chunk = writer.CreateChunk("iterParameters");

            WritePropagates(set_chunk);
            WriteReceivers(set_chunk);
            WriteControllers(set_chunk);
            #endregion

            #region AutoRebuildFlag
            writer.CreateChunk("AutoRebuild").SetBoolean("flag", RebuildEverytime);
            #endregion

            #region evaluation units

            // Units are stored by name, description and the ids of their members; Read rebuilds
            // them through RegisterUnit, which looks those ids up again.
            GH_IWriter unit_chunk = writer.CreateChunk("EvaluationUnits");
            unit_chunk.SetInt32("count",unitManager.EvalUnits.Count);

            for (int i = 0; i < unitManager.EvalUnits.Count; i++)
            {
                EvaluationUnit unit=unitManager.EvalUnits[i];
                GH_IWriter u=unit_chunk.CreateChunk("unit",i);

                u.SetString("name", unit.Name);
                u.SetString("description", unit.Description);
                u.SetInt32("numPropagates", unit.Propagates.Length);
                u.SetInt32("numReceivers", unit.Receivers.Length);
                u.SetInt32("numControllers", unit.Controllers.Length);

                for (int p = 0; p < unit.Propagates.Length; p++)
                {
                    GH_IWriter prop=u.CreateChunk("propagate",p);
                    prop.SetString("id", unit.Propagates[p]);
                }

                for (int p = 0; p < unit.Receivers.Length; p++)
                {
                    GH_IWriter prop = u.CreateChunk("receiver", p);
                    prop.SetString("id", unit.Receivers[p]);
                }

                for (int p = 0; p < unit.Controllers.Length; p++)
                {
                    GH_IWriter prop = u.CreateChunk("controller", p);
                    prop.SetString("id", unit.Controllers[p]);
                }
            }
            #endregion

            #region Embed NeatGenomes

            // A non-empty genome list is serialized with BinaryFormatter and stored as base64. An
            // empty list stores an empty string, so "NeatGenome_binary" is written in both cases.
            // RemoveItem first clears any value already under that key.
            if (this.NeatGenomesToSerialize.Count != 0)
            {
                IFormatter formatter = new BinaryFormatter();
                MemoryStream ms = new MemoryStream();

                try
                {


                    formatter.Serialize(ms, NeatGenomesToSerialize);
                }
                catch (Exception exc)
                {
                    // A failed serialization is only logged; whatever reached the stream is still
                    // encoded and saved.
                    RhinoApp.WriteLine("Message:" + exc.Message);
                    RhinoApp.WriteLine("Source:" + exc.Source);
                    RhinoApp.WriteLine("InnerEx:" + exc.InnerException);
                    RhinoApp.WriteLine("StackTr:" + exc.StackTrace);
                }


                string serStr = System.Convert.ToBase64String(ms.ToArray());


                if (serStr.Length == 0 || serStr == null || serStr.Trim() == "")
                {

                    RhinoApp.WriteLine("Error when saving a NeatGenome");

                }


                writer.RemoveItem("NeatGenome_binary");
                writer.SetString("NeatGenome_binary", serStr);
            }
            else
            {
                writer.RemoveItem("NeatGenome_binary");
                writer.SetString("NeatGenome_binary", ("" as string));
            }
            #endregion

            return super;
        }

        /// <summary>
        /// Clears the manager and the pending target list, then rebuilds each parameter from its
        /// type name and "param" chunk. A missing indexed chunk is skipped. A repeated id, an
        /// unknown type or a missing "param" chunk returns false at once and leaves the parameters
        /// already read registered. Targets are only queued as guids.
        /// </summary>
        bool ReadPropagates(GH_IReader reader)
        {
            HashSet<string> read_ids = new HashSet<string>();
            this.unresolved_propagate_targets = new List<Tuple<int, List<Guid>>>();
            propagates.Clear();
            int num_propagates = reader.GetInt32("count");
            for (int i = 0; i < num_propagates; i++)
            {
                GH_IReader prop_chunk = reader.FindChunk("propagate", i);

                if (prop_chunk != null)
                {
                    string id = prop_chunk.GetString("id");
                    string type = prop_chunk.GetString("class");
                    GH_IReader prm_chunk = prop_chunk.FindChunk("param");
                    int numTargets = prop_chunk.GetInt32("numTargets");

                    if (read_ids.Contains(id))
                        return false;

                    read_ids.Add(id);

                    Type prop_type = Type.GetType(type);

                    if (prop_type == null)
                        return false;


                    if (prm_chunk == null)
                        return false;

                    // Requires the saved type to have a public parameterless constructor.
                    IGH_Param created_param = (IGH_Param)System.Activator.CreateInstance(prop_type);
                    created_param.Read(prm_chunk);

                    propagates.RegisterParameter(id, created_param);

                    List<Guid> targets = new List<Guid>();

                    for (int j = 0; j < numTargets; j++)
                    {
                        Guid oid = prop_chunk.GetGuid("target", j);
                        targets.Add(oid);
                    }

                    unresolved_propagate_targets.Add(new Tuple<int, List<Guid>>(i, targets));
                }
            }
            return true;
        }

        /// <summary>
        /// Same rules as ReadPropagates, applied to receivers.
        /// </summary>
        bool ReadReceivers(GH_IReader reader)
        {
            HashSet<string> read_ids = new HashSet<string>();
            this.unresolved_receiver_targets = new List<Tuple<int, List<Guid>>>();
            receiver.Clear();
            int num_receivers = reader.GetInt32("count");
            for (int i = 0; i < num_receivers; i++)
            {
                GH_IReader prop_chunk = reader.FindChunk("receiver", i);

                if (prop_chunk != null)
                {
                    string id = prop_chunk.GetString("id");
                    string type = prop_chunk.GetString("class");
                    GH_IReader prm_chunk = prop_chunk.FindChunk("param");
                    int numTargets = prop_chunk.GetInt32("numTargets");

                    if (read_ids.Contains(id))
                        return false;

                    read_ids.Add(id);

                    Type prop_type = Type.GetType(type);

                    if (prop_type == null)
                        return false;


                    if (prm_chunk == null)
                        return false;

                    IGH_Param created_param = (IGH_Param)System.Activator.CreateInstance(prop_type);
                    created_param.Read(prm_chunk);

                    receiver.RegisterParameter(id, created_param);

                    List<Guid> targets = new List<Guid>();

                    for (int j = 0; j < numTargets; j++)
                    {
                        Guid oid = prop_chunk.GetGuid("target", j);
                        targets.Add(oid);
                    }

                    unresolved_receiver_targets.Add(new Tuple<int, List<Guid>>(i, targets));
                }
            }
            return true;
        }

        bool ReadControllers(GH_IReader reader)
        {
            return true;
        }

        /// <summary>
        /// Iterator parameters are read before evaluation units, because RegisterUnit checks unit
        /// member ids against the propagate and receiver managers. Saved targets stay unresolved
        /// here and are linked in DocumentContextChanged.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            bool super = base.Read(reader);

            #region dialog window flag
            // A missing or unreadable flag is ignored and the current value is kept.
            try
            {
                openDialogWindow = reader.GetBoolean("dialogWindowSpawningOn");
            }
            catch
            {
            }
            #endregion

            #region AutoRebuild
            // Without the chunk, RebuildEverytime keeps its current value (true for a new
            // component).
            if (reader.ChunkExists("AutoRebuild"))
            {
                GH_IReader r = reader.FindChunk("AutoRebuild");
                RebuildEverytime = r.GetBoolean("flag");
            }
            #endregion

            #region iter settings
            if (reader.ChunkExists("iterParameters"))
            {
                GH_IReader i_params = reader.FindChunk("iterParameters");

                GH_IReader pra_params = i_params.FindChunk("propagates");
                ReadPropagates(pra_params);

                GH_IReader rcv_params = i_params.FindChunk("receivers");
                ReadReceivers(rcv_params);

                GH_IReader ctr_params = i_params.FindChunk("controllers");
                ReadControllers(ctr_params);
            }
            #endregion

            #region evaluation units
            if (reader.ChunkExists("EvaluationUnits"))
            {
                // Units from the file replace all units registered by the subclass in
                // PostConstructor.
                unitManager.Clear();
                GH_IReader unit_reader = reader.FindChunk("EvaluationUnits");
                int num_units = unit_reader.GetInt32("count");
                for (int i = 0; i < num_units; i++)
                {
                    GH_IReader unit_chunk = unit_reader.FindChunk("unit", i);

                    if (unit_chunk != null)
                    {
                        string name = unit_chunk.GetString("name");
                        string description = unit_chunk.GetString("description");
                        int num_props = unit_chunk.GetInt32("numPropagates");
                        int num_recvs = unit_chunk.GetInt32("numReceivers");
                        int num_contr = unit_chunk.GetInt32("numControllers");

                        List<String> props = new List<string>();
                        List<String> recvs = new List<string>();
                        List<String> contr = new List<string>();

                        for (int j = 0; j < num_props; j++)
                        {
                            GH_IReader prop_chunk = unit_chunk.FindChunk("propagate", j);

                            if (prop_chunk != null)
                            {
                                string prop_id = prop_chunk.GetString("id");
                                // A unit member with no id makes Read return false at once, so
                                // later units and the genome data are not read.
                                if (prop_id == null)
                                    return false;

                                props.Add(prop_id);
                            }
                        }

                        for (int j = 0; j < num_recvs; j++)
                        {
                            GH_IReader prop_chunk = unit_chunk.FindChunk("receiver", j);

                            if (prop_chunk != null)
                            {
                                string recv_id = prop_chunk.GetString("id");
                                if (recv_id == null)
                                    return false;

                                recvs.Add(recv_id);
                            }
                        }

                        for (int j = 0; j < num_contr; j++)
                        {
                            GH_IReader prop_chunk = unit_chunk.FindChunk("controller", j);

                            if (prop_chunk != null)
                            {
                                string contr_id = prop_chunk.GetString("id");
                                if (contr_id == null)
                                    return false;

                                contr.Add(contr_id);
                            }
                        }
                        // Units read from a file are always registered with async false.
                        // RegisterUnit throws on a duplicate name or an unknown id, and that
                        // exception leaves Read.
                        unitManager.RegisterUnit(name, description, props.ToArray(), recvs.ToArray(), contr.ToArray(), false);
                    }
                }
            }
            #endregion
            #region Embed NeatGenomes
            string serStr_binData = "";

            // The empty string that Write stores for no genomes decodes to an empty stream.
            // Deserialize then throws, the catch swallows it, and the current list is kept.
            if (reader.TryGetString("NeatGenome_binary", ref serStr_binData))
            {
                IFormatter formatter = new BinaryFormatter();
                // The binder limits which types the stored data may create; see NeatGenomeBinder.
                formatter.Binder = new NeatGenomeBinder();
                MemoryStream ms = new MemoryStream(Convert.FromBase64String(serStr_binData));
                try
                {
                    ms.Position = 0;
                    // The result is cast with as, so data of any other root type yields null.
                    this.NeatGenomesToSerialize = formatter.Deserialize(ms) as List<global::SharpNeatLib.NeatGenome.NeatGenome>;
                }
                catch (Exception)
                {
                }
            }
            #endregion
            return super;
        }

        /// <summary>
        /// Restricts embedded genome data to genome types, primitives and plain collections of them
        /// </summary>
        private sealed class NeatGenomeBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves the full assembly-qualified name and throws SerializationException for
            /// unknown or disallowed types. Read catches that exception, so a rejected payload
            /// leaves the genome list as it was.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !IsAllowed(type))
                    throw new SerializationException("Type not permitted: " + typeName);
                return type;
            }

            /// <summary>
            /// Checks arrays by element type and generic collections by every type argument,
            /// recursively. Example: List&lt;NeatGenome&gt; is a System.Collections.Generic generic
            /// whose argument comes from the genome assembly and is not a delegate, so it is
            /// allowed. List&lt;object&gt; fails, because object is not primitive, not string and
            /// not from that assembly.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                if (type.IsPrimitive || type == typeof(string) || type == typeof(System.Collections.ArrayList))
                    return true;
                // Any non-delegate type from the genome library's assembly is accepted, not only
                // the genome class.
                if (type.Assembly == typeof(SharpNeatLib.NeatGenome.NeatGenome).Assembly)
                    return !typeof(Delegate).IsAssignableFrom(type);
                if (type.IsGenericType && type.Namespace == "System.Collections.Generic")
                    return type.GetGenericArguments().All(IsAllowed);
                return false;
            }
        }

        #endregion
    }
}
