/*
 * Keeps the named evaluation units of one iterator component and checks them against the
 * propagate, receiver and controller managers it is given when built. RegisterUnit creates a unit
 * only after checking its propagate and receiver ids, and it writes the unit name onto each
 * matching wrapper. AddPrameterToUnit later attaches one more parameter to a unit that already
 * exists. GetEvalUnit finds a unit by name, and CheckDisjunct tests that no propagate or receiver
 * id sits in two units. The managers are shared with the owning component, so wrapper changes made
 * here are seen there.
 */
using System;
using System.Collections.Generic;

namespace Octopus.ghSharpNeatLib.Iterator
{
    public class EvaluationUnitManager
    {
        private IteratorComponent owner;
        private List<EvaluationUnit> units;
        /// <summary>
        /// Same manager instance the component registers its propagates in, so ids checked here are
        /// the ones the component knows.
        /// </summary>
        private ExternalParameterManager propagates;
        private ExternalParameterManager receivers;
        private ControllerManager controllers;

        public EvaluationUnitManager(IteratorComponent comp, ExternalParameterManager propagates, ExternalParameterManager receivers, ControllerManager controllers)
        {
            this.owner = comp;
            units = new List<EvaluationUnit>();
            this.propagates = propagates;
            this.receivers = receivers;
            this.controllers=controllers;
        }

        public void Clear()
        {
            units.Clear();
        }

        /// <summary>
        /// Returns false as soon as any propagate id or any receiver id is seen twice, even twice
        /// within one unit. Example: unit A has propagates [p1] and unit B has [p1, p2], so p1 is
        /// met again in B and the result is false. Propagates and receivers use separate sets, so
        /// the same id may be a propagate in one unit and a receiver in another.
        /// </summary>
        public bool CheckDisjunct()
        {
            // No units means nothing can overlap.
            if (units.Count == 0)
                return true;

            HashSet<string> props = new HashSet<string>();
            HashSet<string> recvs = new HashSet<string>();

            for (int i = 0; i < units.Count; i++)
            {
                String[] u_props = units[i].Propagates;
                String[] u_recvs = units[i].Receivers;

                for (int j = 0; j < u_props.Length; j++)
                {
                    if (props.Contains(u_props[j]))
                    {
                        return false;
                    }
                    else
                        props.Add(u_props[j]);
                }

                for (int j = 0; j < u_recvs.Length; j++)
                {
                    if (recvs.Contains(u_recvs[j]))
                    {
                        return false;
                    }
                    else
                        recvs.Add(u_recvs[j]);
                }
            }

            return true;
        }

        
        /// <summary>
        /// Linear search with case-sensitive string Equals; returns the first unit with that name,
        /// or null if there is none.
        /// </summary>
        public EvaluationUnit GetEvalUnit(string name){
            for (int i = 0; i < units.Count; i++)
            {
                if (units[i].Name.Equals(name))
                {
                    return units[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Hands out the live list, so callers that add or remove through it change this manager
        /// directly.
        /// </summary>
        public List<EvaluationUnit> EvalUnits
        {
            get { return units; }
        }



        /// <summary>
        /// Throws ArgumentException when the unit or the parameter id is unknown. For propagates
        /// and receivers, the wrapper is stamped with the unit name before the id is added to the
        /// unit. Controllers are only checked and then added, with no wrapper to stamp. A side
        /// value outside the three enum members does nothing.
        /// </summary>
        public void AddPrameterToUnit(String parameter, IteratorComponent.ParamSide side, String unit, int index){
            EvaluationUnit eval_unit = GetEvalUnit(unit);


            if (eval_unit == null)
            {
                throw new ArgumentException("Invalid evaluation unit [" + unit + "] specified");
            }

            if (side == IteratorComponent.ParamSide.Propagate)
            {

                // The manager indexer is expected to give null for an unknown id, which is turned
                // into an exception here.
                ParameterWrapper wrapper = propagates[parameter];
                if (wrapper == null)
                {
                    throw new ArgumentException("Invalid propagate [" + parameter + "] specified");
                }
                wrapper.EvaluationUnit = eval_unit.Name;
                eval_unit.AddPropagate(parameter, index);
                
            }
            else if (side == IteratorComponent.ParamSide.Receiver)
            {

                ParameterWrapper wrapper = receivers[parameter];
                if (wrapper == null)
                {
                    throw new ArgumentException("Invalid receiver [" + parameter + "] specified");
                }
                wrapper.EvaluationUnit = eval_unit.Name;
                eval_unit.AddReceiver(parameter, index);
            }

            else if (side == IteratorComponent.ParamSide.Controller)
            {

                if (controllers.GetController(parameter) == null)
                {
                    throw new ArgumentException("Invalid controller [" + parameter + "] specified");
                }
                
                eval_unit.AddController(parameter);
            }
        }

        /// <summary>
        /// Rejects a repeated unit name first, then each propagate and receiver id in order, and
        /// throws at the first one that is missing. Controller ids are passed on without checking.
        /// </summary>
        public void RegisterUnit(String name, string description, String[] props, String[] recs, string[] contrs, bool async)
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
                if (!propagates.ContainsParameter(props[i]))
                {
                    throw new ArgumentException("Propagate[" + props[i] + "] in evaluation unit [" + name + "] does not exist.");
                }
                else
                {
                    // The wrapper records which unit owns it; UnregisterParameter in the component
                    // reads this back to remove the id from the right unit.
                    propagates[props[i]].EvaluationUnit = name;
                }
            }

            for (int i = 0; i < recs.Length; i++)
            {
                if (!receivers.ContainsParameter(recs[i]))
                {
                    throw new ArgumentException("Receiver[" + recs[i] + "] in evaluation unit [" + name + "] does not exist.");
                }
                else
                {
                    receivers[recs[i]].EvaluationUnit = name;
                }
            }


            // Every unit registered here gets LightBlue as its colour, whatever the caller passes.
            EvaluationUnit u = new EvaluationUnit(name, description, async, System.Drawing.Color.LightBlue, props, recs, contrs);
            units.Add(u);
        }

       
    }
}
