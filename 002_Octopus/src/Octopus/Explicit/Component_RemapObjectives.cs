/*
 * Grasshopper component that rescales the objective values of every input solution into a target
 * interval. After the same integrity check as the hypervolume component, it splits the pool into
 * the Pareto front and the rest and collects per-objective minima and maxima of both. It
 * normalizes all solutions' objectives using either the whole pool's bounds or the front's bounds,
 * then maps the result into the target domain. It outputs deep copies carrying the remapped values
 * plus both sets of bounds, with the total bounds first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;

using Rhino.Geometry;

namespace Octopus.Explicit
{

	public class Component_RemapObjectives : GH_Component
	{
		public Component_RemapObjectives()
			: base("Remap Objectives", "Remap Objectives", "Remaps the objective values of a set of solutions, assuming a minimization problem when taking the pareto fron as a start domain.", "Octopus", "Explicit Components")
		{
		}

		protected override Bitmap Icon
		{
			get
			{
				return Properties.Resources._160107__41;
			}
		}

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddParameter(new Param_OctoSolution(), "Octopus Solution", "OS", "The solutions to remap", GH_ParamAccess.list);
			// Any value other than 0 selects the whole pool's bounds; only 0 selects the front's.
			pManager.AddIntegerParameter("S", "S", "Source domain - 0 for Pareto Front, 1 for all solutions", GH_ParamAccess.item, 1);
			pManager.AddIntervalParameter("Target Domain", "T", "Target domain to scale to", GH_ParamAccess.item, new Interval(0, 1));
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.RegisterParam(new Param_OctoSolution(), "OS", "OS", "The solutions with remapped objective values");
			pManager.AddIntervalParameter("total Bounds", "tB", "The bounds of the objectives of all solutions", GH_ParamAccess.list);
			pManager.AddIntervalParameter("pareto Bounds", "pB", "The bounds of the objectives of solutions in the pareto front", GH_ParamAccess.list);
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

			/*
			 * PreProcess Data
			 */
			int lockOut = 0;
			if (!DA.GetData(1, ref lockOut))
				return;
			GH_Interval domainInt = null;
			if (!DA.GetData(2, ref domainInt))
				return;
			// Value[0] and Value[1] are the interval's start and end as given, so a reversed
			// target such as 1 to 0 is passed on unchanged.
			double beginDomain = domainInt.Value[0];
			double endDomain = domainInt.Value[1];

			List<OctoSolution> paretoFront = new List<OctoSolution>();
			List<OctoSolution> nonParetoFront = new List<OctoSolution>();
			hp.PartitionIntoParetoFront(tmpPool.ToArray(), ref paretoFront, ref nonParetoFront);

			//all
			double[][] all = hp.getObjArrays(tmpPool);
			//pareto-front
			double[][] front = hp.getObjArrays(paretoFront);

			//get max/min values
			double[] totalMax = new double[numOfObj];
			double[] totalMin = new double[numOfObj];
			double[] paretoMax = new double[numOfObj];
			double[] paretoMin = new double[numOfObj];

			hp.getMaxMinValues(ref totalMax, ref totalMin, all);
			hp.getMaxMinValues(ref paretoMax, ref paretoMin, front);

			double[][] normedFrontAll = new double[tmpPool.Count][];

			// Every solution, in the front or not, is normalized, and the switch only decides
			// which bounds set the scale; the other pair is still computed for the outputs.
			if (lockOut != 0)
			{
				normedFrontAll = hp.getNormalizedFront(all, totalMax, totalMin);
			}
			else
			{
				normedFrontAll = hp.getNormalizedFront(all, paretoMax, paretoMin);
			}

			double[][] toDomain = hp.getFrontInDomain(normedFrontAll, beginDomain, endDomain);
			List<OctoSolution> rSolPool = new List<OctoSolution>();
			for (int i = 0; i < tmpPool.Count; i++)
			{
				OctoSolution tmpOS = tmpPool[i].DeepCopy();
				for (int j = 0; j < toDomain[i].Length; j++)
				{
					tmpOS.Objectives[j].value = toDomain[i][j];
				}
				rSolPool.Add(tmpOS);
			}
			DA.SetDataList(0, hp.convertToGH_List(rSolPool));
			//BOUNDS

			List<Interval> iv = new List<Interval>();
			for (int i = 0; i < numOfObj; i++)
			{
				iv.Add(new Interval(totalMin[i], totalMax[i]));
			}

			List<Interval> iv2 = new List<Interval>();
			for (int i = 0; i < numOfObj; i++)
			{
				iv2.Add(new Interval(paretoMin[i], paretoMax[i]));
			}


			// The order is the reverse of the hypervolume component: total bounds go to output 1
			// and front bounds to output 2.
			DA.SetDataList(1, iv);
			DA.SetDataList(2, iv2);
		}

		public override Guid ComponentGuid
		{
			get { return new Guid("{ACB33FBE-8B7D-43DF-8988-D94AAD0588D9}"); }
		}
	}

}
