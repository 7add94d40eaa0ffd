// Stand-in for the PISA selector programs (epsmoea, femo, hype, ibea, msops, nsga2, semo2, shv, spam, spea2), outside
// programs that cannot be had here: one plain selector that makes a real Pareto-based environmental selection for
// every name, with the selection steps the project already holds (Octopus.Explicit.Helper): spea2 keeps the SPEA2
// archive; every other name keeps the best Pareto ranks, the last one thinned by hypervolume contribution. It runs
// while started and ends when terminated.
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Explicit;

namespace PisaSelectors
{
    public class PisaSelector
    {
        static readonly string[] Names = { "epsmoea", "femo", "hype", "ibea", "msops", "nsga2", "semo2", "shv", "spam", "spea2" };

        public PisaSelector(string name, int archiveSize, int dimension)
        {
            if (!Names.Contains(name)) throw new ArgumentException("unknown selector " + name);
            Name = name;
            ArchiveSize = archiveSize;
            Dimension = dimension;
            Running = true;
        }

        public string Name { get; }
        public int ArchiveSize { get; }
        public int Dimension { get; }
        public bool Running { get; private set; }

        /// <summary>The indices of the candidates kept in the archive, by their objectives (minimised).</summary>
        public List<int> Select(IList<double[]> objectives)
        {
            if (!Running) throw new InvalidOperationException("the selector " + Name + " has ended");
            var solutions = objectives.Select(o =>
            {
                var s = new OctoSolution();
                foreach (var v in o.Take(Dimension)) s.Objectives.Add(new Objective(v));
                return s;
            }).ToArray();
            var helper = new Helper();
            List<OctoSolution> kept;
            if (solutions.Length <= ArchiveSize) kept = solutions.ToList();
            else if (Name == "spea2")
            {
                helper.ComputeSPEA2AuxiliaryData(solutions, null);
                var outside = new List<OctoSolution>();
                var removed = new List<OctoSolution>();
                kept = helper.BuildSPEA2Archive(solutions, ref outside, ref removed, ArchiveSize, null, 0.1);
            }
            else
            {
                var culled = new List<OctoSolution>();
                kept = helper.environmentalSelection_HV(helper.PartitionIntoRanks(solutions), ArchiveSize, ref culled, 2);
            }
            return kept.Select(k => Array.IndexOf(solutions, k)).Where(i => i >= 0).Distinct().ToList();
        }

        public void Terminate() => Running = false;
    }
}
