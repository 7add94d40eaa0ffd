/*
 * Defines two wrappers that tie an id and an optional evaluation unit name to a parameter and keep
 * a list of target parameters without duplicates. ParameterProxyWrapper stores the parameter only
 * as a Guid, while ParameterWrapper holds the IGH_Param itself. Their target handling is
 * identical.
 */
using Grasshopper.Kernel;
using System.Collections.Generic;

namespace iterator
{
    public class ParameterProxyWrapper
    {
        private string id;
        private System.Guid paramId;
        /// <summary>
        /// Null until the EvaluationUnit setter assigns a name.
        /// </summary>
        private string evaluationUnit;
        private List<IGH_Param> targets;

        public ParameterProxyWrapper( string id, System.Guid paramId )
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
        /// List.Contains; returns true when param was appended.
        /// </summary>
        public bool AddTarget(IGH_Param param)
        {
            if (targets.Contains(param)) //return if already added.
                return false;

            targets.Add(param);
            return true;
        }

        /// <summary>
        /// Returns false for an empty list or when param is not present, and true when one
        /// occurrence was removed.
        /// </summary>
        public bool RemoveTarget(IGH_Param param)
        {
            if (targets.Count == 0)
                return false;

            return targets.Remove(param);
        }

        /// <summary>
        /// Returns the live list, so callers can add to it directly and bypass the duplicate check
        /// of AddTarget.
        /// </summary>
        public List<IGH_Param> Targets
        {
            get { return targets; }
        }

        #region properties

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public System.Guid Parameter
        {
            get { return paramId; }
            set { paramId = value; }
        }

        public string EvaluationUnit
        {
            get { return evaluationUnit; }
            set { evaluationUnit = value; }
        }

        #endregion properties
    }

    public class ParameterWrapper
    {
        private string id;
        private IGH_Param parameter;
        private string evaluationUnit;
        private List<IGH_Param> targets;

        public ParameterWrapper(string id, IGH_Param param)
        {
            this.id = id;
            this.parameter = param;
            this.targets = new List<IGH_Param>();
        }

        public void ClearTargets()
        {
            targets.Clear();
        }

        /// <summary>
        /// Same duplicate rule as ParameterProxyWrapper.AddTarget: a repeated param returns false.
        /// </summary>
        public bool AddTarget(IGH_Param param)
        {
            if (targets.Contains(param)) //return if already added.
                return false;

            targets.Add(param);
            return true;
        }

        public bool RemoveTarget(IGH_Param param)
        {
            if (targets.Count == 0)
                return false;

            return targets.Remove(param);
        }

        /// <summary>
        /// Also the live list; changes made through it skip the duplicate check.
        /// </summary>
        public List<IGH_Param> Targets
        {
            get { return targets; }
        }

        #region properties

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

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

        #endregion properties
    }
}
