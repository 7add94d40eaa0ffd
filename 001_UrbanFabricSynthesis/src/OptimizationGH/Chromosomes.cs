using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using OpenTK;
using QuickGraph;
using Rhino.Geometry;

namespace OptimizationGH
{
    /// <summary>A chromosome with several fitness values (objectives, minimised).</summary>
    public interface IMultiChromosome
    {
        double[] FitnessValues { get; set; }
        GH_Structure<GH_Curve> MapToPhenotype();
        IMultiChromosome Clone();
        /// <summary>A child of this chromosome and another, with genes taken from either.</summary>
        IMultiChromosome Crossover(IMultiChromosome pair, Random random);
        /// <summary>Changes each gene with probability mutationRate by up to changeRate of its value.</summary>
        void Mutate(double mutationRate, double changeRate, Random random);
        int Age { get; set; }
    }

    /// <summary>What every chromosome holds: fitness values, an id (new at each generation of its phenotype), and its age
    /// in generations.</summary>
    public abstract class ChromosomeBaseMulti : IMultiChromosome
    {
        static int lastId;

        public double[] FitnessValues { get; set; }
        public int ChromoID { get; protected set; } = -1;
        /// <summary>The last id given to any chromosome.</summary>
        public int LastID => lastId;
        public int Age { get; set; }

        protected static int NextId() => ++lastId;

        /// <summary>Builds the phenotype from the genes; seed -1 keeps the chromosome's own seed.</summary>
        public abstract void Generate(int seed);
        public abstract IMultiChromosome Clone();
        public abstract GH_Structure<GH_Curve> MapToPhenotype();
        public abstract IMultiChromosome Crossover(IMultiChromosome pair, Random random);
        public abstract void Mutate(double mutationRate, double changeRate, Random random);
    }

    /// <summary>The genes of a street network are its growth settings and its seed; its phenotype is the grown network.</summary>
    public partial class ChromosomeNetworkMulti : ChromosomeBaseMulti
    {
        public override void Generate(int seed)
        {
            if (seed != -1) Seed = seed;
            else if (Seed == -1) Seed = new Random().Next();
            Network = CreateStreetNetwork();
            ChromoID = NextId();
            Id = ChromoID;
            FitnessValues = null;
        }

        public override IMultiChromosome Clone()
        {
            var copy = (ChromosomeNetworkMulti)MemberwiseClone();
            copy.FitnessValues = FitnessValues == null ? null : (double[])FitnessValues.Clone();
            return copy;
        }

        /// <summary>The streets as line curves in one branch.</summary>
        public override GH_Structure<GH_Curve> MapToPhenotype()
        {
            var tree = new GH_Structure<GH_Curve>();
            tree.EnsurePath(new GH_Path(0));
            if (Network != null)
                foreach (var e in Network.Edges)
                    tree.Append(new GH_Curve(new LineCurve(new Point3d(e.Source.X, e.Source.Y, 0), new Point3d(e.Target.X, e.Target.Y, 0))), new GH_Path(0));
            return tree;
        }

        public override IMultiChromosome Crossover(IMultiChromosome pair, Random random)
        {
            var other = (ChromosomeNetworkMulti)pair;
            var child = (ChromosomeNetworkMulti)Clone();
            if (random.NextDouble() < 0.5) child.MinLength = other.MinLength;
            if (random.NextDouble() < 0.5) child.MaxLength = other.MaxLength;
            if (random.NextDouble() < 0.5) child.MinDistance = other.MinDistance;
            if (random.NextDouble() < 0.5) child.AngleRange = other.AngleRange;
            if (random.NextDouble() < 0.5) child.MaxArms = other.MaxArms;
            if (random.NextDouble() < 0.5) child.TreeDepth = other.TreeDepth;
            if (random.NextDouble() < 0.5) child.NrArmsProbab = other.NrArmsProbab;
            if (random.NextDouble() < 0.5) child.Seed = other.Seed;
            child.MaxLength = Math.Max(child.MaxLength, child.MinLength);
            return child;
        }

        public override void Mutate(double mutationRate, double changeRate, Random random)
        {
            int Change(int v) => random.NextDouble() < mutationRate ? Math.Max(1, (int)Math.Round(v * (1 + (random.NextDouble() * 2 - 1) * changeRate))) : v;
            MinLength = Change(MinLength);
            MaxLength = Math.Max(MinLength, Change(MaxLength));
            MinDistance = Change(MinDistance);
            AngleRange = Change(AngleRange);
            MaxArms = Change(MaxArms);
            TreeDepth = Change(TreeDepth);
            if (random.NextDouble() < mutationRate)
                NrArmsProbab = (float)Math.Max(0, Math.Min(1, NrArmsProbab * (1 + (random.NextDouble() * 2 - 1) * changeRate)));
            if (random.NextDouble() < mutationRate) Seed = random.Next();
        }

        public override string ToString() =>
            $"Street network chromosome {ChromoID} (age {Age}, {Network?.EdgeCount ?? 0} streets" +
            (FitnessValues == null ? ")" : ", fitness " + string.Join("; ", FitnessValues) + ")");
    }

    /// <summary>
    /// One generation of offspring: with elitism the parents that no other parent dominates survive (one generation
    /// older); the rest of the population size is filled with children of two random parents (crossed with the
    /// crossover rate, else a copy of the first), mutated with the mutation and change rates, and generated anew.
    /// </summary>
    public class Offsprings
    {
        readonly List<IMultiChromosome> parents;
        readonly int populationSize;
        readonly double crossoverRate, mutationRate, changeRate;
        readonly bool elitism;
        readonly Random random = new Random();

        public Offsprings(List<IMultiChromosome> parents, int populationSize, double crossoverRate, double mutationRate, double changeRate, bool elitism)
        {
            this.parents = parents;
            this.populationSize = populationSize;
            this.crossoverRate = crossoverRate;
            this.mutationRate = mutationRate;
            this.changeRate = changeRate;
            this.elitism = elitism;
        }

        public List<IMultiChromosome> OffspringPopulation { get; } = new List<IMultiChromosome>();

        public void RunEpoch()
        {
            OffspringPopulation.Clear();
            if (parents.Count == 0) return;
            if (elitism)
                foreach (var elite in NonDominated(parents).Take(populationSize))
                {
                    var survivor = elite.Clone();
                    survivor.Age = elite.Age + 1;
                    OffspringPopulation.Add(survivor);
                }
            while (OffspringPopulation.Count < populationSize)
            {
                var a = parents[random.Next(parents.Count)];
                var b = parents[random.Next(parents.Count)];
                var child = random.NextDouble() < crossoverRate ? a.Crossover(b, random) : a.Clone();
                child.Mutate(mutationRate, changeRate, random);
                child.Age = 0;
                if (child is ChromosomeBaseMulti generated) generated.Generate(-1);
                OffspringPopulation.Add(child);
            }
        }

        /// <summary>The chromosomes with fitness that no other one dominates (all of them when none has fitness).</summary>
        public static List<IMultiChromosome> NonDominated(List<IMultiChromosome> pool)
        {
            var evaluated = pool.Where(c => c.FitnessValues != null && c.FitnessValues.Length > 0).ToList();
            if (evaluated.Count == 0) return pool.ToList();
            return evaluated.Where(c => !evaluated.Any(o => Dominates(o.FitnessValues, c.FitnessValues))).ToList();
        }

        public static bool Dominates(double[] a, double[] b) =>
            a.Length == b.Length && a.Zip(b, (x, y) => x <= y).All(v => v) && a.Zip(b, (x, y) => x < y).Any(v => v);
    }
}
