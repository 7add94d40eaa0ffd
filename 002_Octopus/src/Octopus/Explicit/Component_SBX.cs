/*
 * Grasshopper component that makes two child solutions by passing DeepCopy results of two parents
 * to the helper's SimulatedBinaryCrossover with a seeded random generator. Before crossover it
 * reports an error if any parameter of either parent lies outside 0 to 1, but it still carries on.
 * The children's objectives are then emptied, so the outputs hold the crossed parameters and
 * whatever else the copies keep.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;

namespace Octopus.Explicit
{
    public class Component_SBX : GH_Component
    {
        public Component_SBX()
            : base("Crossover", "Simulated Binary Crossover", "Takes two individuals and exchanges parameters between them - after 'SBX - Simulated Binary Crossover'", "Octopus", "Explicit Components")
        {
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Octopus.Properties.Resources.crossover; }
        }
        
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_OctoSolution(), "Parent A", "A", "the first parent", GH_ParamAccess.item);
            pManager.AddParameter(new Param_OctoSolution(), "Parent B", "B", "the second parent", GH_ParamAccess.item);
            // Extent defaults to 3; it is clamped to zero or more and passed to the helper as its
            // fourth argument.
            pManager.AddNumberParameter("Extent", "E", "The higher the value, the closer the children will be to the parent solutions.", GH_ParamAccess.item, 3);
            // Seed defaults to 3008; System.Random built with a fixed seed draws a fixed sequence,
            // so the generator handed to the helper repeats for the same seed.
            pManager.AddIntegerParameter("Seed", "S", "Seed for random number generation", GH_ParamAccess.item, 3008);
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_OctoSolution(), "The first child Octopus solution", "A1", "The first child Octopus solution");
            pManager.RegisterParam(new Param_OctoSolution(), "The second child Octopus solution", "B1", "The second child Octopus solution");
        }
        
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_OctoSolution A = new GH_OctoSolution();
            DA.GetData(0, ref A);
            if (A == null)
                return;

            GH_OctoSolution B = new GH_OctoSolution();
            DA.GetData(1, ref B);
            if (B == null)
                return;

            double extent = 0;
            DA.GetData(2, ref extent);
            // Negative extents become 0.
            extent = Math.Max(0, extent);
            
            int x = 3008;
            DA.GetData(3, ref x);
            Random r = new Random(x);

            Helper HLP = new Helper();

            List<double> a = new List<double>();
            a.AddRange(A.Value.getParameterList());
            a.AddRange(B.Value.getParameterList());

            // Sorting the combined parameters of both parents puts the overall minimum first and
            // the maximum last; for example A=[0.2,1.3] and B=[0.5] sort to [0.2,0.5,1.3], giving
            // high 1.3, which triggers the error.
            a.Sort();
            double high = a[a.Count - 1];
            double low = a[0];

            if (high > 1 || low < 0)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Parameter values are >1 or <0. Crossover works best within these bounds, it is adviced to keep the parameters within this range.");

            // Crossover changes a1 and b1 through ref; A.Value and B.Value are never passed to it.
            OctoSolution a1 = A.Value.DeepCopy();
            OctoSolution b1 = B.Value.DeepCopy();
            HLP.SimulatedBinaryCrossover(r, ref a1, ref b1, extent, 0.5);

            // Clearing leaves the children with no objective values carried over from their
            // parents.
            a1.Objectives.Clear();
            b1.Objectives.Clear();
            
            DA.SetData(0, new GH_OctoSolution(a1));
            DA.SetData(1, new GH_OctoSolution(b1));
        }

        public override Guid ComponentGuid
        {
            get { return new System.Guid("{be37c21a-20ab-40a8-80d1-5d5df2c74cf7}"); }
        }
    }
}
