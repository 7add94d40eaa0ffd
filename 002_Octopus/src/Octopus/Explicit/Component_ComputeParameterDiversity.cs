/*
 * Grasshopper component that takes a list of Octopus solutions and returns them with a
 * parameter-diversity objective added or updated. It unwraps the Grasshopper solutions into an
 * OctoSolution list through Helper. It then hands that list by reference to
 * Helper.ComputeParameterDiversityObjective along with the power and range factor, and wraps the
 * resulting list again for output. The conversion must come first, because the diversity
 * computation works on OctoSolution objects rather than the Grasshopper wrappers.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using Octopus.Explicit;
using Octopus.Properties;



namespace Octopus.Explicit
{
    public class Component_ComputeParameterDiversity : GH_Component
    {
        protected override Bitmap Icon => Resources.Diversity;
        public Component_ComputeParameterDiversity()
            : base("Compute Diversity", "Compute Diversity",
                "Computes the paremetric diversity of each solution in the list and adds it as an objective",
                "Octopus", "Explicit Components")
        { }

        

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_OctoSolution(), "Solutions", "OS", "The list of solutions to work", GH_ParamAccess.list);
            // Power and Range default to 2 and 0.5 and are marked optional below, so only the
            // solution list has to be wired.
            pManager.AddNumberParameter("Power", "P", "The power for the distance function", GH_ParamAccess.item, 2);
            pManager.AddNumberParameter("Range", "R", "Percent of how many of the closest solutions to consider for calculating the distance", GH_ParamAccess.item, 0.5);

            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.RegisterParam( new Param_OctoSolution(), "Solutions", "OS", "The Octopus Solution with added / updated diversity objective");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_OctoSolution> ghSolutions = new List<GH_OctoSolution>();
            DA.GetDataList(0, ghSolutions);

            // With an empty list, the method returns before any conversion and nothing is written
            // to the output.
            if (ghSolutions.Count == 0)
                return;

            double power = 2;
            DA.GetData(1, ref power);
            // This enforces a floor but no ceiling. For example, 0 or -3 becomes 1e-06, while 5
            // passes unchanged. The range factor is not clamped.
            power = Math.Max(1e-06, power);

            double percentFacotor = 0.5;
            DA.GetData(2, ref percentFacotor);

            
            Helper helper = new Helper();
            List<OctoSolution> olist = helper.convertFromGH_List(ghSolutions, true);

            
            // The list is passed by reference, so the helper may replace it. The output is built
            // from olist after this call for that reason.
            helper.ComputeParameterDiversityObjective(ref olist, power, percentFacotor);

            DA.SetDataList(0, helper.convertToGH_List(olist));

        }



       

        public override Guid ComponentGuid
        {
            get { return new Guid("{a268ab01-2b1f-42f8-bbc0-ecce9acd1888}"); }
        }
    }
}
