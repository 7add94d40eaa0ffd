/*
 * Grasshopper component that applies polynomial mutation, through the helper, to a deep copy of
 * each input Octopus solution and outputs the mutated copies in input order. All parameter values
 * of all solutions are pooled to derive lower and upper mutation bounds. These are [0;1] when
 * every value lies inside it, and otherwise a widened range estimated from the data. Probability
 * and rate are clamped to [0;1], and one seeded Random is shared across all solutions, so the same
 * seed and input order reproduce the same result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using HelixToolkit.Wpf;

using Rhino.Geometry;


namespace Octopus.Explicit
{
    public class Component_Mutate : GH_Component
    {

        public Component_Mutate() : base("Mutate", "Mutate an Octopus Solution", "Mutate a solution's parameter values. It is recommended to work with parameters between 0 and 1. Although the mutation-algorithm can handle values outside this domain, the approach to scaling the mutation is experimental and not according to literature.", "Octopus", "Explicit Components")
        {

        }

        protected override Bitmap Icon
        {
            get { return Properties.Resources.mutate; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_OctoSolution(), "Octopus Solution", "OS", "The Octopus Solution to mutate", GH_ParamAccess.list);
            pManager.AddNumberParameter("Mutation Probability", "P", "The mutation probability defines how many parameters are changed in average.", GH_ParamAccess.item, 0.1);
            pManager.AddNumberParameter("Mutation Rate", "R", "The mutation rate defines to which extent the mutation changes a parameter", GH_ParamAccess.item, 0.1);
            // The three optional inputs fall back to these registered defaults (0.1, 0.1, 3008)
            // when unconnected.
            pManager.AddIntegerParameter("Seed", "S", "Seed for random number generation as the basis for the mutation", GH_ParamAccess.item, 3008);

            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_OctoSolution(), "The mutated Octopus Solution", "OS", "The mutated Octopus Solution");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_OctoSolution> ghPool = new List<GH_OctoSolution>();
            DA.GetDataList(0, ghPool);
            if (ghPool == null || ghPool.Count == 0)
                return;
            double mutationProbability = 0;
            DA.GetData(1, ref mutationProbability);
            double eta = 0;
            DA.GetData(2, ref eta);
            int seed = 3008;
            DA.GetData(3, ref seed);

            Random random = new Random(seed);

            Helper hp = new Helper();
            List<OctoSolution> tmpPool = hp.convertFromGH_List(ghPool);
            List<GH_OctoSolution> ghm = new List<GH_OctoSolution>();

            List<double> pValues = new List<double>();
            // Flattens every parameter of every solution into one list, so that after sorting the
            // first and last entries are the global minimum and maximum of the whole pool.
            foreach (double[] arr in hp.getParamArrays(tmpPool))
            {
                pValues.AddRange(arr);
            }
            pValues.Sort();
            double upper = pValues[pValues.Count - 1];
            double lower = pValues[0];
            // Widening only happens when some value leaves [0;1]. Example: values from 0.2 to 3
            // give range 2.8 + 0.3 + 0.02 = 3.12, so upper = 3 + 6.24 = 9.24 and lower = 0.2 -
            // 6.24 = -6.04.
            if (upper > 1 || lower < 0)
            {
                double range = upper - lower;
                range += upper / 10;
                range += Math.Abs(lower / 10);
                upper += 2 * (range);
                lower -= 2 * (range);

                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Parameter values are >1 or <0. Mutation works best within these bounds, it is adviced to keep the parameters within this range. \n\n For the mutation of the current parameter values outside of [0;1], the following bounds have been estimated:" + "\n" + "" + lower + " to " + upper + "" + "\n" + "\n" + " If you want the bounds to be limited smaller, you have to do it manually.");
            }

            //never smaller than 1 or greater than 0 if no value outside outside of 1;0
            upper = Math.Max(upper, 1);
            lower = Math.Min(lower, 0);

            foreach (GH_OctoSolution ghi in ghPool)
            {
                // The check sits inside the loop, but the value is clamped on the first pass, so
                // the remark appears at most once and every solution uses the clamped value, e.g.
                // 1.5 becomes 1 and -0.2 becomes 0.
                if (mutationProbability > 1 || mutationProbability < 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Mutation probability must be between 0 and 1!");
                    mutationProbability = Math.Max(0, Math.Min(1, mutationProbability)); // clamp value
                }
                if (eta > 1 || eta < 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Mutation rate must be between 0 and 1!");
                    eta = Math.Max(0, Math.Min(1, eta)); // clamp value
                }
                // Mutate
                OctoSolution i = ghi.Value.DeepCopy();
                // random advances with each call, so a solution's mutation depends on its position
                // in the list as well as on the seed; lower and upper are the bounds computed
                // above.
                hp.PolynomialMutate(random, ref i, eta,  mutationProbability, true, true, lower, upper);
                ghm.Add(new GH_OctoSolution(i));

            }
            DA.SetDataList(0, ghm);
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.secondary;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{55c29762-25cb-403e-9268-98b67699b31b}"); }
        }
    }
}
