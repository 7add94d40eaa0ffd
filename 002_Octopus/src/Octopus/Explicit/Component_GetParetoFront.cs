/*
 * Grasshopper component that splits a list of solutions into a first front and the rest, with a
 * menu toggle choosing between two helper routines. In the default mode PartitionIntoParetoFront
 * fills two flat lists. In 'Get All' mode PartitionIntoRanks returns a list of rank lists: the
 * first goes to output F and the remaining ranks become a data tree on output D, one branch per
 * rank. The getAllFronts flag is saved and restored under the key 'getAllFronts', and Message
 * shows the current mode.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;


namespace Octopus.Explicit
{
    public class Component_GetParetoFront : GH_Component
    {
        /// <summary>
        /// False gives one non-dominated list plus one flat list of the rest; true turns output D
        /// into a tree of all later ranks.
        /// </summary>
        public bool getAllFronts;

        public Component_GetParetoFront() : base("Cull Pareto Fronts", "Pareto Fronts", "Divides a set of solutions into pareto-fronts, assuming a minimization problem.", "Octopus", "Explicit Components")
        {
            getAllFronts = false;
            Message = "Just First";
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Octopus.Properties.Resources.Get_Pareto_Front; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_OctoSolution(), "Solutions", "OS", "the list of solutions", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_OctoSolution(), "First Front", "F", "The pareto non-dominated front of solutions");
            pManager.RegisterParam(new Param_OctoSolution(), "Dominated Fronts", "D", "The dominated fronts of solutions");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (getAllFronts)
            {
                List<GH_OctoSolution> gh_pool = new List<GH_OctoSolution>();
                DA.GetDataList(0, gh_pool);
                if (gh_pool.Count == 0)
                    return;

                Helper HLP = new Helper();

                List<OctoSolution> pool = HLP.convertFromGH_List(gh_pool, false);
                foreach (OctoSolution s in pool)
                {
                    // A solution without objectives only raises a remark and still goes into the
                    // partition.
                    if (s.Objectives.Count == 0)
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "No objectives defined for this solution!");
                }

                // Each inner list is one rank, and index 0 is the first front.
                List<List<OctoSolution>> P = HLP.PartitionIntoRanks(pool.ToArray());
                // The tree is built from the target path of output D, so its branches nest under
                // that output's path for this iteration.
                GH_Path finalPath = DA.ParameterTargetPath(1);

                List<OctoSolution> P_0 = P[0];
                // Removing the first rank before building the tree keeps it out of output D; with
                // three ranks, D gets two branches holding ranks 1 and 2.
                P.RemoveAt(0);

                DA.SetDataList(0, HLP.convertToGH_List(P_0));
                DA.SetDataTree(1, HLP.convert2dimListToGH_Structure(P, finalPath));
            }
            else
            {
                List<GH_OctoSolution> gh_pool = new List<GH_OctoSolution>();
                DA.GetDataList(0, gh_pool);
                if (gh_pool.Count == 0)
                    return;

                Helper HLP = new Helper();
                List<OctoSolution> pool = HLP.convertFromGH_List(gh_pool, false);
                foreach (OctoSolution s in pool)
                {
                    if (s.Objectives.Count == 0)
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "No objectives defined for this solution!");
                }

                List<OctoSolution> nonDominatedFront = new List<OctoSolution>();
                List<OctoSolution> restFrontSameRank = new List<OctoSolution>();
                // Both lists are filled through ref; this mode computes no further ranks beyond
                // this split.
                HLP.PartitionIntoParetoFront(pool.ToArray(), ref nonDominatedFront, ref restFrontSameRank);
                DA.SetDataList(0, HLP.convertToGH_List(nonDominatedFront));
                DA.SetDataList(1, HLP.convertToGH_List(restFrontSameRank));

            }
        }
        public override Guid ComponentGuid
        {
            get { return new System.Guid("{3598a7ed-5488-40cf-8659-c935aa4c3d95}"); }
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            try
            {
                getAllFronts = reader.GetBoolean("getAllFronts");
                if (getAllFronts)
                    Message = System.Convert.ToString("Get All");
                else
                    Message = System.Convert.ToString("Just First");
            }
            catch
            {
                // A missing or unreadable key falls back to the constructor defaults, resetting
                // the flag and the label together.
                getAllFronts = false;
                Message = System.Convert.ToString("Just First");
            }
            return base.Read(reader);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("getAllFronts", getAllFronts);
            return base.Write(writer);
        }

        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            Menu_AppendItem(menu, "Get All Fronts", this.dialogueSwitch, true, this.getAllFronts);
            base.AppendAdditionalComponentMenuItems(menu);
        }

        /// <summary>
        /// Flips the mode and relabels the component, then expires the solution so the outputs are
        /// recomputed in the new shape.
        /// </summary>
        void dialogueSwitch(object sender, EventArgs e)
        {
            getAllFronts = !getAllFronts;
            if (getAllFronts)
                Message = System.Convert.ToString("Get All");
            else
                Message = System.Convert.ToString("Just First");
            this.OnDisplayExpired(true);
            this.ExpireSolution(true);
        }
    }
}
