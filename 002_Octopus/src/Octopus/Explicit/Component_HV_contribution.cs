/*
 * Grasshopper component that estimates the hypervolume contribution of each point on the first
 * front of a solution list. It checks that all solutions share the same parameter and objective
 * counts, then splits them into front and rest. It normalises the front against the front's own
 * objective bounds and passes the normalised points, with a uniform reference point, to
 * LHCApprox.calcLC. The five outputs are the contributions, the per-objective bounds of the front
 * and of the whole list, and the two solution subsets.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using approx;

namespace Octopus.Explicit
{
    public class Component_HV_contribution : GH_Component
    {

        public Component_HV_contribution()
            : base("Hypervolume Contributions", "HV+", "Calculates the Hypervolume contributions of a multi-dimensional set of points in relation to a reference point", "Octopus", "Explicit Components")
        {
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Octopus.Properties.Resources.HVContribution; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_OctoSolution(), "Octopus Solution", "OS", "The solutions to calculate the HV for", GH_ParamAccess.list);
            pManager.AddNumberParameter("Reference Point coordinate", "R", "The point in objective space against which the Hypervolume is calculated, given by only one coordinate which is applied to each objective dimension. The coordinate relates to the normalized pareto-front which is between 0 and 1", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("HV+", "HV+", "The Hypervolume Contribution of the solutions in the pareto front", GH_ParamAccess.list);
            pManager.AddIntervalParameter("pareto Bounds", "PB", "The bounds of the objectives in the pareto-front", GH_ParamAccess.list);
            pManager.AddIntervalParameter("total Bounds", "TB", "The bounds of the objectives in the entire set supplied", GH_ParamAccess.list);

            pManager.AddParameter(new Param_OctoSolution(), "Front Solutions", "F", "the pareto front", GH_ParamAccess.list);
            pManager.AddParameter(new Param_OctoSolution(), "non-Front Solutions", "N", "the solutions not part of the pareto front", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_OctoSolution> gh_pool = new List<GH_OctoSolution>();
            // A failed GetDataList also ends the run here, not only an empty list.
            if (!DA.GetDataList(0, gh_pool)) return;
            if (gh_pool.Count == 0)
                return;
            

            Helper HLP = new Helper();
            
            List<OctoSolution> pool = HLP.convertFromGH_List(gh_pool, false);

            // -1 marks both counts as unset until checkSolutionPoolForIntegrity fills them through
            // ref.
            int nParams = -1, nObjectives = -1;
            if (!HLP.checkSolutionPoolForIntegrity(pool, ref nObjectives, ref nParams))
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Solutions are not compliant, please check for the same number of parameters / objectives in all of them");
                return;
            }
            if (nObjectives <= 0)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Solutions do not have objective values");
                return;
            }


            double refPt = 0;
            if (!DA.GetData(1, ref refPt)) return;
            // Only values strictly between 0 and 1 are rejected; 0, 1, values above 1 and negative
            // values all pass, and a negative value selects the inverted branch further down.
            if (refPt > 0 && refPt < 1)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Reference Point must be outside 0;1");
                return;
            }

            List<OctoSolution> paretoFront = new List<OctoSolution>();
            List<OctoSolution> rest = new List<OctoSolution>();
            HLP.PartitionIntoParetoFront(pool.ToArray(), ref paretoFront, ref rest);


            // A holds every solution, F the front and R the rest, each as a jagged array of
            // objective values.
            double[][] A = HLP.getObjArrays(pool);
            double[][] F = HLP.getObjArrays(paretoFront);
            double[][] R = HLP.getObjArrays(rest);

            double[] mx = new double[nObjectives], mn = new double[nObjectives];
            // The bounds of the front alone drive normalisation; the bounds of the whole set in
            // mx1 and mn1 are only reported on output TB.
            HLP.getMaxMinValues(ref mx, ref mn, F);

            double[] mx1 = new double[nObjectives], mn1 = new double[nObjectives];
            HLP.getMaxMinValues(ref mx1, ref mn1, A);

            HypervolumeExact HVX = new HypervolumeExact();
            double[][] P = HLP.getNormalizedFront(F, mx, mn);

            // For a negative reference the normalised front goes through invertFront and the
            // coordinate becomes 1 - refPt, so -0.5 turns into 1.5, above the unit range.
            if (refPt < 0)
            {
                P = HVX.invertFront(P);
                refPt = -(refPt - 1);
            }

            // The single scalar is repeated on every axis, so with 3 objectives and refPt 1.5 the
            // reference point is (1.5, 1.5, 1.5).
            double[] R_x = new double[nObjectives];
            for (int i = 0; i < nObjectives; ++i)
                R_x[i] = refPt;

            List<approx.Point> HV_points = new List<approx.Point>();
            try
            {
                // The approximator's numeric settings are fixed here and cannot be set from the
                // component inputs.
                LHCApprox HVX_FPRAS = new LHCApprox(0.1, 0.775, 0.2, long.MaxValue, 0.25);
                // Contributions are collected into HV_points.
                HVX_FPRAS.calcLC(P, R_x, nObjectives, 0.01, .0001, ref HV_points);
            }
            catch (Exception e)
            {
                // An exception is printed in detail to the Rhino command line and shown as a
                // warning; in that case no outputs are set.
                Rhino.RhinoApp.WriteLine("Error in HV Contribution approximation: " + e.Message);
                Rhino.RhinoApp.WriteLine("StackTrace: " + e.StackTrace);
                Rhino.RhinoApp.WriteLine("InnerException: " + e.InnerException);
                Rhino.RhinoApp.WriteLine("Source: " + e.Source);
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, e.Message);
                return;
            }

            List<double> contributions = new List<double>();
            // There is one contribution for each point that calcLC put into HV_points, in the
            // order it put them there.
            for (int i = 0; i < HV_points.Count; ++i)
                contributions.Add(HV_points[i].approximatedContribution);

            DA.SetDataList(0, contributions);

            List<Interval> paretoBounds = new List<Interval>();
            // Each interval runs from the minimum to the maximum of one objective, in objective
            // order.
            for (int i = 0; i < nObjectives; ++i)
                paretoBounds.Add(new Interval(mn[i], mx[i]));

            DA.SetDataList(1, paretoBounds);

            List<Interval> totalBounds = new List<Interval>();
            for (int i = 0; i < nObjectives; ++i)
                totalBounds.Add(new Interval(mn1[i], mx1[i]));

            DA.SetDataList(2, totalBounds);
            DA.SetDataList(3, HLP.convertToGH_List(paretoFront));
            DA.SetDataList(4, HLP.convertToGH_List(rest));
        }

        public override Guid ComponentGuid
        {
            get { return new System.Guid("{2f69afe5-3206-4f59-a862-f6e770be27e6}"); }
        }
    }
}
