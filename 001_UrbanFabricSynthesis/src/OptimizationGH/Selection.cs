using System;
using System.Collections.Generic;
using System.Linq;
using PisaSelectors;

namespace OptimizationGH
{
    /// <summary>Starts and ends the selector programs.</summary>
    public static class PisaWrapper
    {
        static readonly List<PisaSelector> running = new List<PisaSelector>();

        public static PisaSelector Start(string name, int archiveSize, int dimension)
        {
            var selector = new PisaSelector(name, archiveSize, dimension);
            lock (running) running.Add(selector);
            return selector;
        }

        public static void TerminateAll()
        {
            lock (running)
            {
                foreach (var s in running) s.Terminate();
                running.Clear();
            }
        }
    }

    /// <summary>
    /// A run of a multi-objective selector: each round the chromosomes given (with their fitness) join the archive of
    /// the last round and the selector keeps an archive of the pool size; the selected population is that archive.
    /// After the given number of generations the selector ends and the archive stays as it is.
    /// </summary>
    public class Selection
    {
        readonly int poolSize, generations, dimension;
        int generation;

        public Selection(int poolSize, int generations, int dimension, string algorithmName)
        {
            this.poolSize = poolSize;
            this.generations = generations;
            this.dimension = dimension;
            Sel = PisaWrapper.Start(algorithmName, poolSize, dimension);
        }

        public PisaSelector Sel { get; }
        public List<IMultiChromosome> SelectedPopulation { get; private set; } = new List<IMultiChromosome>();
        public List<IMultiChromosome> ArchivePopulation { get; private set; } = new List<IMultiChromosome>();
        /// <summary>For each objective, the archived chromosome with the least value.</summary>
        public List<IMultiChromosome> Extremes { get; private set; } = new List<IMultiChromosome>();
        /// <summary>The chromosomes of all rounds that no other one dominates.</summary>
        public List<IMultiChromosome> NonDominatedSet { get; private set; } = new List<IMultiChromosome>();
        public List<IMultiChromosome> AllChromosomes { get; } = new List<IMultiChromosome>();
        public List<IMultiChromosome> AllArchives { get; } = new List<IMultiChromosome>();

        public void RunSelection(List<IMultiChromosome> chromosomes)
        {
            var fresh = chromosomes.Where(c => c.FitnessValues != null && c.FitnessValues.Length >= dimension).ToList();
            AllChromosomes.AddRange(fresh.Where(c => !AllChromosomes.Contains(c)));
            if (Sel.Running && generation < generations)
            {
                var candidates = ArchivePopulation.Concat(fresh.Where(c => !ArchivePopulation.Contains(c))).ToList();
                var kept = Sel.Select(candidates.Select(c => c.FitnessValues).ToList());
                ArchivePopulation = kept.Select(i => candidates[i]).ToList();
                AllArchives.AddRange(ArchivePopulation);
                generation++;
                if (generation >= generations) Sel.Terminate();
            }
            SelectedPopulation = ArchivePopulation.ToList();
            Extremes = Enumerable.Range(0, dimension)
                .Select(d => ArchivePopulation.OrderBy(c => c.FitnessValues[d]).FirstOrDefault())
                .Where(c => c != null).Distinct().ToList();
            NonDominatedSet = Offsprings.NonDominated(AllChromosomes);
        }
    }
}
