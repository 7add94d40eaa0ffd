/*
 * Grasshopper component that reads two Octopus solutions and outputs one boolean, the result of
 * Helper.ParetoDominates applied to the objective lists of A and then B. Only the objectives are
 * compared; parameters and phenotypes play no part. The order of the arguments matters, so
 * swapping the A and B wires asks the reverse question.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using Octopus.Explicit;
using Octopus.Properties;
using System.Windows;





namespace Octopus.Explicit
{
    public class Component_CheckParetoDominance : GH_Component
    {
        protected override Bitmap Icon => Resources.Pareto_Dominance;

        public Component_CheckParetoDominance()
            : base("Check Pareto Dominance", "Check Pareto Dominance",
                "Takes two individuals and returns the dominance relation, assuming a minimization problem.",
                "Octopus", "Explicit Components")
        { }
        public override GH_Exposure Exposure => GH_Exposure.primary;



        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // This is input index 0. SolveInstance reads A and B by index, so the order of these
            // two registrations must match.
            pManager.AddParameter(new Param_OctoSolution(), "SolutionA", "A", "the first solution", GH_ParamAccess.item);
            pManager.AddParameter(new Param_OctoSolution(), "SolutionB", "B", "the second solution", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_BooleanParam("DominanceRelation", "D", "Does A pareto-dominate B? Pareto Dominance means individual A is as least as good in all objectives as is B, and is better in at least one objective.");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_OctoSolution solutionA = new GH_OctoSolution();
            DA.GetData(0, ref solutionA);
            // If no solution comes through, the method returns without setting output D.
            if (solutionA  == null)
                return;


            GH_OctoSolution solutionB = new GH_OctoSolution();
            DA.GetData(1, ref solutionB);
            if (solutionB == null)
                return;



            Helper h = new Helper();
            
            // A's objectives go first, so the output answers whether A dominates B, not the other
            // way round.
            DA.SetData(0,  h.ParetoDominates(solutionA.Value.Objectives, solutionB.Value.Objectives ));

        }

        public override Guid ComponentGuid
        {
            // Grasshopper uses this fixed id to find the component in saved definitions. Changing
            // it breaks existing files.
            get { return new Guid("{e1402750-533d-4bd8-a4f2-68e5b3b55f49}"); }
        }
    }
}
