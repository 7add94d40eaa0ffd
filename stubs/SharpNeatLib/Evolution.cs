// Replacement for SharpNeatLib (not served): parameters, ids, genomes in a population and the evolution algorithm, as
// far as the network components call them.
using System;
using System.Collections.Generic;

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
    }

    /// <summary>Genomes; Sort puts the fittest first.</summary>
    public class GenomeList : List<IGenome>
    {
        public new void Sort() => base.Sort((a, b) => b.Fitness.CompareTo(a.Fitness));
    }

    /// <summary>Evaluates a whole population (the Breeder's evaluator).</summary>
    public interface IPopulationEvaluator { }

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
    }

    public class EvolutionAlgorithm
    {
        public EvolutionAlgorithm(Population population, IPopulationEvaluator populationEvaluator, NeatParameters neatParameters)
        {
            Population = population;
            PopulationEvaluator = populationEvaluator;
            NeatParameters = neatParameters;
        }
        public Population Population { get; }
        public IPopulationEvaluator PopulationEvaluator { get; }
        public NeatParameters NeatParameters { get; }
    }
}
