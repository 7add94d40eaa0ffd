/*
 * Defines the base for Grasshopper components that pass parameter values through an iterator
 * solver. PostConstructor calls the subclass hooks in a fixed order: propagates, receivers,
 * controllers, evaluation units, behavior, then solver. An IteratorDocument is rebuilt from the
 * live Grasshopper document on placement, context change, solution end, link edits and menu
 * commands, and is then handed to the solver. Serialization saves each wrapper's parameter and its
 * target guids. Read queues those guids, and ResolveExternalParameters turns them back into target
 * objects when the document context changes. Object deletions in the document remove the deleted
 * objects from all targets.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Controls;

using Rhino;
using Rhino.Commands;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using iterator.graph;

using GH_IO;
using GH_IO.Serialization;
using GH_IO.Types;

namespace iterator
{
  public abstract class IteratorComponent : GH_Component
  {

    /// <summary>
    /// These three managers are created in PostConstructor, filled by the subclass hooks, and
    /// cleared and refilled by Read when a file section is present.
    /// </summary>
    protected ExternalParameterManager propagates;
    protected ExternalParameterManager receiver;
    protected ControllerManager controller;
    protected EvaluationUnitManager unitManager;

    /// <summary>
    /// The returned action is wrapped in an IteratorBehavior and run by SolveInstance on every
    /// solution.
    /// </summary>
    public abstract Action<IGH_DataAccess> CreateBehavior();
    public abstract void RegisterPropagates(ExternalParameterManager propagateManager);
    public abstract void RegisterRecievers(ExternalParameterManager receiverManager);
    public abstract void RegisterControllers(ControllerManager controllerManager); 
    public abstract void RegisterEvaluationUnits(EvaluationUnitManager unitManager);

    public abstract void Execute();
    /// <summary>
    /// setupInternal calls this only while _solver is null. A null result makes Execute and
    /// ExecuteVector log a message and do nothing.
    /// </summary>
    public abstract GH_Solve SetupSolver();

		protected GH_Solve _solver;
		protected IteratorDocument document;


    /// <summary>
    /// When false, BuildDocument returns at once, even if force is set.
    /// </summary>
    bool rebuild = true;
    /// <summary>
    /// Toggled by the Auto-Rebuild menu item. While true, every BuildDocument call builds a new
    /// document.
    /// </summary>
    bool RebuildEverytime = true;

    /// <summary>
    /// These integer values match the int side argument of ParameterLink: 0 is propagate, 1 is
    /// receiver.
    /// </summary>
    public enum ParamSide
    {
      Propagate = 0,
      Receiver = 1,
      Controller = 2
    }

    /// <summary>
    /// The unresolved-target queues start empty here, so ResolveExternalParameters also works for a
    /// component that was never read from a file. The managers are created later, in
    /// PostConstructor.
    /// </summary>
    public IteratorComponent(String name, String nickname, String desc,String cat, String subcat)
      : base(name, nickname, desc, cat, subcat)
    {
      unresolved_propagate_targets = new List<Tuple<int, List<Guid>>>();
      unresolved_receiver_targets = new List<Tuple<int, List<Guid>>>();
      unresolved_controller_targets = new List<Tuple<int, List<Guid>>>();

			watcher = new DocumentWatcher ();
    }

    // this take the place of the constructor
    protected override void PostConstructor()
    {
      // Each manager exists before its hook runs. Controllers are registered before evaluation
      // units because linking a unit to a controller looks the controller up by id. Units come
      // after propagates and receivers because RegisterUnit rejects parameter ids that have not
      // been registered.
      base.PostConstructor();

      propagates = new ExternalParameterManager(this);
      receiver = new ExternalParameterManager(this);
      controller = new ControllerManager(this);

      RegisterPropagates(propagates);
      RegisterRecievers(receiver);

      unitManager = new EvaluationUnitManager(this,propagates,receiver, controller);
      RegisterControllers(controller);
      RegisterEvaluationUnits(unitManager);
			behavior = new IteratorBehavior (CreateBehavior ());

			// Creates the solver now, so the Document setter and BuildDocument have a solver to
			// hand the document to.
			setupInternal ();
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
    /// Runs the callback against the live propagate manager. No document rebuild follows.
    /// </summary>
    public void RegisterPropagate(Action<ExternalParameterManager> register)
    {
      register(this.propagates);
    }

    public void RegisterReceiver(Action<ExternalParameterManager> register)
    {
      register(this.receiver);
    }

    /**
     * This method creates a link between the evaluation unit and the parameters
     **/
    public void AddPrameterToUnit(string id, ParamSide side, string unit, int index)
    {
      // Throws ArgumentException for an unknown unit or parameter. If a document already exists,
      // only the affected unit is rebuilt into it, rather than the whole document.
      unitManager.AddPrameterToUnit(id, side, unit, index);
      if (this.document != null)
      {
        EvaluationUnit u = unitManager.GetEvalUnit(unit);
        if (u != null)
        {
          document.BuildEvaluationUnit(u);
        }
      }
    }

    /// <summary>
    /// The parameter is first detached from the evaluation unit named in its wrapper and then
    /// removed from its manager. A Controller side does nothing.
    /// </summary>
    public void UnregisterParameter(string id, ParamSide side)
    {
      if (side == ParamSide.Propagate)
      {
        ParameterWrapper w = propagates[id];
        if (w == null)
        {
          throw new ArgumentException("Propagate [" + id + "] does not exist and cannot be unregistered");
        }
        string unit = w.EvaluationUnit;
        if (unit != null)
        {
          EvaluationUnit u = EvaluationUnits.GetEvalUnit(unit);
          if (u == null)
          {
            // The wrapper names a unit that the unit manager does not hold.
            throw new InvalidOperationException("Paramter EvaluationUnit inconsistency detected");
          }
          u.RemovePropagate(id);
        }
        propagates.UnregisterParameter(id);
      }
      else if (side == ParamSide.Receiver)
      {
        ParameterWrapper w = receiver[id];
        if (w == null)
        {
          throw new ArgumentException("Receiver [" + id + "] does not exist and cannot be unregistered");
        }
        string unit = w.EvaluationUnit;
        if (unit != null)
        {
          EvaluationUnit u = EvaluationUnits.GetEvalUnit(unit);
          if (u == null)
          {
            throw new InvalidOperationException("Paramter EvaluationUnit inconsistency detected");
          }
          u.RemoveReceiver(id);
        }
        receiver.UnregisterParameter(id);
      }
    }

    public EvaluationUnitManager EvaluationUnits
    {
      get { return unitManager; }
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
      return this.controller.GetController(id);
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
      get { return this.controller.Controller; }
    }

    public IteratorDocument Document
    {
      get { return document; }
			// Also passes the new document to the solver, so the component and the solver share
			// the same document.
			set { 
				document = value; 
				_solver.Document = document;
			}
    }


    #region IGHClasses

		/// <summary>
		/// Subscribes to the document returned by OnPingDocument on the first call only. Later
		/// calls do nothing, even from another document.
		/// </summary>
		void RegisterEvents()
    {
      if (!eventsRegistered)
      {
        OnPingDocument().ObjectsDeleted += Iterator_Component_ObjectsDeleted;
        OnPingDocument().SolutionEnd += Iterator_Component_SolutionEnd;
        eventsRegistered = true;
      }
    }

    public override void AddedToDocument(GH_Document document)
    {
      base.AddedToDocument(document);

      // A forced build runs regardless of the RebuildEverytime setting.
      this.BuildDocument(true);
			watcher.StartWatching (document);
    }

    public override void DocumentContextChanged(GH_Document document, GH_DocumentContext context)
    {
      base.DocumentContextChanged(document, context);

      // if the built from a  RW3M file the resolution of the
      // propagate/receivers and their targets is done via
      // external managers.  These are setup in Read/Write  
      //
      ResolveExternalParameters(document); // ResolveGuids

      BuildDocument(false);
    }

    void Iterator_Component_SolutionEnd(object sender, GH_SolutionEventArgs e)
    {
      // Once this component has been deleted, no further rebuilds are attempted.
      if (already_deleted)
      {
        return;
      }
      BuildDocument(false);
    }

    void WatchObjects(GH_Document document)
    {

    }

    /// <summary>
    /// For each deleted object, the check marks whether it is this component, then the object's
    /// guid is stripped from propagate and receiver dependencies and the object from controller
    /// targets.
    /// </summary>
    void Iterator_Component_ObjectsDeleted(object sender, GH_DocObjectEventArgs e)
    {
      for (int i = 0; i < e.Objects.Count; i++)
      {
        if (e.Objects [i].InstanceGuid.Equals (this.InstanceGuid)) {
          already_deleted = true;
        }

        this.propagates.RemoveObjectDependency(e.Objects[i].InstanceGuid, ParamSide.Propagate);
        this.receiver.RemoveObjectDependency(e.Objects[i].InstanceGuid, ParamSide.Receiver);
        this.controller.OnObjectDeleted(e.Objects[i]);
      }
    }


    /// <summary>
    /// Each queue entry pairs a wrapper position with the target guids saved for it. Targets are
    /// added only to wrappers that have none yet, and guids with no match in the document are
    /// dropped. For example, if propagate 0 saved guids A and B but only A exists, it ends up
    /// targeting A alone. Each queue is cleared afterwards, so resolution happens once. The method
    /// always returns true.
    /// </summary>
    bool ResolveExternalParameters(GH_Document doc)
    {
      // resolve propagate automatic links
      bool changed = false;
      if (unresolved_propagate_targets != null && unresolved_propagate_targets.Count > 0)
      {
        for (int i = 0; i < unresolved_propagate_targets.Count; i++)
        {
          Tuple<int, List<Guid>> res = unresolved_propagate_targets[i];
          int param_index = res.Item1;
          List<Guid> target_guid = res.Item2;

          // check if target was resolved somewhere
          if (param_index < Propagate.Params.Count)
          {
            ParameterWrapper wrapper = Propagate[param_index];
            if (wrapper.Targets.Count == 0)
            {
              // non found so far append
              for (int j = 0; j < target_guid.Count; j++)
              {
                IGH_Param target = doc.FindParameter(target_guid[j]);
                if (target != null)
                {
                  wrapper.AddTarget(target);
                }
              }
            }
          }
        }
        changed = true;
      }
      unresolved_propagate_targets.Clear();

      // resolve receiver automatic links
      if (unresolved_receiver_targets != null && unresolved_receiver_targets.Count > 0)
      {
        for (int i = 0; i < unresolved_receiver_targets.Count; i++)
        {
          Tuple<int, List<Guid>> res = unresolved_receiver_targets[i];
          int param_index = res.Item1;
          List<Guid> target_guid = res.Item2;

          // check if target was resolved somewhere
          if (param_index < Receive.Params.Count)
          {
            ParameterWrapper wrapper = Receive[param_index];
            if (wrapper.Targets.Count == 0)
            {
              // non found so far append
              for (int j = 0; j < target_guid.Count; j++)
              {
                IGH_Param target = doc.FindParameter(target_guid[j]);
                if (target != null)
                {
                  wrapper.AddTarget(target);
                }
              }
            }
          }
        }
        changed = true;
      }
      unresolved_receiver_targets.Clear();

      // resolve controller targets
      if (unresolved_controller_targets != null && unresolved_controller_targets.Count > 0)
      {
        for (int i = 0; i < unresolved_controller_targets.Count; i++)
        {
          Tuple<int, List<Guid>> res = unresolved_controller_targets[i];
          int param_index = res.Item1;
          List<Guid> target_guid = res.Item2;

          // check if target was resolved somewhere
          if (param_index < Controllers.Count)
          {
            IterController contr = Controllers[param_index];
            if (contr.Targets.Count == 0)
            {
              // non found so far append
              for (int j = 0; j < target_guid.Count; j++)
              {
                // Controllers can target any document object, not only parameters, so FindObject
                // is used here instead of FindParameter.
                IGH_DocumentObject target = doc.FindObject(target_guid[j], true);
                if (target != null)
                {
                  contr.AddTarget(target);
                }
              }
            }
          }
        }
        changed = true;
      }
      unresolved_controller_targets.Clear();

      // Registering here ties the event handlers to the document this component now lives in.
      RegisterEvents();
      if (changed)
      {
        // changed is set whenever a queue was non-empty, even if none of its guids were found.
        BuildDocument(true);
      }
      return true;
    }

    #endregion

    /// <summary>
    /// Creates a fresh IteratorDocument from this component's guid, the wrapper lists, the
    /// controllers and the current Grasshopper document. It builds every registered evaluation unit
    /// into that document and gives it to the solver. An exception is printed to the Rhino command
    /// line and leaves the previous document in place.
    /// </summary>
    public void BuildDocument(bool force)
    {
      GH_Document doc = this.OnPingDocument();

      // overwrite all subsequent settings
      if (!rebuild)
      {
        return;
      }

      try
      {
        // A new document is built only when force or RebuildEverytime is true.
        bool changes = force || RebuildEverytime;
				// look for changes in the GH Context
        if (document != null && !changes)
        {
          changes = !document.DetectChanges(doc);
        }
        
        // if there are no changes, the work is done
        if (changes && (RebuildEverytime || force))
        {
          DocumentBuilder builder = new DocumentBuilder();
          List<Guid> myguid = new List<Guid>();
          myguid.Add(this.InstanceGuid);
          IteratorDocument usr = builder.BuildDocument(myguid, this.Propagate.Params, this.Receive.Params, this.Controllers, doc, true, false);
          this.document = usr;

          // A fresh document is given each registered unit before the solver receives it.
          foreach (EvaluationUnit unit in unitManager.EvalUnits)
          {
            this.document.BuildEvaluationUnit(unit);
          }

          _solver.Document = document;
        }
      }
      catch (Exception e)
      {
        RhinoApp.WriteLine(e.ToString());
      }
    }

    // links / un-links IterControllers to GH_DocumentObjects
    // updates the document description
    // must be called with current iterator, external param, the new guid, 
    // (the old guid?) and a flag if it is a add or remove operation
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

    // links / un-links IGH_Params to ExternalPropagates,ExternalReceivers
    // updates the document description, 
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
		/// Makes sure a solver exists before the subclass's Execute runs.
		/// </summary>
		public void executeInternal()
		{
			setupInternal();
			Execute ();
		}
      
		/// <summary>
		/// SetupSolver is retried on each call until it returns a non-null solver.
		/// </summary>
		void setupInternal() {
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
		/// Sealed so that every solution goes through the behavior. The first solve builds the
		/// document if no earlier event has built it.
		/// </summary>
		protected sealed override void SolveInstance(IGH_DataAccess DA){

			if (document == null)
			{
				BuildDocument (true);
			}
			if (behavior == null)
			{
				throw new Exception ("Component has no behavior defined");
			}
			behavior.Act (DA);
		}

    /// <summary>
    /// Passes one query to the solver. ExecuteVector below passes a batch along with a thread
    /// count.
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



    protected void ExecuteVector(Query[] queries, int num_threads)
    {
			if (_solver == null)
			{
				RhinoApp.WriteLine("No solver was specified.");
        return;
			}
		
      _solver.executeVector(queries, num_threads);
    }
    /// <summary>
    /// Find an EvalUnit by its name
    /// </summary>
    /// <param name="name"></param>
    public EvaluationUnit GetEvalUnit(string name)
    {
      return unitManager.GetEvalUnit(name);
    }

    protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
		{
			base.AppendAdditionalComponentMenuItems(menu);
			Menu_AppendItem(menu, "Rebuild Connected Context", (_, __) => OnRebuildClick(), true);
			Menu_AppendSeparator(menu);
      // The checkmark on this item shows the current RebuildEverytime value.
      Menu_AppendItem(menu, "Auto-Rebuild", (_, __) => OnAutoRebuild(), true, RebuildEverytime);
      Menu_AppendSeparator(menu);

    }

    void OnRebuildClick()
    {
			BuildDocument(true);
      // Redraws the canvas so the rebuilt connections become visible.
      Grasshopper.Instances.ActiveCanvas.Refresh();
    }

    void OnAutoRebuild()
    {
			
      RebuildEverytime = !RebuildEverytime;
      // The unforced build runs only when the toggle has just turned RebuildEverytime on. Turning
      // it off builds nothing.
      BuildDocument(false);
    }

		#region Serialization
		/// <summary>
		/// Writes an "iterParameters" chunk holding "propagates", "receivers" and "controllers"
		/// sub-chunks, plus a sibling "EvaluationUnits" chunk that lists each unit's member ids by
		/// index. Only the result of base.Write is returned.
		/// </summary>
		public override bool Write(GH_IWriter writer)
		{
			bool result = base.Write(writer);

			GH_IWriter chunk = writer.CreateChunk("iterParameters");
			
			// Propagates

			WritePropagates(chunk);

			// Receivers

			WriteReceivers(chunk);

			// Controllers

			WriteControllers(chunk);

			// Evaluation units

			GH_IWriter units = writer.CreateChunk("EvaluationUnits");
			units.SetInt32("count", this.unitManager.EvalUnits.Count);
			for (int i = 0; i < unitManager.EvalUnits.Count; i++)
			{
				EvaluationUnit unit = unitManager.EvalUnits [i];
				GH_IWriter u = units.CreateChunk("unit", i);
				u.SetString("name", unit.Name);
				u.SetString("description", unit.Description);
				u.SetInt32("numPropagates", unit.Propagates.Length);
				u.SetInt32("numReceivers", unit.Receivers.Length);
				u.SetInt32("numControllers", unit.Controllers.Length);
				for (int j = 0; j < unit.Propagates.Length; j++)
				{
					u.CreateChunk("propagate", j).SetString("id", unit.Propagates[j]);
				}
				for (int j = 0; j < unit.Receivers.Length; j++)
				{
					u.CreateChunk("receiver", j).SetString("id", unit.Receivers[j]);
				}
				for (int j = 0; j < unit.Controllers.Length; j++)
				{
					u.CreateChunk("controller", j).SetString("id", unit.Controllers[j]);
				}
			}

			return result;
		}

		private bool WritePropagates(GH_IWriter writer)
		{
			GH_IWriter write_chunk = writer.CreateChunk("propagates");
			write_chunk.SetInt32("count", this.Propagate.Params.Count);
			for (int i = 0; i < this.Propagate.Params.Count; i++)
			{
				ParameterWrapper prop = this.Propagate.Params[i];
				GH_IWriter param_chunk = write_chunk.CreateChunk("propagate", i);
				param_chunk.SetString("id", prop.Id);
				// The assembly-qualified type name lets Read recreate the parameter with
				// Type.GetType and Activator.CreateInstance.
				param_chunk.SetString("class", ((Object)prop.Parameter).GetType().AssemblyQualifiedName);
				GH_IWriter subparam_chunk = param_chunk.CreateChunk("param");

				param_chunk.SetInt32("numTargets", prop.Targets.Count);

				((GH_ISerializable)prop.Parameter).Write(subparam_chunk);
				for (int j = 0; j < prop.Targets.Count; j++) {
					// Targets are saved as guids only, indexed under "target" with "numTargets" as
					// the count. Read queues them for later resolution.
					param_chunk.SetGuid ("target", j, prop.Targets [j].InstanceGuid);
				}
			}
			return true;
		}

		private bool WriteReceivers(GH_IWriter writer)
		{

			GH_IWriter write_chunk = writer.CreateChunk("receivers");
			write_chunk.SetInt32("count", this.Receive.Params.Count);

			for (int i = 0; i < this.Receive.Params.Count; i++)
			{
				ParameterWrapper prop = this.Receive.Params[i];
				GH_IWriter param_chunk = write_chunk.CreateChunk("receiver", i);

				param_chunk.SetString("id", prop.Id);
				param_chunk.SetString("class", ((Object)prop.Parameter).GetType().AssemblyQualifiedName);
				GH_IWriter subparam_chunk = param_chunk.CreateChunk("param");

				param_chunk.SetInt32("numTargets", prop.Targets.Count);

				// the value of the receiver should not be serialized, it is written
				// from within the document file

				// temporary removal of the sources
				List<IGH_Param> sources = new List<IGH_Param>(prop.Parameter.Sources);
				// The copy above must be taken before clearing, because it is the only record used
				// to re-add the wires afterwards.
				prop.Parameter.Sources.Clear();

				((GH_ISerializable)this.Receive[i].Parameter).Write(subparam_chunk);

				// restoring the sources
				for (int j = 0; j < sources.Count; j++)
				{
					this.Receive[i].Parameter.Sources.Add(sources[j]);
				}

				for (int j = 0; j < prop.Targets.Count; j++) {

					param_chunk.SetGuid ("target", j, prop.Targets [j].InstanceGuid);
				}

			}
			return true;
		}

		private bool WriteControllers(GH_IWriter writer)
		{
			GH_IWriter write_chunk = writer.CreateChunk("controllers");
			write_chunk.SetInt32("count", this.Controllers.Count);
			for (int i = 0; i < this.Controllers.Count; i++)
			{
				IterController proxy = this.Controllers[i];
        GH_IWriter controller_chunk = write_chunk.CreateChunk("controller", i);
        
				controller_chunk.SetString("id", this.Controllers[i].Id);
				controller_chunk.SetString("class", this.Controllers[i].GetType().AssemblyQualifiedName);

        GH_IWriter subcontroller_chunk = controller_chunk.CreateChunk("controller");
				// Each controller writes its own settings into a sub-chunk that shares the name
				// "controller" with its item chunk. ReadControllers finds it by that name.
				controller_chunk.SetInt32("numTargets", proxy.Targets.Count);

				this.Controllers[i].Write(subcontroller_chunk);
				for (int j = 0; j < proxy.Targets.Count; j++) {
					controller_chunk.SetGuid ("target", j, proxy.Targets [j].InstanceGuid);
				}
			}
			return true;
		}
									 
		/// <summary>
		/// Each section that exists clears its manager and refills it from the file, replacing what
		/// PostConstructor registered. Target guids are only queued here; DocumentContextChanged
		/// resolves them.
		/// </summary>
		public override bool Read(GH_IReader reader)
		{
			// reading the basic copmonent attributes
			bool result = base.Read(reader);

			// Parameters

			if (reader.ChunkExists("iterParameters"))
			{
				GH_IReader iterator = reader.FindChunk("iterParameters");

				// propagates
				GH_IReader c = iterator.FindChunk("propagates");
				ReadPropagates(c);


				// receivers
				GH_IReader r = iterator.FindChunk("receivers");
				ReadReceivers(r);

				// Controllers

				GH_IReader t = iterator.FindChunk("controllers");
				ReadControllers(t);
			}

			// Evaluation units
			if (reader.ChunkExists("EvaluationUnits"))
			{
				// PostConstructor has already registered the default units, and RegisterUnit
				// throws on a duplicate name, so the list is emptied first.
				unitManager.Clear();

				GH_IReader units = reader.FindChunk("EvaluationUnits");
				int count = units.GetInt32("count");
				for (int i = 0; i < count; i++)
				{
					GH_IReader unit = units.FindChunk("unit", i);
					if (unit != null)
					{
						string name = unit.GetString("name");
						string description = unit.GetString("description");

						int numPropagates = unit.GetInt32("numPropagates");
						int numReceivers = unit.GetInt32("numReceivers");
						int numControllers = unit.GetInt32("numControllers");

						List<string> propagates = new List<string>();
						List<string> receivers = new List<string>();
						List<string> controllers = new List<string>();
						for (int j = 0; j < numPropagates; j++)
						{
							GH_IReader propagate = unit.FindChunk("propagate", j);
							if (propagate != null)
							{
								string id = propagate.GetString("id");
								if (id == null)
								{
									// Stops reading at the first member chunk that has no id,
									// leaving the units registered so far in place.
									return false;
								}
								propagates.Add(id);
							}
						}
						for (int j = 0; j < numReceivers; j++)
						{
							GH_IReader receiver = unit.FindChunk("receiver", j);
							if (receiver != null)
							{
								string id = receiver.GetString("id");
								if (id == null)
								{
									return false;
								}
								receivers.Add(id);
							}
						}
						for (int j = 0; j < numControllers; j++)
						{
							GH_IReader controller = unit.FindChunk("controller", j);
							if (controller != null)
							{
								string id = controller.GetString("id");
								if (id == null)
								{
									return false;
								}
								controllers.Add(id);
							}
						}
						// Throws ArgumentException if a listed propagate or receiver id was not
						// restored above. Loaded units are always registered as not asynchronous.
						unitManager.RegisterUnit(name, description, propagates.ToArray(), receivers.ToArray(), controllers.ToArray(), false);
					}
				}
			}

			return result;
		}

		//params used below
		bool eventsRegistered = false;
		/// <summary>
		/// Set once this component's own guid appears in a deletion event, and never reset. It
		/// stops SolutionEnd rebuilds after deletion.
		/// </summary>
		bool already_deleted = false;
		/// <summary>
		/// Each tuple holds a wrapper's position in its manager and the target guids saved for it,
		/// waiting for ResolveExternalParameters.
		/// </summary>
		List<Tuple<int, List<Guid>>> unresolved_propagate_targets;
		List<Tuple<int, List<Guid>>> unresolved_receiver_targets;
		List<Tuple<int, List<Guid>>> unresolved_controller_targets;
		IteratorBehavior behavior;
		DocumentWatcher watcher;

		/// <summary>
		/// A repeated id, an unusable type or a missing "param" chunk returns false. Parameters
		/// registered before that point stay registered. The type must be a concrete IGH_Param, and
		/// its instance restores its own state from the "param" chunk.
		/// </summary>
		private bool ReadPropagates(GH_IReader reader)
		{
			HashSet<string> indices = new HashSet<string>();
			unresolved_propagate_targets = new List<Tuple<int, List<Guid>>>();
			propagates.Clear();

			int count = reader.GetInt32("count");

			for (int i = 0; i < count; i++)
			{
				GH_IReader chunk_param = reader.FindChunk("propagate", i);

				if (chunk_param != null)
				{
					string id = chunk_param.GetString("id");
					string class_name = chunk_param.GetString("class");
					GH_IReader chunk_subparam = chunk_param.FindChunk("param");
					int num_targets = chunk_param.GetInt32("numTargets");

					if (indices.Contains(id))
					{
						return false;
					}
					indices.Add(id);

					Type t = Type.GetType(class_name);
					if (t == (Type)null || t.IsAbstract || !typeof(IGH_Param).IsAssignableFrom(t))
					{
						return false;
					}
					if (chunk_subparam == null)
					{
						return false;
					}
					IGH_Param param = (IGH_Param)Activator.CreateInstance(t);
					((GH_ISerializable)param).Read(chunk_subparam);

					// put data into manager
					propagates.RegisterParameter(id, param);

					// get stored targets for later resolution
					List<Guid> target_guids = new List<Guid>();
					for (int j = 0; j < num_targets; j++)
					{
						Guid id_target = chunk_param.GetGuid("target", j);
						target_guids.Add(id_target);
					}
					// The chunk index i is stored as the position that ResolveExternalParameters
					// uses to find the wrapper.
					unresolved_propagate_targets.Add(new Tuple<int, List<Guid>>(i, target_guids));

				}
			}
			return true;
		}


		/// <summary>
		/// Mirrors ReadPropagates for the receiver manager, with the same validation and the same
		/// early false returns.
		/// </summary>
		private bool ReadReceivers(GH_IReader reader)
		{
			HashSet<string> indices = new HashSet<string>();
			unresolved_receiver_targets = new List<Tuple<int, List<Guid>>>();
			receiver.Clear();

			int count = reader.GetInt32("count");

			for (int i = 0; i < count; i++)
			{
				GH_IReader chunk_param = reader.FindChunk("receiver", i);

				if (chunk_param != null)
				{
					string id = chunk_param.GetString("id");
					string class_name = chunk_param.GetString("class");
					GH_IReader chunk_subparam = chunk_param.FindChunk("param");

					int num_targets = chunk_param.GetInt32("numTargets");

					if (indices.Contains(id))
					{
						return false;
					}

					indices.Add(id);

					Type t = Type.GetType(class_name);
					if (t == (Type)null || t.IsAbstract || !typeof(IGH_Param).IsAssignableFrom(t))
					{
						return false;
					}
					if (chunk_subparam == null)
					{
						return false;
					}
					IGH_Param param = (IGH_Param)Activator.CreateInstance(t);
					((GH_ISerializable)param).Read(chunk_subparam);

					// put data into manager
					receiver.RegisterParameter(id, param);

					// get stored targets for later resolution
					List<Guid> target_guids = new List<Guid>();
					for (int j = 0; j < num_targets; j++)
					{
						Guid id_target = chunk_param.GetGuid("target", j);
						target_guids.Add(id_target);
					}
					unresolved_receiver_targets.Add(new Tuple<int, List<Guid>>(i, target_guids));
					

				}
			}
			return true;
		}


		/// <summary>
		/// The controller's Name, NickName and Description come from its own Read and are passed
		/// back to RegisterController, which assigns Index from the registration count. The type
		/// must be a concrete IterController.
		/// </summary>
		private bool ReadControllers(GH_IReader reader)
		{
			HashSet<string> indices = new HashSet<string>();
			unresolved_controller_targets = new List<Tuple<int, List<Guid>>>();
			controller.Clear();

			int count = reader.GetInt32("count");

			for (int i = 0; i < count; i++)
			{
				GH_IReader chunk_param = reader.FindChunk("controller", i);
				if (chunk_param != null)
				{
					string id = chunk_param.GetString("id");
					string class_name = chunk_param.GetString("class");
					GH_IReader chunk_settings = chunk_param.FindChunk("controller");
          int num_targets = chunk_param.GetInt32("numTargets");

					if (indices.Contains(id))
					{
						return false;
					}

					indices.Add(id);

					Type t = Type.GetType(class_name);
					if (t == (Type)null || t.IsAbstract || !typeof(IterController).IsAssignableFrom(t))
					{
						return false;
					}
					if (chunk_settings == null)
					{
						return false;
					}

					// The new controller is built, read and registered with the manager; its
					// targets are queued.
					IterController cntr = (IterController)Activator.CreateInstance(t);
					cntr.Read(chunk_settings);
					controller.RegisterController(id, cntr.Name, cntr.NickName, cntr.Description, cntr);
          // setup deferred assignment
          List<Guid> target_guids = new List<Guid>();
          for (int j = 0; j < num_targets; j++)
          {
            Guid id_target = chunk_param.GetGuid("target", j);
            target_guids.Add(id_target);
          }
          unresolved_controller_targets.Add(new Tuple<int, List<Guid>>(i, target_guids));
				}
			}
			return true;
		}
		#endregion
  }

}
