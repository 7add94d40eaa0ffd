/*
 * Base Grasshopper component whose subclasses register propagates, receivers, controllers and
 * evaluation units and supply a behavior delegate and a solver, which this class wires together.
 * PostConstructor creates the managers and calls the subclass hooks in a fixed order.
 * BuildDocument turns the registered parameters and the live Grasshopper document into an
 * IteratorDocument graph and hands it to the solver. Document events, link edits and menu commands
 * all lead to BuildDocument. Write and Read save parameters, target guids and units;
 * ResolveExternalParameters re-links the targets once a document context exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Grasshopper.Kernel;

using Octopus.Loop.graph;
using Rhino;
using Grasshopper;

namespace Octopus.Loop
{
    public abstract class IteratorComponent : GH_Component
    {
        /// <summary>
        /// Selects which manager a parameter id belongs to. The values 0 and 1 are the same numbers
        /// Iterator_Component_ObjectsDeleted passes to RemoveObjectDependency for propagates and
        /// receivers.
        /// </summary>
        public enum ParamSide
        {
            Propagate = 0,
            Receiver = 1,
            Controller = 2,
        }

        /// <summary>
        /// These two parameter managers and the controller manager are shared with unitManager,
        /// which tags their wrappers with unit names.
        /// </summary>
        protected ExternalParameterManager propagates;
        protected ExternalParameterManager receiver;
        protected ControllerManager controller;
        protected EvaluationUnitManager unitManager;

        /// <summary>
        /// Created once by setupInternal from SetupSolver; every rebuilt graph is pushed into it.
        /// </summary>
        protected GH_Solve _solver;

        protected IteratorDocument document;
        /// <summary>
        /// Supplies the delegate that SolveInstance runs through IteratorBehavior.
        /// </summary>
        public abstract Action<IGH_DataAccess> CreateBehavior();
        public abstract void RegisterPropagates(ExternalParameterManager propagateManager);
        public abstract void RegisterRecievers(ExternalParameterManager receiverManager);
        public abstract void RegisterControllers(ControllerManager controllerManager);
        public abstract void RegisterEvaluationUnits(EvaluationUnitManager unitManager);
        
        public abstract void Execute();
        public abstract GH_Solve SetupSolver();
        private bool eventsRegistered;
        /// <summary>
        /// rebuild gates BuildDocument entirely, forced calls included. RebuildEverytime is the
        /// Auto-Rebuild menu toggle and makes unforced BuildDocument calls rebuild as well.
        /// </summary>
        private bool rebuild = true;
        private bool RebuildEverytime = true;

        /// <summary>
        /// Set when this component itself is among the deleted objects, so the SolutionEnd handler
        /// stops rebuilding.
        /// </summary>
        private bool already_deleted = false;
        /// <summary>
        /// Targets read from a file, stored as (parameter index, saved instance guids) pairs. They
        /// are kept until ResolveExternalParameters can look the guids up in a document, and then
        /// cleared.
        /// </summary>
        private List<Tuple<int, List<Guid>>> unresolved_propagate_targets;
        private List<Tuple<int, List<Guid>>> unresolved_receiver_targets;
        private List<Tuple<int, List<Guid>>> unresolved_controller_targets;

        private IteratorBehavior behavior;
        private DocumentWatcher watcher;

        public IteratorComponent(string name, string nickname, String desc, string cat, string subcat)
            : base(name, nickname, desc, cat, subcat)
        {
            unresolved_propagate_targets = new List<Tuple<int, List<Guid>>>();
            unresolved_receiver_targets = new List<Tuple<int, List<Guid>>>();
            unresolved_controller_targets = new List<Tuple<int, List<Guid>>>();

            watcher = new DocumentWatcher();

        }
        //called when instantiate
        protected override void PostConstructor()
        {
            // Order matters here. Propagates and receivers must exist before
            // RegisterEvaluationUnits, because RegisterUnit throws for ids it cannot find.
            // Controllers are registered before units, so a controller added to a unit during unit
            // registration can be found. The behavior comes from the subclass delegate, and
            // setupInternal requests the solver last.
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


        public bool Rebuild
        {
            get { return rebuild; }
            set { rebuild = value; }
        }



        /// <summary>
        /// Runs the given delegate against the propagate manager this component holds, so
        /// registration outside the subclass hooks reaches the same instance the units and graph
        /// use.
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
        /// Assigns the parameter through the unit manager, which throws on bad ids, then rebuilds
        /// only that unit inside the current graph. With no graph yet, the next BuildDocument
        /// builds all units.
        /// </summary>
        public void AddPrameterToUnit(string id, ParamSide side, string unit, int index)
        {
            unitManager.AddPrameterToUnit(id, side, unit, index);
            if (document != null)
            {
                EvaluationUnit unit_object = unitManager.GetEvalUnit(unit);
                if (unit_object != null)
                {
                    document.BuildEvaluationUnit(unit_object);
                }
            }
        }

        /// <summary>
        /// Detaches the id from its unit before dropping it from its manager, so no unit keeps an
        /// id that no longer exists. Throws ArgumentException for an unknown id, and
        /// InvalidOperationException when the wrapper names a unit the manager lacks. The
        /// Controller side matches neither branch and leaves everything unchanged.
        /// </summary>
        public void UnregisterParameter(string id, ParamSide side)
        {
            if (side == ParamSide.Propagate)
            {
                ParameterWrapper param = propagates[id];
                if (param == null)
                {
                    throw new ArgumentException("Propagate [" + id + "] does not exist and cannot be unregistered");
                }
                string unitID = param.EvaluationUnit;
                if (unitID != null)
                {
                    EvaluationUnit unit = EvaluationUnits.GetEvalUnit(unitID);
                    if (unit == null) throw new InvalidOperationException("Paramter EvaluationUnit inconsistency detected");
                    unit.RemovePropagate(id);
                }

                propagates.UnregisterParameter(id);
            }
            else if (side == ParamSide.Receiver)
            {
                ParameterWrapper param = receiver[id];
                if (param == null)
                {
                    throw new ArgumentException("Receiver [" + id + "] does not exist and cannot be unregistered");
                }
                string unitID = param.EvaluationUnit;
                if (unitID != null)
                {
                    EvaluationUnit unit = EvaluationUnits.GetEvalUnit(unitID);
                    if (unit == null) throw new InvalidOperationException("Paramter EvaluationUnit inconsistency detected");
                    unit.RemoveReceiver(id);
                }

                receiver.UnregisterParameter(id);
            }
        }





        public EvaluationUnitManager EvaluationUnits
        {
            get
            {
                return unitManager;
            }
        }



        public ParameterWrapper GetPropagate(string id)
        {
            return propagates[id];
        }

        public ParameterWrapper GetReceiver(string id)
        {
            return receiver[id];
        }

        public IterController GetController(string id)
        {
            return controller.GetController(id);
        }



        public ExternalParameterManager Propagate
        {
            get { return propagates; }
        }

        public ExternalParameterManager Receive
        {
            get { return receiver; }
        }

        public List<IterController> Controllers
        {
            get { return controller.Controller; }
        }

        /// <summary>
        /// Setting the graph also hands it to the solver, so component and solver read the same
        /// IteratorDocument. The setter relies on _solver, which setupInternal fills during
        /// PostConstructor.
        /// </summary>
        public IteratorDocument Document
        {
            get
            {
                return document;
            }
            set
            {
                document = value;
                _solver.Document = document;

            }
        }

        /// <summary>
        /// The flag makes the two handlers attach only once. They are hooked to whatever document
        /// OnPingDocument returns at that moment.
        /// </summary>
        private void RegisterEvents()
        {
            if (!eventsRegistered)
            {
                OnPingDocument().ObjectsDeleted += new GH_Document.ObjectsDeletedEventHandler(Iterator_Component_ObjectsDeleted);
                OnPingDocument().SolutionEnd += new GH_Document.SolutionEndEventHandler(Iterator_Component_SolutionEnd);
                eventsRegistered = true;
            }
        }

        /// <summary>
        /// Forces a first graph build as soon as the component lands in a document, then starts the
        /// watcher on that document.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            BuildDocument(true);
            watcher.StartWatching(document);
        }

        /// <summary>
        /// Saved targets are re-linked first, because ResolveExternalParameters may force its own
        /// rebuild. The unforced BuildDocument afterwards rebuilds again only when Auto-Rebuild is
        /// on.
        /// </summary>
        public override void DocumentContextChanged(GH_Document document, GH_DocumentContext context)
        {
            base.DocumentContextChanged(document, context);
            ResolveExternalParameters(document);
            BuildDocument(false);
        }


        /// <summary>
        /// Rebuilds after each solution of the document, unless this component was deleted; in that
        /// case its graph is left as is.
        /// </summary>
        void Iterator_Component_SolutionEnd(object sender, GH_SolutionEventArgs e)
        {
            if (already_deleted)
            {
                return;

            }
            BuildDocument(false);
        }



        private void WatchObjects(GH_Document document)
        {


        }





        /// <summary>
        /// For each deleted object, flags this component if it is the one being deleted. It then
        /// removes the object from propagate targets (side 0), receiver targets (side 1) and every
        /// controller's targets, so the next graph no longer refers to it.
        /// </summary>
        void Iterator_Component_ObjectsDeleted(object sender, GH_DocObjectEventArgs e)
        {
            for (int j = 0; j < e.Objects.Count; j++)
            {
                if (e.Objects[j].InstanceGuid.Equals(InstanceGuid))
                {
                    already_deleted = true;
                }
                propagates.RemoveObjectDependency(e.Objects[j].InstanceGuid, 0);
                receiver.RemoveObjectDependency(e.Objects[j].InstanceGuid, 1);
                controller.OnObjectDeleted(e.Objects[j]);
            }
        }

        //resolve  parameter dependency found with the previously loaded definition file
        //In specific, 1. the propagates lost its sinks, 2. The receiver lost its source parameters
        private bool ResolveExternalParameters(GH_Document doc)
        {
            // Fills only wrappers and controllers that have no targets yet, so links made since
            // loading are kept; guids not found in doc are skipped. Example: a saved receiver at
            // index 1 with guids g1 and g2, where only g1 exists in doc, ends up with one target.
            bool structure_changed = false;
            if (unresolved_propagate_targets != null && unresolved_propagate_targets.Count > 0)
            {
                for (int i = 0; i < unresolved_propagate_targets.Count; i++)
                {
                    int param_index = unresolved_propagate_targets[i].Item1;
                    List<Guid> propagate_targets = unresolved_propagate_targets[i].Item2;
                    // Entries whose saved index is past the end of the current propagate list are
                    // ignored.
                    if (param_index < Propagate.Params.Count)
                    {
                        ParameterWrapper dest_propagate = Propagate[param_index];
                        if (dest_propagate.Targets.Count == 0)
                        {
                            for (int j = 0; j < propagate_targets.Count; j++)
                            {
                                IGH_Param param = doc.FindParameter(propagate_targets[j]);
                                if (param != null)
                                {
                                    dest_propagate.AddTarget(param);
                                }
                            }
                        }
                    }
                }
                // Any pending entry counts as a structure change, even if none of its guids was
                // found, and this triggers the forced rebuild below.
                structure_changed = true;

            }
            // Clearing makes saved targets apply once; a later context change finds nothing left
            // to resolve.
            unresolved_propagate_targets.Clear();

            if (unresolved_receiver_targets != null && unresolved_receiver_targets.Count > 0)
            {
                for (int i = 0; i < unresolved_receiver_targets.Count; i++)
                {
                    int param_index = unresolved_receiver_targets[i].Item1;
                    List<Guid> receiver_targets = unresolved_receiver_targets[i].Item2;
                    if (param_index < Receive.Params.Count)
                    {
                        ParameterWrapper dest_receiver = Receive[param_index];
                        if (dest_receiver.Targets.Count == 0)
                        {
                            for (int j = 0; j < receiver_targets.Count; j++)
                            {
                                IGH_Param param = doc.FindParameter(receiver_targets[j]);
                                if (param != null)
                                {
                                    dest_receiver.AddTarget(param);
                                }
                            }
                        }
                    }
                }
                structure_changed = true;
            }
            unresolved_receiver_targets.Clear();


            if (unresolved_controller_targets != null && unresolved_controller_targets.Count > 0)
            {
                for (int i = 0; i < unresolved_controller_targets.Count; i++)
                {
                    int param_index = unresolved_controller_targets[i].Item1;
                    List<Guid> controller_targets = unresolved_controller_targets[i].Item2;
                    if (param_index < Controllers.Count)
                    {
                        IterController dest_controller = Controllers[param_index];

                        if (dest_controller.Targets.Count == 0)
                        {
                            for (int j = 0; j < controller_targets.Count; j++)
                            {
                                // Controllers may target any document object, not only parameters,
                                // so the lookup uses FindObject rather than FindParameter.
                                IGH_DocumentObject doc_obj = doc.FindObject(controller_targets[j], true);
                                if (doc_obj != null)
                                {
                                    dest_controller.AddTarget(doc_obj);
                                }
                            }
                        }
                    }
                }
                structure_changed = true;

            }
            unresolved_controller_targets.Clear();
            // Events are attached here too, so a component loaded from a file starts reacting to
            // deletions and solution ends.
            RegisterEvents();

            if (structure_changed)
            {
                BuildDocument(true);
            }

            return true;
        }





        /// <summary>
        /// Rebuilds the IteratorDocument graph from the live Grasshopper document when force is set
        /// or Auto-Rebuild is on, and does nothing while Rebuild is false. Each registered
        /// evaluation unit is built into the new graph, and the solver receives the new document
        /// last. Exceptions are written to the Rhino command line instead of propagating.
        /// </summary>
        public void BuildDocument(bool force)
        {

            GH_Document doc = OnPingDocument();


            if (!rebuild) return;
            try
            {
                bool build_structure = force || RebuildEverytime;
                if (document != null && !build_structure)
                {
                    build_structure = !document.DetectChanges(doc);
                }
                if (build_structure && RebuildEverytime || force == true)
                {
                    DocumentBuilder graph_builder = new DocumentBuilder();

                    List<Guid> exclusions = new List<Guid>();
                    // Excluding its own guid keeps this component out of the graph it is built
                    // for.
                    exclusions.Add(InstanceGuid);
                    IteratorDocument iter_doc = graph_builder.BuildDocument(exclusions, this.Propagate.Params, this.Receive.Params, Controllers, doc, true, false);
                    document = iter_doc;


                    foreach (EvaluationUnit unit in unitManager.EvalUnits)
                    {
                        document.BuildEvaluationUnit(unit);

                    }




                    _solver.Document = document;
                }

            }
            catch (Exception build_exception)
            {
                RhinoApp.WriteLine(build_exception.ToString());
                // keep the old one.
            }

        }

        /// <summary>
        /// Adds or removes one target, makes sure document events are hooked, then forces a full
        /// rebuild so the graph reflects the new link.
        /// </summary>
        public void ControllerLink(IterController ctr, IGH_DocumentObject obj, bool add)
        {
            if (add)
            {
                ctr.AddTarget(obj);
            }
            else
            {
                ctr.RemoveTarget(obj);
            }
            RegisterEvents();
            BuildDocument(true);
        }


        /// <summary>
        /// Side 0 and side 1 both add or remove the target on the given wrapper. Any other side
        /// value leaves targets unchanged but still hooks events and forces a rebuild.
        /// </summary>
        public void ParameterLink(ParameterWrapper external_param, IGH_Param target, int side, bool add)
        {
            if (side == 0)
            {
                if (add)
                {
                    external_param.AddTarget(target);
                }
                else
                {
                    external_param.RemoveTarget(target);
                }
            }
            else if (side == 1)
            {
                if (add)
                {
                    external_param.AddTarget(target);
                }
                else
                {
                    external_param.RemoveTarget(target);
                }
            }
            RegisterEvents();
            BuildDocument(true);
        }

        /// <summary>
        /// Retries solver creation if it is still missing before running the subclass's Execute, so
        /// a null from SetupSolver at construction gets another attempt here.
        /// </summary>
        public void executeInternal()
        {
            setupInternal();
            Execute();

        }

        /// <summary>
        /// Creates the solver once. When SetupSolver returns null it only logs, leaving _solver
        /// null, so Execute and ExecuteVector log and return instead of running.
        /// </summary>
        private void setupInternal()
        {
            if (_solver == null)
            {
                _solver = SetupSolver();
            }
            if (_solver == null)
            {
                RhinoApp.WriteLine("No solver was specified.");
                return;
            }
        }

        /// <summary>
        /// Sealed so every solve goes through the behavior. The graph is built on demand if none
        /// exists yet, and a missing behavior throws.
        /// </summary>
        protected sealed override void SolveInstance(IGH_DataAccess DA)
        {
            if (document == null)
            {
                BuildDocument(true);
            }
            if (behavior == null)
            {
                throw new Exception("Component has no behavior defined");
            }
            behavior.Act(DA);
        }

        /// <summary>
        /// Runs one query on the solver, or logs and returns when there is no solver.
        /// </summary>
        protected void Execute(Query query)
        {
            if (_solver == null)
            {
                RhinoApp.WriteLine("No solver was specified.");
                return;
            }
            _solver.execute(query);
        }

        /// <summary>
        /// Passes all queries and the thread count to the solver in a single call.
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




        //extra functions for Grasshopper rebuild
        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            // Adds a one-shot Rebuild Connected Context item and an Auto-Rebuild checkbox whose
            // tick mirrors RebuildEverytime.
            base.AppendAdditionalComponentMenuItems(menu);
            GH_DocumentObject.Menu_AppendItem(menu, "Rebuild Connected Context", this.OnRebuildClick, true);
            GH_DocumentObject.Menu_AppendSeparator(menu);
            GH_DocumentObject.Menu_AppendItem(menu, "Auto-Rebuild", this.OnAutoRebuild, true, RebuildEverytime);
            GH_DocumentObject.Menu_AppendSeparator(menu);
        }



        /// <summary>
        /// Forces a rebuild and redraws the active canvas so the changed graph shows.
        /// </summary>
        private void OnRebuildClick(object sender, EventArgs args)
        {
            BuildDocument(true);
            Instances.ActiveCanvas.Refresh();
        }

        /// <summary>
        /// After the flag flips, the unforced call rebuilds at once if Auto-Rebuild was just turned
        /// on, and does nothing if it was turned off.
        /// </summary>
        private void OnAutoRebuild(object sender, EventArgs args)
        {
            RebuildEverytime = !RebuildEverytime;
            BuildDocument(false);
        }

        //Serialize
        //keeping record of all attribute info so that the action can be undone
        private bool WritePropagates(GH_IO.Serialization.GH_IWriter writer)
        {
            // Writes a propagates chunk with a count, then one propagate chunk per index. Each
            // holds the id, the assembly-qualified class name used to recreate the parameter, a
            // param chunk with the parameter's own data, numTargets, and the target guids. Targets
            // are stored as instance guids because the objects must be found again after loading.
            GH_IO.Serialization.GH_IWriter chunk = writer.CreateChunk("propagates");
            chunk.SetInt32("count", Propagate.Params.Count);

            for (int i = 0; i < Propagate.Params.Count; i++)
            {
                ParameterWrapper wrapper = Propagate.Params[i];
                var param = wrapper.Parameter;
                GH_IO.Serialization.GH_IWriter paramChunk = chunk.CreateChunk("propagate", i);
                paramChunk.SetString("id", wrapper.Id);
                paramChunk.SetString("class", param.GetType().AssemblyQualifiedName);
                GH_IO.Serialization.GH_IWriter paramData = paramChunk.CreateChunk("param");
                paramChunk.SetInt32("numTargets", wrapper.Targets.Count);
                param.Write(paramData);
                for (int j = 0; j < wrapper.Targets.Count; j++)
                {
                    // Target guids are indexed by j, and ReadPropagates reads them back with the
                    // same index up to numTargets.
                    paramChunk.SetGuid("target", j, wrapper.Targets[j].InstanceGuid);
                }
            }
            return true;
        }




        /// <summary>
        /// Uses the WritePropagates layout under receivers and receiver chunk names.
        /// </summary>
        private bool WriteReceivers(GH_IO.Serialization.GH_IWriter writer)
        {
            GH_IO.Serialization.GH_IWriter chunk = writer.CreateChunk("receivers");
            chunk.SetInt32("count", Receive.Params.Count);

            for (int i = 0; i < Receive.Params.Count; i++)
            {
                ParameterWrapper wrapper = Receive.Params[i];
                var param = wrapper.Parameter;
                GH_IO.Serialization.GH_IWriter paramChunk = chunk.CreateChunk("receiver", i);
                paramChunk.SetString("id", wrapper.Id);
                paramChunk.SetString("class", param.GetType().AssemblyQualifiedName);
                GH_IO.Serialization.GH_IWriter paramData = paramChunk.CreateChunk("param");
                paramChunk.SetInt32("numTargets", wrapper.Targets.Count);

                //save a copy of the connected sources

                IList<IGH_Param> sources_copy = new List<IGH_Param>(param.Sources);

                // Incoming wires are detached for the write, so the saved parameter data carries
                // no sources. They are then re-added in their old order, so the live parameter
                // stays connected.
                param.Sources.Clear();

                Receive[i].Parameter.Write(paramData);

                //the deletion of source yields a potential bug when the parameter is saved into file
                for (int j = 0; j < sources_copy.Count; j++)
                {
                    Receive[i].Parameter.Sources.Add(sources_copy[j]);
                }


                for (int j = 0; j < wrapper.Targets.Count; j++)
                {
                    paramChunk.SetGuid("target", j, wrapper.Targets[j].InstanceGuid);
                }
            }
            return true;
        }







        /// <summary>
        /// Each controller chunk is named "controller" here, and ReadControllers looks for the
        /// same name.
        /// </summary>
        private bool WriteControllers(GH_IO.Serialization.GH_IWriter writer)
        {
            // Follows the parameter layout, except that the controller's own data goes through
            // IterController.Write.
            GH_IO.Serialization.GH_IWriter chunk = writer.CreateChunk("controllers");
            chunk.SetInt32("count", Controllers.Count);

            for (int i = 0; i < Controllers.Count; i++)
            {
                IterController ctr = Controllers[i];
                GH_IO.Serialization.GH_IWriter paramChunk = chunk.CreateChunk("controller", i);
                paramChunk.SetString("id", Controllers[i].Id);
                paramChunk.SetString("class", Controllers[i].GetType().AssemblyQualifiedName);
                GH_IO.Serialization.GH_IWriter paramData = paramChunk.CreateChunk("controller");
                paramChunk.SetInt32("numTargets", ctr.Targets.Count);
                Controllers[i].Write(paramData);
                for (int j = 0; j < ctr.Targets.Count; j++)
                {
                    paramChunk.SetGuid("target", j, ctr.Targets[j].InstanceGuid);
                }
            }
            return true;
        }



        /// <summary>
        /// After the base component data, writes an iterParameters chunk holding propagates,
        /// receivers and controllers. It also writes an EvaluationUnits chunk listing each unit's
        /// name, description and member ids. The returned value reflects only base.Write.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            bool succ = base.Write(writer);
            GH_IO.Serialization.GH_IWriter parameterChunk = writer.CreateChunk("iterParameters");
            WritePropagates(parameterChunk);
            WriteReceivers(parameterChunk);
            WriteControllers(parameterChunk);

            GH_IO.Serialization.GH_IWriter units_chunk = writer.CreateChunk("EvaluationUnits");
            units_chunk.SetInt32("count", unitManager.EvalUnits.Count);

            for (int i = 0; i < unitManager.EvalUnits.Count; i++)
            {
                EvaluationUnit unit = unitManager.EvalUnits[i];
                GH_IO.Serialization.GH_IWriter unit_chunk = units_chunk.CreateChunk("unit", i);
                unit_chunk.SetString("name", unit.Name);
                unit_chunk.SetString("description", unit.Description);
                unit_chunk.SetInt32("numPropagates", unit.Propagates.Length);
                unit_chunk.SetInt32("numReceivers", unit.Receivers.Length);
                unit_chunk.SetInt32("numControllers", unit.Controllers.Length);
                for (int j = 0; j < unit.Propagates.Length; j++)
                {
                    GH_IO.Serialization.GH_IWriter propagateChunk = unit_chunk.CreateChunk("propagate", j);
                    propagateChunk.SetString("id", unit.Propagates[j]);
                }
                for (int j = 0; j < unit.Receivers.Length; j++)
                {
                    GH_IO.Serialization.GH_IWriter receiverChunk = unit_chunk.CreateChunk("receiver", j);
                    receiverChunk.SetString("id", unit.Receivers[j]);
                }
                for (int j = 0; j < unit.Controllers.Length; j++)
                {
                    GH_IO.Serialization.GH_IWriter receiverChunk = unit_chunk.CreateChunk("controller", j);
                    receiverChunk.SetString("id", unit.Controllers[j]);
                }
            }
            return succ;

        }

        //Deserialize
        private static bool IsInstantiable(Type type, Type expected)
        {
            // Guards Activator.CreateInstance: the saved class name must resolve, be concrete,
            // derive from expected and have a public parameterless constructor. Type.GetType
            // returns null for a name it cannot resolve.
            return type != null && !type.IsAbstract && expected.IsAssignableFrom(type)
                && type.GetConstructor(Type.EmptyTypes) != null;
        }

        /// <summary>
        /// Clears the propagate manager and rebuilds it from the file, recording each entry's chunk
        /// index and target guids for later resolution. Returns false at the first repeated id,
        /// unusable class or missing param chunk, and entries read before that stay registered.
        /// Missing propagate chunks are skipped.
        /// </summary>
        private bool ReadPropagates(GH_IO.Serialization.GH_IReader reader)
        {
            HashSet<string> ids = new HashSet<string>();
            unresolved_propagate_targets = new List<Tuple<int, List<Guid>>>();
            propagates.Clear();
            int count = reader.GetInt32("count");
            for (int i = 0; i < count; i++)
            {
                GH_IO.Serialization.GH_IReader propagateChunk = reader.FindChunk("propagate", i);
                if (propagateChunk != null)
                {
                    string id = propagateChunk.GetString("id");
                    string type = propagateChunk.GetString("class");


                    GH_IO.Serialization.GH_IReader paramChunk = propagateChunk.FindChunk("param");
                    int numTargets = propagateChunk.GetInt32("numTargets");
                    if (ids.Contains(id))
                    {
                        return false;
                    }
                    ids.Add(id);

                    Type paramType = Type.GetType(type);
                    if (!IsInstantiable(paramType, typeof(IGH_Param)))
                    {
                        return false;
                    }
                    if (paramChunk == null)
                    {
                        return false;
                    }
                    // The parameter is created empty and then filled from its own saved chunk.
                    IGH_Param param = (IGH_Param)Activator.CreateInstance(paramType);



                    param.Read(paramChunk);
                    propagates.RegisterParameter(id, param);

                    List<Guid> targets = new List<Guid>();
                    for (int j = 0; j < numTargets; j++)
                    {
                        Guid target = propagateChunk.GetGuid("target", j);
                        targets.Add(target);
                    }
                    // i is the chunk index, which ResolveExternalParameters uses as the position
                    // in the propagate list.
                    unresolved_propagate_targets.Add(new Tuple<int, List<Guid>>(i, targets));
                }


            }
            return true;
        }



        /// <summary>
        /// Follows the same steps as ReadPropagates, for receivers.
        /// </summary>
        private bool ReadReceivers(GH_IO.Serialization.GH_IReader reader)
        {
            HashSet<string> ids = new HashSet<string>();
            unresolved_receiver_targets = new List<Tuple<int, List<Guid>>>();
            receiver.Clear();
            int count = reader.GetInt32("count");
            for (int i = 0; i < count; i++)
            {
                GH_IO.Serialization.GH_IReader receiverChunk = reader.FindChunk("receiver", i);
                if (receiverChunk != null)
                {
                    string id = receiverChunk.GetString("id");
                    string type = receiverChunk.GetString("class");
                    GH_IO.Serialization.GH_IReader paramChunk = receiverChunk.FindChunk("param");
                    int numTargets = receiverChunk.GetInt32("numTargets");
                    if (ids.Contains(id))
                    {
                        return false;
                    }
                    ids.Add(id);

                    Type paramType = Type.GetType(type);
                    if (!IsInstantiable(paramType, typeof(IGH_Param)))
                    {
                        return false;
                    }
                    if (paramChunk == null)
                    {
                        return false;
                    }
                    IGH_Param param = (IGH_Param)Activator.CreateInstance(paramType);
                    param.Read(paramChunk);
                    receiver.RegisterParameter(id, param);

                    List<Guid> targets = new List<Guid>();
                    for (int j = 0; j < numTargets; j++)
                    {
                        Guid target = receiverChunk.GetGuid("target", j);
                        targets.Add(target);
                    }
                    unresolved_receiver_targets.Add(new Tuple<int, List<Guid>>(i, targets));

                }
            }
            return true;
        }



        /// <summary>
        /// Follows the same steps for controllers, whose class must derive from IterController. The
        /// names passed to RegisterController are the ones restored by ctr.Read.
        /// </summary>
        private bool ReadControllers(GH_IO.Serialization.GH_IReader reader)
        {
            HashSet<string> ids = new HashSet<string>();
            unresolved_controller_targets = new List<Tuple<int, List<Guid>>>();
            controller.Clear();
            int count = reader.GetInt32("count");
            for (int i = 0; i < count; i++)
            {
                GH_IO.Serialization.GH_IReader receiverChunk = reader.FindChunk("controller", i);
                if (receiverChunk != null)
                {
                    string id = receiverChunk.GetString("id");
                    string type = receiverChunk.GetString("class");
                    GH_IO.Serialization.GH_IReader propagateData = receiverChunk.FindChunk("controller");
                    int numTargets = receiverChunk.GetInt32("numTargets");
                    if (ids.Contains(id))
                    {
                        return false;
                    }
                    ids.Add(id);

                    Type paramType = Type.GetType(type);
                    if (!IsInstantiable(paramType, typeof(IterController)))
                    {
                        return false;
                    }
                    if (propagateData == null)
                    {
                        return false;
                    }
                    // The controller read here is registered with the manager; its targets are
                    // resolved later.
                    IterController ctr = (IterController)Activator.CreateInstance(paramType);
                    ctr.Read(propagateData);
                    controller.RegisterController(id, ctr.Name, ctr.NickName, ctr.Description, ctr);
                    List<Guid> targets = new List<Guid>();
                    for (int j = 0; j < numTargets; j++)
                    {
                        Guid target = receiverChunk.GetGuid("target", j);
                        targets.Add(target);
                    }
                    unresolved_controller_targets.Add(new Tuple<int, List<Guid>>(i, targets));
                }
            }
            return true;
        }








        /// <summary>
        /// Parameter chunks are read before units, because RegisterUnit throws ArgumentException
        /// for a propagate or receiver id that is not yet registered. Targets stay as guids here;
        /// they are linked when DocumentContextChanged calls ResolveExternalParameters.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            bool ret = base.Read(reader);


            if (reader.ChunkExists("iterParameters"))
            {
                GH_IO.Serialization.GH_IReader parameterChunk = reader.FindChunk("iterParameters");
                GH_IO.Serialization.GH_IReader propagateData = parameterChunk.FindChunk("propagates");
                ReadPropagates(propagateData);
                GH_IO.Serialization.GH_IReader receiverData = parameterChunk.FindChunk("receivers");
                ReadReceivers(receiverData);

                GH_IO.Serialization.GH_IReader controllerData = parameterChunk.FindChunk("controllers");
                ReadControllers(controllerData);
            }




            if (reader.ChunkExists("EvaluationUnits"))
            {
                // Existing units are dropped only when the file has a unit section; otherwise the
                // units registered at construction stay.
                unitManager.Clear();
                GH_IO.Serialization.GH_IReader units_chunk = reader.FindChunk("EvaluationUnits");
                int num_units = units_chunk.GetInt32("count");
                for (int i = 0; i < num_units; i++)
                {
                    GH_IO.Serialization.GH_IReader unit_chunk = units_chunk.FindChunk("unit", i);
                    if (unit_chunk != null)
                    {
                        string unit_name = unit_chunk.GetString("name");
                        string unit_description = unit_chunk.GetString("description");
                        int num_props = unit_chunk.GetInt32("numPropagates");
                        int num_reces = unit_chunk.GetInt32("numReceivers");
                        int num_contrs = unit_chunk.GetInt32("numControllers");


                        List<string> props = new List<string>();
                        List<string> recs = new List<string>();
                        List<string> contrs = new List<string>();

                        for (int j = 0; j < num_props; j++)
                        {
                            GH_IO.Serialization.GH_IReader prop_id_chunk = unit_chunk.FindChunk("propagate", j);
                            if (prop_id_chunk != null)
                            {
                                string prop_id = prop_id_chunk.GetString("id");
                                // A unit chunk with a missing id stops the read with false, and
                                // units registered before it stay in place.
                                if (prop_id == null)
                                {
                                    return false;
                                }
                                props.Add(prop_id);
                            }
                        }

                        for (int j = 0; j < num_reces; j++)
                        {
                            GH_IO.Serialization.GH_IReader prop_id_chunk = unit_chunk.FindChunk("receiver", j);
                            if (prop_id_chunk != null)
                            {
                                string rece_id = prop_id_chunk.GetString("id");
                                if (rece_id == null)
                                {
                                    return false;
                                }
                                recs.Add(rece_id);
                            }
                        }

                        for (int j = 0; j < num_contrs; j++)
                        {
                            GH_IO.Serialization.GH_IReader ctr_id = unit_chunk.FindChunk("controller", j);
                            if (ctr_id != null)
                            {
                                string rece_id = ctr_id.GetString("id");
                                if (rece_id == null)
                                {
                                    return false;
                                }
                                contrs.Add(rece_id);
                            }
                        }

                        // Every restored unit is registered with async set to false, using the ids
                        // read from the file.
                        unitManager.RegisterUnit(unit_name, unit_description, props.ToArray(), recs.ToArray(), contrs.ToArray(), false);
                    }
                }
            }
            return ret;
        }
    }
}
