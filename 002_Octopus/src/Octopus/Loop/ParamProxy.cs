/*
 * Two holders pairing an id string and an evaluation-unit name with a parameter and a list of
 * parameters it is linked to. ParameterProxyWrapper keeps only the parameter's GUID, while
 * ParameterWrapper holds the IGH_Param itself; otherwise they behave alike.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Octopus.Loop.graph;

namespace Octopus.Loop
{
    public class ParameterProxyWrapper
    {
        private string id;
        private Guid paramId;

        /// <summary>
        /// Name of the evaluation unit, null until set.
        /// </summary>
        private string evaluationUnit;

        private List<IGH_Param> targets;

        public ParameterProxyWrapper(String id, Guid paramId)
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
        /// Adds param unless the list already contains it under List.Contains equality, so each
        /// target is held at most once; returns whether it was added.
        /// </summary>
        public bool AddTarget(IGH_Param param)
        {
            if (targets.Contains(param))
            {
                // did not add
                return false;
            }
            else
            {
                targets.Add(param);

                return true;
            }
        }

        /// <summary>
        /// Returns false when param was not in the list.
        /// </summary>
        public bool RemoveTarget(IGH_Param param)
        {
            return targets.Remove(param);
        }

        /// <summary>
        /// Returns the live list, so callers can change it without AddTarget's duplicate check.
        /// </summary>
        public List<IGH_Param> Targets
        {
            get { return targets; }
        }

        public String Id
        {
            get { return id; }
            set { id = value; }
        }

        public Guid Parameter
        {
            get { return paramId; }
            set { paramId = value; }
        }

        public String EvaluationUnit
        {
            get { return evaluationUnit; }
            set { evaluationUnit = value; }
        }
    }

    public class ParameterWrapper
    {
        private string id;
        private IGH_Param parameter;

        private string evaluationUnit;

        private List<IGH_Param> targets;

        public ParameterWrapper(String id, IGH_Param param)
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
        /// Same duplicate rule as ParameterProxyWrapper.AddTarget.
        /// </summary>
        public bool AddTarget(IGH_Param param)
        {
            if (targets.Contains(param))
            {
                // did not add
                return false;
            }
            else
            {
                targets.Add(param);

                return true;
            }
        }

        public bool RemoveTarget(IGH_Param param)
        {
            return targets.Remove(param);
        }

        public List<IGH_Param> Targets
        {
            get { return targets; }
        }

        public String Id
        {
            get { return id; }
            set { id = value; }
        }

        public IGH_Param Parameter
        {
            get { return parameter; }
            set { parameter = value; }
        }

        public String EvaluationUnit
        {
            get { return evaluationUnit; }
            set { evaluationUnit = value; }
        }
    }
}
