// Replacement for SharpNeatLib (not served): parameters, ids, genomes in a population and the evolution algorithm, as
// far as the network components call them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SharpNeatLib.Evolution
{
    public enum ConnectionPerturbationType { JigglyEvenly, JigglyNormalDist, Reset }
    public enum ConnectionSelectionType { ProportionalSelection, FixedQuantity }

    /// <summary>One way of changing connection weights, chosen with probability ActivationProportion: perturb (by up to
    /// PerturbationFactor, evenly, or normally with Sigma) or reset, either a Proportion of the connections or a fixed
    /// Quantity of them.</summary>
    [Serializable]
    public class ConnectionMutationParameterGroup
    {
        public double ActivationProportion;
        public ConnectionPerturbationType PerturbationType;
        public ConnectionSelectionType SelectionType;
        public double Proportion;
        public int Quantity;
        public double PerturbationFactor;
        public double Sigma;

        public ConnectionMutationParameterGroup(double activationProportion, ConnectionPerturbationType perturbationType,
            ConnectionSelectionType selectionType, double proportion, int quantity, double perturbationFactor, double sigma)
        {
            ActivationProportion = activationProportion;
            PerturbationType = perturbationType;
            SelectionType = selectionType;
            Proportion = proportion;
            Quantity = quantity;
            PerturbationFactor = perturbationFactor;
            Sigma = sigma;
        }

        public ConnectionMutationParameterGroup(ConnectionMutationParameterGroup copy)
            : this(copy.ActivationProportion, copy.PerturbationType, copy.SelectionType, copy.Proportion, copy.Quantity, copy.PerturbationFactor, copy.Sigma) { }
    }

    /// <summary>The settings of a NEAT run (public fields: the callers read them by ref).</summary>
    [Serializable]
    public class NeatParameters
    {
        public int populationSize = 150;
        public int targetSpeciesCountMin = 6;
        public int targetSpeciesCountMax = 10;
        public bool noveltySearch, noveltyFixed, noveltyFloat, noveltyHistogram;
        public bool multiobjective, MOHypervolumeRanking;
        public MersenneTwisterFast fastRandom = new MersenneTwisterFast(3008);
        public int recordHistoryMode, saveInterval, recordFailedMode;
        public double requiredFreeMemoryPercentage = 0.2;
        public bool resetComponentOnStart;
        /// <summary>Which settings input a value comes from when several are merged (0: all breeder settings).</summary>
        public int ghInputTypePriority = -1;

        public double connectionWeightRange = 10;
        public double pOffspringAsexual = 0.5, pOffspringSexual = 0.5, pInterspeciesMating = 0.01;
        public float pInitialPopulationInterconnections = 1.0f;
        public double pMutateConnectionWeights = 0.988, pMutateAddNode = 0.008, pMutateAddModule = 0,
            pMutateAddConnection = 0.02, pMutateDeleteConnection = 0.001, pMutateDeleteSimpleNeuron = 0;
        public List<ConnectionMutationParameterGroup> ConnectionMutationParameterGroupList;
        public double compatibilityThreshold = 8, compatibilityDisjointCoeff = 1, compatibilityExcessCoeff = 1, compatibilityWeightDeltaCoeff = 0.05;
        public double elitismProportion = 0.2, selectionProportion = 0.2;
        public float pruningPhaseBeginComplexityThreshold = 50;
        public int pruningPhaseBeginFitnessStagnationThreshold = 10, pruningPhaseEndComplexityStagnationThreshold = 15;
        public int speciesDropoffAge = 200;
        public bool enablePruning = true;
        public int onEvalFailHowManyMutatedRetries = 10;
        /// <summary>The activation functions that new neurons draw from, with their probabilities.</summary>
        public Dictionary<string, double> activationFunctionProbabilities = new Dictionary<string, double> { { "SteepenedSigmoid", 1 } };

        public NeatParameters()
        {
            // Mostly small jiggles of a tenth of the connections, sometimes resets of one to three of them.
            ConnectionMutationParameterGroupList = new List<ConnectionMutationParameterGroup>
            {
                new ConnectionMutationParameterGroup(0.125, ConnectionPerturbationType.JigglyEvenly, ConnectionSelectionType.ProportionalSelection, 0.5, 0, 0.05, 0),
                new ConnectionMutationParameterGroup(0.5, ConnectionPerturbationType.JigglyEvenly, ConnectionSelectionType.ProportionalSelection, 0.1, 0, 0.05, 0),
                new ConnectionMutationParameterGroup(0.125, ConnectionPerturbationType.JigglyEvenly, ConnectionSelectionType.FixedQuantity, 0, 1, 0.05, 0),
                new ConnectionMutationParameterGroup(0.125, ConnectionPerturbationType.Reset, ConnectionSelectionType.ProportionalSelection, 0.1, 0, 0, 0),
                new ConnectionMutationParameterGroup(0.125, ConnectionPerturbationType.Reset, ConnectionSelectionType.FixedQuantity, 0, 1, 0, 0),
            };
        }

        /// <summary>A copy; the random generator and the lists are copied too.</summary>
        public NeatParameters(NeatParameters copy)
        {
            foreach (var field in typeof(NeatParameters).GetFields()) field.SetValue(this, field.GetValue(copy));
            fastRandom = (MersenneTwisterFast)copy.fastRandom.Clone();
            ConnectionMutationParameterGroupList = copy.ConnectionMutationParameterGroupList.ConvertAll(g => new ConnectionMutationParameterGroup(g));
            activationFunctionProbabilities = new Dictionary<string, double>(copy.activationFunctionProbabilities);
        }
    }

    /// <summary>Hands out genome ids and innovation ids (ids of new neurons and connections).</summary>
    [Serializable]
    public class IdGenerator
    {
        uint nextGenomeId, nextInnovationId;
        public IdGenerator() { }
        public IdGenerator(uint nextGenomeId, uint nextInnovationId) { this.nextGenomeId = nextGenomeId; this.nextInnovationId = nextInnovationId; }
        public uint NextGenomeId => nextGenomeId++;
        public uint NextInnovationId => nextInnovationId++;
        /// <summary>Makes the following ids larger than one that is in use.</summary>
        public void EnsureInnovationIdAbove(uint id) { if (nextInnovationId <= id) nextInnovationId = id + 1; }
    }

    public interface IGenome
    {
        uint GenomeId { get; set; }
        double Fitness { get; set; }
        double RealFitness { get; set; }
        /// <summary>A copy under a new id of the algorithm's population, keeping the fitness.</summary>
        IGenome Clone(EvolutionAlgorithm ea);
        /// <summary>A child of this genome and another one (crossover).</summary>
        IGenome CreateOffspring_Sexual(EvolutionAlgorithm ea, IGenome parent);
    }

    /// <summary>Genomes; Sort puts the fittest first.</summary>
    public class GenomeList : List<IGenome>
    {
        public new void Sort() => base.Sort((a, b) => b.Fitness.CompareTo(a.Fitness));
    }

    /// <summary>Evaluates the genomes of a population that have no fitness yet.</summary>
    public interface IPopulationEvaluator
    {
        void EvaluatePopulation(Population pop, EvolutionAlgorithm ea);
    }

    /// <summary>Genomes of one species: close to each other by the compatibility distance.</summary>
    public class Species
    {
        public int SpeciesId;
        public GenomeList Members = new GenomeList();
        /// <summary>The best fitness the species reached, and the generation it was reached in.</summary>
        public double BestFitness;
        public int AgeAtLastImprovement;
        public double MeanFitness => Members.Count == 0 ? 0 : Members.Average(g => g.Fitness);
    }

    public class Population
    {
        public Population(IdGenerator idGenerator, GenomeList genomeList, int recordFailedMode)
        {
            IdGenerator = idGenerator;
            GenomeList = genomeList;
            RecordFailedMode = recordFailedMode;
        }
        public IdGenerator IdGenerator { get; }
        public GenomeList GenomeList { get; }
        public int RecordFailedMode { get; }
        public Dictionary<int, Species> SpeciesTable { get; } = new Dictionary<int, Species>();
        /// <summary>Genomes whose evaluation failed, and how often a failed genome was replaced by a mutant, and how often
        /// all its mutants failed too.</summary>
        public GenomeList FailedGenomeList { get; } = new GenomeList();
        public int TimesOfGeneratingARetryForFailedGenomes { get; set; }
        public int TimesOfGeneratingARetryForFailedGenomesFailed { get; set; }
        /// <summary>The mean number of connections of the genomes.</summary>
        public double AvgComplexity => GenomeList.Count == 0 ? 0 : GenomeList.OfType<NeatGenome.NeatGenome>().Average(g => (double)g.ConnectionGeneList.Count);
        public void AddGenomeToPopulation(EvolutionAlgorithm ea, IGenome genome) => GenomeList.Add(genome);
    }

    /// <summary>The objective ranges of a multi-objective run, and whether novelty counts as a further objective.</summary>
    public class MultiObjective
    {
        public List<double> maxObj = new List<double>();
        public List<double> minObj = new List<double>();
        public bool doNovelty;
    }

    /// <summary>
    /// NEAT: the population is split into species by the compatibility distance; each generation every species gets
    /// offspring in proportion to its mean fitness, keeps its elite, and breeds the rest from its best members by
    /// mutation (weights, new neurons and connections, deleted connections) or crossover (rarely across species).
    /// With novelty search the fitness is how far a genome's behaviour lies from its nearest neighbours (population and
    /// archive); with several objectives it is the genome's Pareto front (the first front fittest).
    /// </summary>
    public class EvolutionAlgorithm
    {
        readonly List<double[]> noveltyArchive = new List<double[]>();
        double noveltyThreshold = 1, compatibilityThreshold;
        int generation, nextSpeciesId, lastImprovement, complexityStagnation;
        double bestEver = double.MinValue, lastComplexity = double.MaxValue;
        bool initialised;

        public EvolutionAlgorithm(Population population, IPopulationEvaluator populationEvaluator, NeatParameters neatParameters)
        {
            Population = population;
            PopulationEvaluator = populationEvaluator;
            NeatParameters = neatParameters;
            compatibilityThreshold = neatParameters.compatibilityThreshold;
            if (neatParameters.multiobjective) multiobjective = new MultiObjective { doNovelty = neatParameters.noveltySearch };
        }
        public Population Population { get; }
        public IPopulationEvaluator PopulationEvaluator { get; }
        public NeatParameters NeatParameters { get; }
        public IGenome BestGenome { get; private set; }
        public bool IsInPruningMode { get; private set; }
        public MultiObjective multiobjective;
        public int Generation => generation;

        /// <summary>Evaluates the population and splits it into species.</summary>
        public void InitialisePopulation()
        {
            Evaluate();
            Speciate();
            initialised = true;
        }

        public void PerformOneGeneration()
        {
            if (!initialised) InitialisePopulation();
            var np = NeatParameters;
            var species = Population.SpeciesTable.Values.Where(sp => sp.Members.Count > 0).ToList();
            foreach (var sp in species) sp.Members.Sort();
            // Species that stopped improving long ago get no offspring, unless they hold the best genome.
            var breeding = species.Where(sp => generation - sp.AgeAtLastImprovement < np.speciesDropoffAge || sp.Members.Contains(BestGenome)).ToList();
            double total = breeding.Sum(sp => sp.MeanFitness);
            var next = new GenomeList();
            foreach (var sp in breeding)
            {
                int size = total > 0 ? (int)Math.Round(np.populationSize * sp.MeanFitness / total) : np.populationSize / breeding.Count;
                if (size == 0) continue;
                int elite = Math.Min(sp.Members.Count, (int)Math.Ceiling(size * np.elitismProportion));
                next.AddRange(sp.Members.Take(elite));
                var pool = sp.Members.Take(Math.Max(1, (int)Math.Ceiling(sp.Members.Count * np.selectionProportion))).ToList();
                for (int i = elite; i < size; i++) next.Add(Offspring(pool, breeding));
            }
            while (next.Count < np.populationSize) next.Add(Offspring(species[0].Members.Take(1).ToList(), breeding));
            Population.GenomeList.Clear();
            Population.GenomeList.AddRange(next.Take(np.populationSize));
            generation++;
            Evaluate();
            Speciate();
            UpdatePruningMode();
        }

        IGenome Offspring(List<IGenome> pool, List<Species> breeding)
        {
            var np = NeatParameters;
            var random = np.fastRandom;
            var parent = (NeatGenome.NeatGenome)pool[random.Next(pool.Count)];
            if (!IsInPruningMode && pool.Count > 1 && random.NextDouble() * (np.pOffspringAsexual + np.pOffspringSexual) >= np.pOffspringAsexual)
            {
                var others = random.NextDouble() < np.pInterspeciesMating && breeding.Count > 1 ? breeding[random.Next(breeding.Count)].Members : pool;
                var child = parent.CreateOffspring_Sexual(this, others[random.Next(others.Count)]);
                if (((NeatGenome.NeatGenome)child).PerformIntegrityCheck()) return child;
            }
            var mutant = new NeatGenome.NeatGenome(parent, Population.IdGenerator.NextGenomeId);
            mutant.Mutate(this);
            return mutant;
        }

        /// <summary>Evaluates the new genomes; then novelty and Pareto fronts give the fitness where the run asks for them.</summary>
        void Evaluate()
        {
            PopulationEvaluator?.EvaluatePopulation(Population, this);
            var genomes = Population.GenomeList.OfType<NeatGenome.NeatGenome>().ToList();
            if (NeatParameters.noveltySearch) Novelty(genomes);
            if (multiobjective != null) ParetoFitness(genomes);
            var best = Population.GenomeList.OrderByDescending(g => g.Fitness).FirstOrDefault();
            if (best != null && best.Fitness > bestEver) { bestEver = best.Fitness; lastImprovement = generation; }
            BestGenome = best;
        }

        /// <summary>Novelty: the mean distance of a genome's behaviour to its 15 nearest behaviours; a genome farther than the
        /// threshold goes into the archive (a floating threshold follows how many do).</summary>
        void Novelty(List<NeatGenome.NeatGenome> genomes)
        {
            var behaviours = genomes.Select(g => g.Behavior.behaviorList.ToArray()).ToList();
            int added = 0;
            for (int i = 0; i < genomes.Count; i++)
            {
                var distances = behaviours.Where((b, j) => j != i).Concat(noveltyArchive).Select(b => Distance(behaviours[i], b)).OrderBy(d => d).Take(15).ToList();
                double novelty = distances.Count == 0 ? 1 : distances.Average();
                genomes[i].RealFitness = genomes[i].objectives != null && genomes[i].objectives.Length > 0 ? genomes[i].objectives[0] : genomes[i].Fitness;
                genomes[i].Fitness = Math.Max(novelty, 1e-7);
                if (novelty > noveltyThreshold) { noveltyArchive.Add(behaviours[i]); added++; }
            }
            if (NeatParameters.noveltyFloat) noveltyThreshold *= added > 4 ? 1.2 : added == 0 ? 0.95 : 1;
        }

        static double Distance(double[] a, double[] b)
        {
            double sum = 0;
            for (int k = 0; k < Math.Min(a.Length, b.Length); k++) sum += (a[k] - b[k]) * (a[k] - b[k]);
            return Math.Sqrt(sum);
        }

        /// <summary>Several objectives (maximised): the objective ranges are kept, and a genome's fitness is 1 / (its front + 1),
        /// the non-dominated front being 0; its first objective is its real fitness.</summary>
        void ParetoFitness(List<NeatGenome.NeatGenome> genomes)
        {
            var objectives = genomes.Select(g => (g.objectives ?? new double[0]).Concat(multiobjective.doNovelty ? new[] { g.Fitness } : new double[0]).ToArray()).ToList();
            int count = objectives.Count == 0 ? 0 : objectives.Min(o => o.Length);
            multiobjective.maxObj = Enumerable.Range(0, count).Select(k => objectives.Max(o => o[k])).ToList();
            multiobjective.minObj = Enumerable.Range(0, count).Select(k => objectives.Min(o => o[k])).ToList();
            var rest = Enumerable.Range(0, genomes.Count).ToList();
            for (int front = 0; rest.Count > 0; front++)
            {
                var current = rest.Where(i => !rest.Any(j => Dominates(objectives[j], objectives[i], count))).ToList();
                foreach (int i in current)
                {
                    genomes[i].RealFitness = count > 0 ? objectives[i][0] : genomes[i].Fitness;
                    genomes[i].Fitness = 1.0 / (front + 1);
                }
                rest = rest.Except(current).ToList();
            }
        }

        static bool Dominates(double[] a, double[] b, int count)
        {
            bool better = false;
            for (int k = 0; k < count; k++)
            {
                if (a[k] < b[k]) return false;
                if (a[k] > b[k]) better = true;
            }
            return better;
        }

        /// <summary>Puts each genome into the first species whose representative lies within the compatibility threshold,
        /// or into a new species; the threshold moves to keep the species count between the targets.</summary>
        void Speciate()
        {
            var np = NeatParameters;
            var representatives = Population.SpeciesTable.Values.Where(sp => sp.Members.Count > 0).ToDictionary(sp => sp.SpeciesId, sp => (NeatGenome.NeatGenome)sp.Members[0]);
            foreach (var sp in Population.SpeciesTable.Values) sp.Members.Clear();
            foreach (NeatGenome.NeatGenome g in Population.GenomeList)
            {
                var home = representatives.FirstOrDefault(r => g.CompatibilityDistance(r.Value, np) < compatibilityThreshold);
                if (home.Value == null)
                {
                    var sp = new Species { SpeciesId = nextSpeciesId++, AgeAtLastImprovement = generation };
                    Population.SpeciesTable[sp.SpeciesId] = sp;
                    representatives[sp.SpeciesId] = g;
                    home = new KeyValuePair<int, NeatGenome.NeatGenome>(sp.SpeciesId, g);
                }
                Population.SpeciesTable[home.Key].Members.Add(g);
                g.SpeciesId = home.Key;
            }
            foreach (var id in Population.SpeciesTable.Where(p => p.Value.Members.Count == 0).Select(p => p.Key).ToList()) Population.SpeciesTable.Remove(id);
            foreach (var sp in Population.SpeciesTable.Values)
            {
                double best = sp.Members.Max(m => m.Fitness);
                if (best > sp.BestFitness) { sp.BestFitness = best; sp.AgeAtLastImprovement = generation; }
            }
            int count = Population.SpeciesTable.Count;
            if (count < np.targetSpeciesCountMin) compatibilityThreshold *= 0.95;
            else if (count > np.targetSpeciesCountMax) compatibilityThreshold *= 1.05;
        }

        /// <summary>Pruning (mutations that only delete connections) begins when the networks are complex and the fitness has
        /// not improved for a while, and ends when the complexity stops falling.</summary>
        void UpdatePruningMode()
        {
            var np = NeatParameters;
            if (!np.enablePruning) return;
            double complexity = Population.AvgComplexity;
            if (!IsInPruningMode)
            {
                if (complexity > np.pruningPhaseBeginComplexityThreshold && generation - lastImprovement >= np.pruningPhaseBeginFitnessStagnationThreshold)
                {
                    IsInPruningMode = true;
                    complexityStagnation = 0;
                    lastComplexity = complexity;
                }
                return;
            }
            complexityStagnation = complexity < lastComplexity ? 0 : complexityStagnation + 1;
            lastComplexity = Math.Min(lastComplexity, complexity);
            if (complexityStagnation >= np.pruningPhaseEndComplexityStagnationThreshold) { IsInPruningMode = false; lastImprovement = generation; }
        }
    }
}
