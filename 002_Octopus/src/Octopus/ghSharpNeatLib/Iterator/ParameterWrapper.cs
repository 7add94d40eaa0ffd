/*
 * Wraps a Grasshopper parameter object under a string id, together with an optional evaluation
 * unit name and a list of target parameters kept free of duplicates.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;

namespace Octopus.ghSharpNeatLib.Iterator
{
    /// <summary>
    /// Helper class: wraps a GH propagate or receive parameter
    /// and tracks the destinations of a given parameter as well as
    /// the associated evaluation unit
    /// </summary>
    public class ParameterWrapper
    {
        string id;
        IGH_Param parameter;
        string evaluationUnit;

        /// <summary>
        /// Targets in insertion order; AddTarget blocks repeats, while the Targets property exposes
        /// the live list to callers.
        /// </summary>
        List<IGH_Param> targets;

        public ParameterWrapper(string id, IGH_Param param)
        {
            this.id = id;
            parameter = param;
            targets = new List<IGH_Param>();
        }

        public void ClearTargets()
        {
            targets.Clear();
        }

        /// <summary>
        /// Returns false without adding when param is already a target; equality follows
        /// List.Contains.
        /// </summary>
        public bool AddTarget(IGH_Param param)
        {
            if (targets.Contains(param))
                return false;

            targets.Add(param);
            return true;
        }

        /// <summary>
        /// Removes the first matching entry and returns false when param is not present.
        /// </summary>
        public bool RemoveTarget(IGH_Param param)
        {
            return targets.Remove( param );
        }

        public List<IGH_Param> Targets
        {
            get { return targets; }
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Settable, so the wrapped parameter can be replaced while the id and targets stay the
        /// same.
        /// </summary>
        public IGH_Param Parameter
        {
            get { return parameter; }
            set { parameter = value; }
        }

        public string EvaluationUnit
        {
            get { return evaluationUnit; }
            set { evaluationUnit = value; }
        }
    }
}
