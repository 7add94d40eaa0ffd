/*
 * Grasshopper component, hidden from the toolbar, that ranks a list of solutions with the helper's
 * PartitionIntoRanks. It writes every rank, the first included, as one branch of a data tree on
 * its single output. It calls the same PartitionIntoRanks as the 'Get All' mode of the Pareto
 * front component but does not split off the first front.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using System;
using System.Collections.Generic;


namespace Octopus.Explicit
{
    public class Component_GetParetoFrontRanks : GH_Component
    {

        public Component_GetParetoFrontRanks() : base("Cull Pareto Fronts", "Pareto Front Ranks", "Divides a set of solutions into pareto-fronts, assuming a minimization problem.", "Octopus", "Explicit Components")
        {
        }

        /// <summary>
        /// Hidden exposure keeps the component off the toolbar panels.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }

        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Octopus.Properties.Resources.Get_Pareto_Front_Ranks; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_OctoSolution(), "Octopus Solutions", "OS", "The list of solutions", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_OctoSolution(), "The tree of pareto fronts", "F", "The tree of pareto fronts");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_OctoSolution> gh_pool = new List<GH_OctoSolution>();
            DA.GetDataList(0, gh_pool);
            // With no input solutions the tree output stays empty.
            if (gh_pool.Count == 0)
                return;

            Helper HLP = new Helper();

            List<OctoSolution> pool = HLP.convertFromGH_List(gh_pool, false);
            foreach (OctoSolution s in pool)
            {
                // Missing objectives only produce a remark, and such solutions are still ranked.
                if (s.Objectives.Count == 0)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "No objectives defined for this solution!");
            }

            List<List<OctoSolution>> P = HLP.PartitionIntoRanks(pool.ToArray());
            // The tree is built from the target path of parameter index 0, the only output
            // registered.
            GH_Path finalPath = DA.ParameterTargetPath(0);
            DA.SetDataTree(0, HLP.convert2dimListToGH_Structure(P, finalPath));
        }

        public override Guid ComponentGuid
        {
            get { return new System.Guid("{a951045f-74e7-4329-97be-76b0620ede88}"); }
        }
    }
}
