/*
 * Grasshopper component that takes a list of Octopus solutions and a single reference coordinate.
 * It first checks that all solutions share the same objective and parameter counts. It then splits
 * them with the helper into the Pareto front and the remaining solutions, normalizes the front's
 * objectives by the front's own per-objective minimum and maximum, rescales them into a domain set
 * by the reference coordinate, and hands them to HypervolumeExact. Besides the hypervolume, it
 * outputs the per-objective bounds of the front and of the whole set, and the front and non-front
 * solutions themselves.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper.Kernel;

using Rhino.Geometry;

using Grasshopper.Kernel.Types;

namespace Octopus.Explicit
{
	public class Component_HV_exact : GH_Component
	{
		public Component_HV_exact()
			: base("Hypervolume", "Hypervolume", "Calculates the Hypervolume of the ParetoFront of a multi-dimensional set of points; exact algorithm; normalizes the pareto front to objectives between 0 and 1", "Octopus", "Explicit Components")
		{
		}

		protected override Bitmap Icon
		{
			get
			{
				return Properties.Resources.Hypervolume;
			}
		}

		protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
		{
			pManager.AddParameter(new Param_OctoSolution(), "Octopus Solution", "OS", "The solutions to calculate the HV for", GH_ParamAccess.list);
			pManager.AddNumberParameter("Reference Point coordinate", "R", "The point in objective space against which the Hypervolume is calculated, given by only one coordinate which is applied to each objective dimension. The coordinate relates to the normalized pareto-front which is between 0 and 1", GH_ParamAccess.item);
		}

		protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
		{
			pManager.AddNumberParameter("HV", "HV", "The Hypervolume", GH_ParamAccess.item);
			pManager.AddIntervalParameter("pareto Bounds", "PB", "The bounds of the objectives in the pareto-front", GH_ParamAccess.list);
			pManager.AddIntervalParameter("total Bounds", "TB", "The bounds of the objectives in the entire set supplied", GH_ParamAccess.list);
			pManager.AddParameter(new Param_OctoSolution(), "Front Solutions", "F", "the pareto front", GH_ParamAccess.list);
			pManager.AddParameter(new Param_OctoSolution(), "non-Front Solutions", "N", "the solutions not part of the pareto front", GH_ParamAccess.list);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			List<GH_OctoSolution> ghInput = new List<GH_OctoSolution>();
			if (!DA.GetDataList(0, ghInput))
				return;
			if (ghInput.Count == 0)
				return;
			Helper hp = new Helper();
			List<OctoSolution> tmpPool = hp.convertFromGH_List(ghInput);

			/*
			 * Check for compliant lists
			 */
			int numOfObj = -1;
			int numOfParam = -1;
			if (!hp.checkSolutionPoolForIntegrity(tmpPool, ref numOfObj, ref numOfParam))
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solutions are not compliant, please check for the same number of parameters / objectives in all of them");
				return;
			}
			// The integrity check can pass with zero objectives, and the min/max arrays below are
			// sized by numOfObj, so the component stops here instead.
			if (numOfObj <= 0)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solutions do not have objective values");
				return;
			}

			/*
			 * PreProcess Data
			 */
			double rho = 0;
			if (!DA.GetData(1, ref rho))
				return;

			// Only values strictly between 0 and 1 are rejected; 0, 1, negative values and values
			// above 1 all continue, and the one coordinate is applied to every objective.
			if (rho > 0 && rho < 1)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Reference Point must be outside 0;1");
				return;
			}

			/*
			 * Partitioning the Solution Pool into Pareto-Front and others.
			 * Normalizing the Front, taking rho as reference for all objectives
			 */
			List<OctoSolution> paretoFront = new List<OctoSolution>();
			List<OctoSolution> nonParetoFront = new List<OctoSolution>();
			hp.PartitionIntoParetoFront(tmpPool.ToArray(), ref paretoFront, ref nonParetoFront);

			//all
			double[][] allObj = hp.getObjArrays(tmpPool);
			//pareto-front
			double[][] frontObj = hp.getObjArrays(paretoFront);
			//non-front
			double[][] nonFrontObj = hp.getObjArrays(nonParetoFront);

			//get pareto max/mins
			double[] paretoMax = new double[numOfObj];
			double[] paretoMin = new double[numOfObj];
			// paretoMax and paretoMin are preallocated with one slot per objective and filled
			// through ref; they serve both to normalize the front and as the PB output.
			hp.getMaxMinValues(ref paretoMax, ref paretoMin, frontObj);

			//get max/min values
			double[] totalMax = new double[numOfObj];
			double[] totalMin = new double[numOfObj];
			hp.getMaxMinValues(ref totalMax, ref totalMin, allObj);

			/*
			 * Calculating HV
			 */

			HypervolumeExact hv = new HypervolumeExact();
			double[][] front = hp.getNormalizedFront(frontObj, paretoMax, paretoMin);
			double start = 0;
			double end = 1;
			// For a reference above 1 the normalized front is inverted and rho is mapped onto the
			// negative side, e.g. rho = 3 becomes -(3 - 1) = -2, so both cases feed the same start
			// formula below.
			if (rho > 1)
			{
				front = hv.invertFront(front);
				rho = -(rho - 1);
			}

			// start = 1 - 1/(|rho| + 1): rho = 0 gives 0, rho = 1 or -1 gives 0.5, and rho = -2
			// (from an input of 3) gives 2/3; the farther the reference lies from the [0;1] box,
			// the closer start moves to end = 1.
			start = 1 - (1 / ((Math.Abs(rho) + 1)));
			//scale front to [start;end] to better control space for visual representation
			double[][] frontInDomain = hp.getFrontInDomain(front, start, end);
			// The point count passed is frontInDomain.Length and the dimension is numOfObj from
			// the integrity check, so every front row must hold numOfObj values.
			double hvFloat = hv.calculateHypervolume(frontInDomain, frontInDomain.Length, numOfObj);

			/*
			 * Assigning RhinoObjects
			 */
			//HV Total
			DA.SetData(0, new GH_Number(hvFloat));
			//add Bounds
			List<Interval> iv = new List<Interval>();
			// One interval per objective, in objective order, from the raw, unnormalized front
			// minimum to maximum.
			for (int i = 0; i < numOfObj; i++)
			{
				iv.Add(new Interval(paretoMin[i], paretoMax[i]));
			}
			DA.SetDataList(1, iv);

			List<Interval> iv2 = new List<Interval>();
			for (int i = 0; i < numOfObj; i++)
			{
				iv2.Add(new Interval(totalMin[i], totalMax[i]));
			}
			DA.SetDataList(2, iv2);
			// Outputs 3 and 4 return the solutions as partitioned, not the normalized arrays used
			// for the hypervolume.
			DA.SetDataList(3, hp.convertToGH_List(paretoFront));
			DA.SetDataList(4, hp.convertToGH_List(nonParetoFront));
		}

		public override Guid ComponentGuid
		{
			// Grasshopper identifies this component type by its fixed Guid in saved definitions,
			// so it must stay the same.
			get { return new Guid("{A508BC0B-85AB-46C6-9519-C737ED29EE13}"); }
		}
	}
}
