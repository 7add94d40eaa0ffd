/*
 * Grasshopper component that hands a list of solutions and a tolerance to the shared helper, which
 * returns an index list and may change the list it gets by reference. The resulting list and the
 * indices go to the two outputs. A boolean mode flag, shown in the component's Message, chooses
 * between comparing in parameter space and in objective space. The flag is toggled from the
 * context menu, saved in Write and restored in Read under the same key, so both must keep that key
 * string in step.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;

namespace Octopus.Explicit
{
    public class Component_CullDuplicateSolutions : GH_Component
    {
        /// <summary>
        /// False means parameter values are compared and true means objective values; the flag is
        /// passed as the last argument to RemoveDuplicateSolutions.
        /// </summary>
        public bool ObjectiveInsteadParameterSearch;

        public Component_CullDuplicateSolutions()
            : base("Cull Duplicate Solutions", "Cull Duplicate Solutions", "Removes duplicate solutions", "Octopus", "Explicit Components")
        {
            ObjectiveInsteadParameterSearch = false;
            Message = "Parameter Search";
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Octopus.Properties.Resources.cull_duplicate_OS; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_OctoSolution(), "Octopus Solutions", "OS", "the list of solutions to work on", GH_ParamAccess.list);
            // The default 1e-12 is used when this optional input is left empty.
            pManager.AddNumberParameter("tolerance", "t", "the minimum absolute tolerance between parameter values", GH_ParamAccess.item, 1e-12);
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_OctoSolution(), "The culled Octopus Solution", "OS", "The culled Octopus Solution");
            pManager.Register_IntegerParam("Index", "i", "Index of removed solutions", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_OctoSolution> gh_solutions = new List<GH_OctoSolution>();
            DA.GetDataList(0, gh_solutions); ;
            // Returning here leaves both outputs empty.
            if (gh_solutions.Count == 0)
                return;

            // Set to the same 1e-12 so the value stays defined even if GetData yields nothing.
            double tol = 1e-12;
            DA.GetData(1, ref tol);

            Helper HLP = new Helper();

            List<OctoSolution> solutions = HLP.convertFromGH_List(gh_solutions, false); ;
            if (solutions.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No Solutions supplied");
            }

            // Raised only in objective mode, when the helper's pool check passes and the first
            // solution has no objectives; the check runs before solutions[0] is read.
            if (ObjectiveInsteadParameterSearch && HLP.hasPoolSameNumberOfObjectives(solutions) && solutions[0].Objectives.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No Objectives defined");
            }
            // solutions is passed by ref, so output 0 takes whatever list the helper leaves in it,
            // while the returned indices go to output 1.
            List<int> culledIndex = HLP.RemoveDuplicateSolutions(ref solutions, tol, ObjectiveInsteadParameterSearch);
            DA.SetDataList(0, HLP.convertToGH_List(solutions));
            DA.SetDataList(1, culledIndex);
        }

        public override Guid ComponentGuid
        {
            get { return new System.Guid("{51e8141a-a17b-4e6d-b65e-d70865ef0ac6}"); }
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            try
            {
                ObjectiveInsteadParameterSearch = reader.GetBoolean("ObjectiveInsteadParameterSearch");
                if (ObjectiveInsteadParameterSearch)
                {
                    Message = System.Convert.ToString("Objective Search");
                }
                else
                {
                    Message = System.Convert.ToString("Parameter Search");
                }
            }
            catch
            {
                // If the key is absent or unreadable, the mode falls back to parameter search;
                // Message is left as it was.
                ObjectiveInsteadParameterSearch = false;
            }
            return base.Read(reader);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("ObjectiveInsteadParameterSearch", ObjectiveInsteadParameterSearch);
            return base.Write(writer);
        }

        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            Menu_AppendItem(menu, "Search Objective Instead Parameter Space", this.dialogueSwitch, true, this.ObjectiveInsteadParameterSearch);
            base.AppendAdditionalComponentMenuItems(menu);
        }

        /// <summary>
        /// Menu handler that flips the mode and updates the label, then redraws and expires the
        /// solution so SolveInstance runs again in the new mode.
        /// </summary>
        void dialogueSwitch(object sender, EventArgs e)
        {
            ObjectiveInsteadParameterSearch = !ObjectiveInsteadParameterSearch;
            if (ObjectiveInsteadParameterSearch)
            {
                Message = System.Convert.ToString("Objective Search");
            }
            else
            {
                Message = System.Convert.ToString("Parameter Search");
            }
            this.OnDisplayExpired(true);
            this.ExpireSolution(true);
        }
    }
}
