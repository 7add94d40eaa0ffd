/*
 * Abstract Grasshopper component base that keeps two Param_Manager parameter lists, propagate and
 * receive, plus Inputs and Output lists of linked object GUIDs. The constructor asks the subclass
 * to fill both managers. execute_Internal runs setupSolve, builds the solver if one was assigned,
 * then calls execute. The evaluate overloads forward queries to that solver. IteratorGenomeLinker
 * edits Inputs when the user links sliders.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

namespace Octopus.OctopusOriginal
{
    public abstract class Iterator_Component : GH_Component
    {
        protected Param_Manager _propagate;
        protected Param_Manager _receive;
        protected GH_SolveBase _solver;

        public abstract void RegisterPropagate(Param_Manager propManager);
        public abstract void RegisterReciever(Param_Manager propManager);
        public abstract void execute();
        public abstract void setupSolve();

        public int noOfInputs { get { return _propagate.ParamCount; } }
        public int noOfOutputs { get { return _receive.ParamCount; } }

        List<Guid> m_in;
        List<Guid> m_out;

        public Iterator_Component(string name, string nickname, string desc, string cat, string subcat) :
            base(name, nickname, desc, cat, subcat)
        {
            _propagate = new Param_Manager(this);
            _receive = new Param_Manager(this);

            // These abstract calls run inside the base constructor, before the derived constructor
            // body, so overrides only see derived fields set by initializers.
            RegisterPropagate(_propagate);
            RegisterReciever(_receive);

            // The GUID lists are created after the Register calls, so overrides reading Inputs or
            // Output there get null.
            m_in = new List<Guid>();
            m_out = new List<Guid>();
        }

        public bool IsInput(Guid id)
        {
            return Inputs.Contains(id);
        }

        public bool IsOutput(Guid id)
        {
            return Output.Contains(id);
        }

        public override Guid ComponentGuid
        {
            // A fixed GUID: subclasses that do not override this report the same component id.
            get { return new Guid("{f0913905-0d71-4c22-b63d-60d6e6cf4cf6}"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.senary; }
        }

        public List<Guid> Inputs
        {
            set { m_in = value; }
            get { return m_in; }
        }

        public List<Guid> Output
        {
            set { m_out = value; }
            get { return m_out; }
        }

        public override void CreateAttributes()
        {
            Attributes = new Iterator_Component_Attribute(this);
        }

        public List<IGH_Param> Propagate { get { return _propagate.Params; } }

        public List<IGH_Param> Receive { get { return _receive.Params; } }

        public List<Octopus.OctopusOriginal.graph.Node> Network
        {
            // Network always returns null.
            get { return null; }
        }

        public void execute_Internal()
        {
            setup_internal();
            execute();
        }

        void setup_internal()
        {
            // setupSolve is where _solver may be assigned; if it stays null, build is skipped but
            // execute still runs.
            setupSolve();

            if (_solver != null)
            {
                _solver.build(this);
            }
        }

        public void evaluate(Query[] qs)
        {
            // _solver must be non-null, as after execute_Internal with a solver assigned, or this
            // call throws NullReferenceException.
            _solver.evaluate(qs);
        }

        public void evaluate(Query qs)
        {
            _solver.evaluate(qs);
        }
    }

    /// <summary>
    /// Holds an ordered list of parameters for an Iterator_Component, with optional naming and
    /// attribute setup before registration.
    /// </summary>
    public class Param_Manager
    {
        List<IGH_Param> _params;
        Iterator_Component _owner;

        public Param_Manager(Iterator_Component o)
        {
            _params = new List<IGH_Param>();
            _owner = o;
        }

        public void setupParameter(IGH_Param param, string name, string nickname, string description)
        {
            if (param == null) return;

            // Existing attributes are kept; new ones are linked to the owner component's
            // attributes.
            if (param.Attributes == null)
            {
                param.Attributes = new Grasshopper.Kernel.Attributes.GH_LinkedParamAttributes(param, _owner.Attributes);
            }

            param.Name = name;
            param.NickName = nickname;
            param.Description = description;
        }

        public void RegisterParameter(string name, string nickname, string description)
        {
            // Parameters registered by name alone are generic object parameters.
            Param_GenericObject param = new Param_GenericObject();

            setupParameter(param, name, nickname, description);

            RegisterParam(param);
        }

        public void RegisterParam(IGH_Param iParam)
        {
            _params.Add(iParam);
        }

        public void RegisterParam(IGH_Param iParam, string name, string nickname, string description)
        {
            setupParameter(iParam, name, nickname, description);
            RegisterParam(iParam);
        }

        public IGH_Param this[int index]
        {
            // Indexes the list directly, so an out-of-range index throws
            // ArgumentOutOfRangeException.
            get { return _params[index]; }
        }

        public int ParamCount
        {
            get { return _params.Count; }
        }

        public List<IGH_Param> Params
        {
            // Returns the live list, so callers' changes alter this manager's contents and
            // ParamCount.
            get { return _params; }
        }
    }
}
