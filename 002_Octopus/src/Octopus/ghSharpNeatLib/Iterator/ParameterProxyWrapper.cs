/*
 * Records a parameter by its Guid under a string id, together with an optional evaluation unit
 * name and a list of target parameters without duplicates.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;

namespace Octopus.ghSharpNeatLib.Iterator
{
    public class ParameterProxyWrapper
    {
        string id;
        /// <summary>
        /// Holds only the parameter's Guid, not the parameter object.
        /// </summary>
        Guid paramId;
        string evaluationUnit;

        List<IGH_Param> targets;

        public ParameterProxyWrapper(string id, Guid paramId)
        {
            this.id = id;
            this.paramId = paramId;
            targets = new List<IGH_Param>();
        }

        public void ClearTargets()
        {
            targets.Clear();
        }

        /// <summary>
        /// Returns false and leaves the list unchanged when param is already present, as judged by
        /// List.Contains.
        /// </summary>
        public bool AddTarget(IGH_Param param)
        {
            if (targets.Contains(param))
                return false;

            targets.Add(param);
            return true;
        }

        public bool RemoveTarget(IGH_Param param)
        {
            // Returns false when param was not in the list.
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

        public Guid Parameter
        {
            get { return paramId; }
            set { paramId = value; }
        }

        public string EvaluationUnit
        {
            get { return evaluationUnit; }
            set { evaluationUnit = value; }
        }
    }
}
