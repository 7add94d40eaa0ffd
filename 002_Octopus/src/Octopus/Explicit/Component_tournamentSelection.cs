/*
 * Grasshopper component that picks a given number of winners from a list of Octopus solutions by
 * repeated tournaments. It uses the helper's Pareto tournament for multi-objective pools and its
 * single-objective variant otherwise. Each winner is drawn independently with one seeded Random,
 * and the component outputs both the winning solutions and their indices in the list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino.Geometry;

namespace Octopus.Explicit
{
	public class Component_tournamentSelection : GH_Component
	{

		public Component_tournamentSelection()
			: base("Tournament Selection", "TS", "Tournament Selection for single or multi objective solutions, assuming a minimization problem.", "Octopus", "Explicit Components")
		{
		}

		protected override Bitmap Icon
		{
			get
			{
				return Properties.Resources.TournamentSelection;
			}
		}

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddParameter(new Param_OctoSolution(), "Octopus Solutions", "OS", "List of solutions to select from", GH_ParamAccess.list);
			pManager.AddIntegerParameter("Rounds", "R", "How many rounds will the tournament have?", GH_ParamAccess.item, 2);
			pManager.AddIntegerParameter("Number", "N", "How many winners should be produced?", GH_ParamAccess.item, 1);
			pManager.AddIntegerParameter("Seed", "S", "Seed for random number generation as the basis for the tournament selection", GH_ParamAccess.item, 3008);

			pManager[1].Optional = true;
			// Rounds and seed are optional and fall back to 2 and 3008; Number is left required.
			pManager[3].Optional = true;
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.RegisterParam(new Param_OctoSolution(), "Winners", "W", "The elite solution objects");
			pManager.Register_IntegerParam("Indices of winners", "i", "The indices of the winners in the original list");
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			List<GH_OctoSolution> ghInput = new List<GH_OctoSolution>();
			DA.GetDataList(0, ghInput);
			if (ghInput.Count == 0)
				return;
			int rounds = 0;
			DA.GetData(1, ref rounds);
			int number = 0;
			DA.GetData(2, ref number);
			int seed = 3008;
			DA.GetData(3, ref seed);

			Helper hp = new Helper();
			List<OctoSolution> tmpPool = new List<OctoSolution>(hp.convertFromGH_List(ghInput));
			List<OctoSolution> rSolPool = new List<OctoSolution>();
			List<int> rSolPool_ind = new List<int>();

			Random random = new Random(seed);

			// Checking all counts first lets the first solution's objective count stand for the
			// whole pool when choosing the branch below.
			if (!hp.hasPoolSameNumberOfObjectives(tmpPool))
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solutions do not all have the same number of objectives");
				return;
			}

			// More than one objective uses the Pareto tournament; exactly one, or none, uses the
			// single-objective version.
			if (tmpPool[0].Objectives.Count > 1)
			{
				// Winners are not removed from tmpPool between draws, so an index can repeat, and
				// a Number of 0 or less leaves both outputs empty.
				for (int i = 0; i < number; i++)
				{
					rSolPool_ind.Add(hp.ParetoTournamentSelection(tmpPool, rounds, random));
				}
			}
			else
			{
				for (int i = 0; i < number; i++)
				{
					rSolPool_ind.Add(hp.ParetoTournamentSelectionSingleObj(tmpPool, rounds, random));
				}
			}


			foreach (int i in rSolPool_ind)
			{
				// Winners are taken from tmpPool by index and are not deep-copied here.
				rSolPool.Add(tmpPool[i]);
			}
			DA.SetDataList(0, hp.convertToGH_List(rSolPool));
			DA.SetDataList(1, rSolPool_ind);
		}

		public override Guid ComponentGuid
		{
			get { return new Guid("{c32e8c25-29e7-4d9d-a44d-0809c3274242}"); }
		}
	}
}
