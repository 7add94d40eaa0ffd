/*
 * Keeps the evaluation units of an iterator component and ties propagate, receiver and controller
 * ids to them. The propagate and receiver managers and the controller manager are the same
 * instances the owning component holds, so registering a unit or adding a parameter writes the
 * unit name straight onto that component's parameter wrappers. Units are found by name with a
 * linear scan, and CheckDisjunct tests that no propagate or receiver id is claimed twice across
 * all units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Grasshopper;
using Rhino;
using Grasshopper.Kernel;
using Octopus.Loop.graph;

namespace Octopus.Loop
{
    //this class manages  the evaluationUnits of the octopus
    //after all objects appeared, it would check the overlap of the evaluation  units
    public class EvaluationUnitManager
    {

        IteratorComponent owner;
        List<EvaluationUnit> units;

        ExternalParameterManager propagates;
        ExternalParameterManager receivers;

        ControllerManager controllers;

        public EvaluationUnitManager(IteratorComponent comp, ExternalParameterManager propagates, ExternalParameterManager receivers,ControllerManager controllers)
        {
            owner = comp;
            units = new List<EvaluationUnit>();
            this.propagates = propagates;
            this.receivers = receivers;
            this.controllers = controllers;
        }

        public void Clear()
        {
            units.Clear();
        }

        /// <summary>
        /// Returns false as soon as a propagate id or a receiver id is seen a second time, whether
        /// in the same unit or another. The two sides use separate sets, so one id may be both a
        /// propagate and a receiver. Example: units A {p1} and B {p1, p2} fail at p1 in B.
        /// Controllers are not checked, and having no units gives true.
        /// </summary>
        public bool CheckDisjunct()
        {
            if (units.Count == 0)
            {
                return true;
            }

            HashSet<string> all_prop_ids = new HashSet<string>();
            HashSet<string> all_rece_ids = new HashSet<string>();
            for (int i = 0; i < units.Count; i++)
            {
                string[] props = units[i].Propagates;
                string[] recs = units[i].Receivers;

                for (int j = 0; j < props.Length; j++)
                {
                    if (all_prop_ids.Contains(props[j]))
                    {
                        return false;
                    }
                    all_prop_ids.Add(props[j]);
                }

                for (int j = 0; j < recs.Length; j++)
                {
                    if (all_rece_ids.Contains(recs[j]))
                    {
                        return false;
                    }
                    all_rece_ids.Add(recs[j]);
                }
            }
            return true;
        }





        /// <summary>
        /// Returns the first unit whose name matches, comparing ordinally and case-sensitively, or
        /// null when none does.
        /// </summary>
        public EvaluationUnit GetEvalUnit(string name)
        {
            for (int i = 0; i < units.Count; i++)
            {
                if (units[i].Name.Equals(name))
                {
                    return units[i];
                }
            }
            return null;
        }

        public List<EvaluationUnit> EvalUnits
        {
            get
            {
                return units;
            }
        }

        /// <summary>
        /// Throws ArgumentException for an unknown unit name, or for an id that the chosen side
        /// does not hold. For propagates and receivers it also records the unit name on the
        /// wrapper; for controllers only the unit's own list changes. Any other side value does
        /// nothing after the unit check.
        /// </summary>
        public void AddPrameterToUnit(string parameter, IteratorComponent.ParamSide side, string unit, int index)
        {
            EvaluationUnit unitobject = GetEvalUnit(unit);
            if (unitobject == null)
            {
                throw new ArgumentException("Invalid evaluation unit [" + unit + "] specified");
            }

            if (side == IteratorComponent.ParamSide.Propagate)
            {
                ParameterWrapper target = propagates[parameter];
                if (target == null)
                {
                    throw new ArgumentException("Invalid propagate [" + parameter + "] specified");
                }
                target.EvaluationUnit = unitobject.Name;
                unitobject.AddPropagate(parameter, index);
            }
            else if (side == IteratorComponent.ParamSide.Receiver)
            {
                ParameterWrapper target = receivers[parameter];
                if (target == null)
                {
                    throw new ArgumentException("Invalid receiver [" + parameter + "] specified");
                }
                target.EvaluationUnit = unitobject.Name;
                unitobject.AddReceiver(parameter, index);

            }
            else if (side == IteratorComponent.ParamSide.Controller)
            {
                IterController target = controllers.GetController(parameter);
                if (target == null)
                {
                    throw new ArgumentException("Invalid controller [" + parameter + "] specified");
                }
                unitobject.AddController(parameter);
            }
        }

        /// <summary>
        /// Unit names must be unique. Each propagate and receiver id is checked and tagged with the
        /// unit name in turn, so an id that fails after earlier ones leaves those earlier wrappers
        /// tagged while no unit is added. Controller ids are passed through unchecked, and each new
        /// unit gets a light blue colour.
        /// </summary>
        public void RegisterUnit(string name, string description, string[] props, string[] recs, string[] contrs, bool async)
        {
            for (int i = 0; i < units.Count; i++)
            {
                if (units[i].Name.Equals(name))
                {
                    throw new ArgumentException("Duplicate evaluation unit [" + name + "] found");
                }
            }
            for (int i = 0; i < props.Length; i++)
            {
                if (propagates.ContainsParameter(props[i]) == false)
                {
                    throw new ArgumentException("Propagate[" + props[i] + "] in evaluation unit [" + name + "] does not exist.");
                }
                propagates[props[i]].EvaluationUnit = name;

            }
            for (int i = 0; i < recs.Length; i++)
            {
                if (receivers.ContainsParameter(recs[i]) == false)
                {
                    throw new ArgumentException("Receiver[" + recs[i] + "] in evaluation unit [" + name + "] does not exist.");
                }
                receivers[recs[i]].EvaluationUnit = name;

            }
            EvaluationUnit target_unit = new EvaluationUnit(name, description, async, Color.LightBlue, props, recs, contrs);
            units.Add(target_unit);
        }

    }
}
