using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using GH_IO;
using GH_IO.Serialization;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace iterator {

	/// <summary>
	/// Handles a buinsit=ess-logic-related list of propagates and 
	/// receivers to bundle parameters for evaluation. Initially 
	/// the list of evaluation units is constructed programaticcaly.
	/// 
	/// As soon as an iterator document is loaded form an external RW3M 
	/// file, the document is built automatically.
	/// 
	/// propagates and receivers provide the basic units of 'policy'
	/// evaluation based on the business logic required by the application  
	/// of the solver. These policies provide a mechanism which allow  
	/// different iterator components to share the same iterator document 
	/// infrastructure.  They help to avoid the trade-off 'static basic data' 
	/// versus 'dynamic flexible structure'. 
	/// </summary>
	public class EvaluationUnitManager {

    private IteratorComponent owner;
		private List<EvaluationUnit> units;

		// Propagate references parameters of motherclass
		// these are used to generate the policies
		private ExternalParameterManager propagates;
		// Receiver references the param values of subclasses
		// these are used to generate the policies
		private ExternalParameterManager receivers;
    private ControllerManager controllers;

		public EvaluationUnitManager(IteratorComponent comp, ExternalParameterManager propagates, ExternalParameterManager receivers, ControllerManager controllers)
		{
      owner = comp;
			units = new List<EvaluationUnit>();
			this.propagates = propagates;
			this.receivers = receivers;
      this.controllers = controllers;
    }

		public void Clear() { units.Clear(); }

		/// <summary>
		/// Checks that there is no propagate or receiver with the same 
		/// name occuring twice, or being inconsistenetly assinged. If this would happen
		/// then the NONE instance IterPolicy would not work as a join for the other
		/// policies.
		/// </summary>
		/// <returns></returns>
		public bool CheckDisjunct()
		{
			if (units.Count == 0)
			{
				return true;
			}

			HashSet<string> all_propagates = new HashSet<string>();
			HashSet<string> all_receivers = new HashSet<string>();

			for (int i = 0; i < units.Count; i++)
			{
				String[] props = units[i].Propagates;
				String[] recs = units[i].Receivers;

				// validate the propagates
				for (int j = 0; j < props.Length; j++)
				{
					if (all_propagates.Contains(props[j]))
					{
						return false;
					}
					all_propagates.Add(props[j]);
				}
				// validate the receivers
				for (int j = 0; j < recs.Length; j++)
				{
					if (all_receivers.Contains(recs[j]))
					{
						return false;
					}
					all_receivers.Add(recs[j]);
				}
			}

			return true;
		}

		/// <summary>
		/// Gives back the eval unit given a name
		/// </summary>
		/// <param name="name"></param>
		/// <returns>The EvalUnit with the given name, or null/Nothing if there is none</returns>
		public EvaluationUnit GetEvalUnit(string name)
		{
			for (int i = 0; i < units.Count; i++)
			{
				// Exact, case-sensitive match; the first unit with that name wins, and
				// RegisterUnit makes sure names are unique.
				if (units[i].Name.Equals(name))
				{
					return units[i];
				}
			}
			return null;
		}

		/// <summary>
		/// All EvaluationUnits of a component
		/// </summary>
		public List<EvaluationUnit> EvalUnits
		{
			get { return units; }
		}

		/// <summary>
		/// Links Propagate paramters and recievers to EvaluationUnits
		/// so the solver will know when to use them.
		/// </summary>
		/// <param name="parameter">The parameter</param>
		/// <param name="unit">Evaluation unit id</param>
		/// <param name="index">Evaluation unit position</param>
    public void AddPrameterToUnit(string parameter, IteratorComponent.ParamSide side, string unit, int index)
    {

      EvaluationUnit u = GetEvalUnit(unit);
			if (u == null)
			{
				throw new ArgumentException("Invalid evaluation unit [" + unit + "] specified");
			}

      if (side == IteratorComponent.ParamSide.Propagate)
      {
        ParameterWrapper wrapper = propagates[parameter];
        if (wrapper == null)
        {
          throw new ArgumentException("Invalid propagate [" + parameter + "] specified");
        }

        // A parameter belongs to a single unit, so a new link overwrites the wrapper's unit name
        // without removing the id from its earlier unit.
        wrapper.EvaluationUnit = u.Name;
        u.AddPropagate(parameter, index);

      }
      else if (side == IteratorComponent.ParamSide.Receiver)
      {
        ParameterWrapper wrapper = receivers[parameter];
        if (wrapper == null)
        {
          throw new ArgumentException("Invalid receiver [" + parameter + "] specified");
        }
        wrapper.EvaluationUnit = u.Name;
        u.AddReceiver(parameter, index);
			}
			else if (side == IteratorComponent.ParamSide.Controller)
			{
        if (controllers.GetController(parameter) == null) {

          throw new ArgumentException("Invalid controller [" + parameter + "] specified");
        }
				u.AddController (parameter);

			}
		}

		/// <summary>
		/// Registers a new device with the given paramters and controllers
		/// It checks that the name of the new device is not used yet and
		/// that its propagates and receivers exist.
		/// </summary>
		/// <param name="name">Unqiue ID of the evaluation unit</param>
		/// <param name="props">the propagate parameters</param>
		/// <param name="recs">the receiver params</param>
		/// <param name="async">whether or not it should be evaluated asynchronous</param>
		public void RegisterUnit(string name, string description, String[] props, String[] recs, String[] contrs, bool async)
		{
			foreach (EvaluationUnit existing_unit in units)
			{
				if (existing_unit.Name.Equals(name))
				{
					throw new ArgumentException("Duplicate evaluation unit [" + name + "] found");
				}
			}
			// checks that param names exist
			for (int i = 0; i < props.Length; i++) {
				if (!propagates.ContainsParameter (props [i])) {
					throw new ArgumentException ("Propagate[" + props [i] + "] in evaluation unit [" + name + "] does not exist.");
				}
				propagates[props[i]].EvaluationUnit = name;
			}

			for (int i = 0; i < recs.Length; i++)
			{
				if (!receivers.ContainsParameter(recs[i]))
				{
					throw new ArgumentException("Receiver[" + recs[i] + "] in evaluation unit [" + name + "] does not exist.");
				}
				receivers[recs[i]].EvaluationUnit = name;
			}


			// The display colour is fixed for every unit.
			EvaluationUnit unit = new EvaluationUnit(name, description, async, Color.LightBlue, props, recs, contrs);

			units.Add(unit);
		}

  }
}
