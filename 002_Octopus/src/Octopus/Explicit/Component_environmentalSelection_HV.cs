/*
 * Grasshopper component that picks an elite of a given size from a list of solutions, taking one
 * of two routes chosen by an integer input. Type 0 computes SPEA2 auxiliary data on the pool and
 * then builds a SPEA2 archive. Type 1 ranks the pool with PartitionIntoRanks and passes the ranks,
 * the elite size and a reference coordinate to environmentalSelection_HV. Each route writes one
 * list to output E and its other list to output R.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;


namespace Octopus.Explicit
{
    public class Component_environmentalSelection_HV : GH_Component
    {

        public Component_environmentalSelection_HV()
            : base("Cull Elite", "Cull Elite", "Selects an elite of best multi-objective solutions, assuming a minimization problem.", "Octopus", "Explicit Components")
        {
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Octopus.Properties.Resources.get_Best_X; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_OctoSolution(), "Solutions", "OS", "The list of octopus solutions to cull the elite from", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Elite Size", "S", "the desired size of the elite", GH_ParamAccess.item);
            // Any value other than 0 or 1 matches no case, so both outputs stay empty.
            pManager.AddIntegerParameter("Selection Type", "T", "0 = SPEA2   1 = Hypervolume contribution", GH_ParamAccess.item, 0);
            // Used only by type 1, and raised to at least 1 in SolveInstance.
            pManager.AddNumberParameter("Ref Pt", "R", "Coordinate of Reference Point greater than 1", GH_ParamAccess.item, 2);
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_OctoSolution(), "The elite of Octopus solutions", "E", "the elite solution objects");
            pManager.RegisterParam(new Param_OctoSolution(), "The rest of Octopus solutions", "R", "the remaining solution objects");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_OctoSolution> gh_pool = new List<GH_OctoSolution>();
            DA.GetDataList(0, gh_pool);
            if (gh_pool.Count == 0)
                return;

            int eliteSize = 0;
            DA.GetData(1, ref eliteSize);
            int selectionType = 0;
            DA.GetData(2, ref selectionType);
            double refPt = 2;
            DA.GetData(3, ref refPt);
            // Values below 1 are raised to 1, so 0.5 becomes 1, while the default 2 is unchanged.
            refPt = Math.Max(1, refPt);

            Helper HLP = new Helper();

            List<OctoSolution> pool = HLP.convertFromGH_List(gh_pool, false);
            foreach (OctoSolution s in pool)
            {
                if (s.Objectives.Count == 0)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "No objectives defined for this solution!");
            }

            switch (selectionType)
            {
                case 0://SPEA2
                    // Must run before BuildSPEA2Archive; each pool.ToArray() call makes a separate
                    // array holding the same solution objects.
                    HLP.ComputeSPEA2AuxiliaryData(pool.ToArray(), null);

                    List<OctoSolution> outside = new List<OctoSolution>();
                    List<OctoSolution> removed = new List<OctoSolution>();
                    // outside is filled through ref and sent to output R; removed is filled as
                    // well but never output, and the last two arguments are fixed at null and 0.1.
                    List<OctoSolution> elite = HLP.BuildSPEA2Archive(pool.ToArray(), ref outside, ref removed, eliteSize, null, 0.1);

                    DA.SetDataList(0, HLP.convertToGH_List(elite));
                    DA.SetDataList(1, HLP.convertToGH_List(outside));
                    break;

                case 1: //HV Contribution
                    List<OctoSolution> culled = new List<OctoSolution>();
                    // The helper's return value goes to output E, and the list filled through
                    // culled goes to output R.
                    List<OctoSolution> rest = HLP.environmentalSelection_HV(HLP.PartitionIntoRanks(pool.ToArray()), eliteSize, ref culled, refPt);
                    DA.SetDataList(0, HLP.convertToGH_List(rest));
                    DA.SetDataList(1, HLP.convertToGH_List(culled));
                    break;

            }
        }

        public override Guid ComponentGuid
        {
            get { return new System.Guid("{94b79cb7-aaf3-4901-a93d-7e46b80fba37}"); }
        }
    }
}
