// Replacement for SharpNeatLib (not served): the NEAT genome (neuron and connection genes with ids), its decoding into
// a network, weight and add-node mutation, the integrity check, and the factory of new genomes.
using System;
using System.Collections.Generic;
using System.Linq;
using SharpNeatLib.Evolution;
using SharpNeatLib.NeuralNetwork;

namespace SharpNeatLib.NeatGenome
{
    [Serializable]
    public class NeuronGene
    {
        public NeuronGene(uint innovationId, NeuronType neuronType, IActivationFunction activationFunction)
        {
            InnovationId = innovationId;
            NeuronType = neuronType;
            ActivationFunction = activationFunction;
        }
        public NeuronGene(NeuronGene copy) : this(copy.InnovationId, copy.NeuronType, copy.ActivationFunction) { Bias = copy.Bias; }
        public uint InnovationId { get; set; }
        public NeuronType NeuronType { get; set; }
        public IActivationFunction ActivationFunction { get; set; }
        public float Bias { get; set; }
    }

    [Serializable]
    public class ConnectionGene
    {
        public ConnectionGene(uint innovationId, uint sourceNeuronId, uint targetNeuronId, double weight)
        {
            InnovationId = innovationId;
            SourceNeuronId = sourceNeuronId;
            TargetNeuronId = targetNeuronId;
            Weight = weight;
        }
        public ConnectionGene(ConnectionGene copy) : this(copy.InnovationId, copy.SourceNeuronId, copy.TargetNeuronId, copy.Weight) { }
        public uint InnovationId { get; set; }
        public uint SourceNeuronId { get; set; }
        public uint TargetNeuronId { get; set; }
        public double Weight { get; set; }
    }

    [Serializable]
    public class ModuleGene
    {
        public uint InnovationId { get; set; }
    }

    [Serializable]
    public class NeuronGeneList : List<NeuronGene>
    {
        /// <summary>Removes the neuron with that id.</summary>
        public void Remove(uint neuronId) => RemoveAll(n => n.InnovationId == neuronId);
        public NeuronGene GetNeuronById(uint neuronId) => Find(n => n.InnovationId == neuronId);
    }

    [Serializable]
    public class ConnectionGeneList : List<ConnectionGene> { }

    [Serializable]
    public class ModuleGeneList : List<ModuleGene> { }

    /// <summary>
    /// A genome: its neurons are the bias, the inputs, the outputs, then the hidden neurons (InputNeuronCount leaves out
    /// the bias). Fitness is maximised. The phenotype is not saved with the genome.
    /// </summary>
    [Serializable]
    public class NeatGenome : IGenome, IComparable<NeatGenome>
    {
        [NonSerialized] List<object> phenotype = new List<object>();

        public NeatGenome(uint genomeId, NeuronGeneList neuronGeneList, ConnectionGeneList connectionGeneList, int inputNeuronCount, int outputNeuronCount)
        {
            GenomeId = genomeId;
            NeuronGeneList = neuronGeneList;
            ConnectionGeneList = connectionGeneList;
            InputNeuronCount = inputNeuronCount;
            OutputNeuronCount = outputNeuronCount;
        }

        /// <summary>A deep copy under a new id (the phenotype items are shared).</summary>
        public NeatGenome(NeatGenome copyFrom, uint genomeId)
        {
            GenomeId = genomeId;
            NeuronGeneList = new NeuronGeneList();
            NeuronGeneList.AddRange(copyFrom.NeuronGeneList.Select(n => new NeuronGene(n)));
            ConnectionGeneList = new ConnectionGeneList();
            ConnectionGeneList.AddRange(copyFrom.ConnectionGeneList.Select(c => new ConnectionGene(c)));
            ModuleGeneList.AddRange(copyFrom.ModuleGeneList);
            InputNeuronCount = copyFrom.InputNeuronCount;
            OutputNeuronCount = copyFrom.OutputNeuronCount;
            objectives = copyFrom.objectives == null ? null : (double[])copyFrom.objectives.Clone();
            Behavior = copyFrom.Behavior;
            Phenotype.AddRange(copyFrom.Phenotype);
        }

        public uint GenomeId { get; set; }
        public int InputNeuronCount { get; }
        public int OutputNeuronCount { get; }
        public NeuronGeneList NeuronGeneList { get; }
        public ConnectionGeneList ConnectionGeneList { get; }
        public ModuleGeneList ModuleGeneList { get; } = new ModuleGeneList();
        public double Fitness { get; set; }
        public double RealFitness { get; set; }
        public double TotalFitness { get; set; }
        public int EvaluationCount { get; set; }
        public double locality { get; set; }
        public int SpeciesId { get; set; }
        public int ParentSpeciesId1 { get; set; }
        public int ParentSpeciesId2 { get; set; }
        public uint GenomeAge { get; set; }
        public object Tag { get; set; }
        public double[] objectives;
        public BehaviorType Behavior { get; set; } = new BehaviorType();
        public List<object> Phenotype
        {
            get => phenotype ?? (phenotype = new List<object>());
            set => phenotype = value;
        }

        /// <summary>Fitter genomes sort first.</summary>
        public int CompareTo(NeatGenome other) => other.Fitness.CompareTo(Fitness);

        /// <summary>The network of this genome (the activation function argument is not used: each neuron has its own).</summary>
        public INetwork Decode(IActivationFunction activationFn)
        {
            var neurons = NeuronGeneList.Select(g => new ModularNetwork.Neuron
            {
                Id = g.InnovationId, Type = g.NeuronType, Function = g.ActivationFunction, Bias = g.Bias
            }).ToList();
            return new ModularNetwork(neurons, ConnectionGeneList.Select(c => Tuple.Create(c.SourceNeuronId, c.TargetNeuronId, c.Weight)));
        }

        /// <summary>Changes weights by one of the parameters' connection mutation groups, drawn by its probability;
        /// weights stay within half the weight range either side of zero.</summary>
        public void Mutate_ConnectionWeights(NeatParameters np)
        {
            var groups = np.ConnectionMutationParameterGroupList;
            if (ConnectionGeneList.Count == 0 || groups == null || groups.Count == 0) return;
            var random = np.fastRandom;
            double pick = random.NextDouble() * groups.Sum(g => g.ActivationProportion);
            var group = groups.Last();
            foreach (var g in groups)
            {
                if (pick < g.ActivationProportion) { group = g; break; }
                pick -= g.ActivationProportion;
            }
            IEnumerable<ConnectionGene> chosen = group.SelectionType == ConnectionSelectionType.ProportionalSelection
                ? ConnectionGeneList.Where(c => random.NextDouble() < group.Proportion).ToList()
                : ConnectionGeneList.OrderBy(c => random.NextDouble()).Take(Math.Max(1, group.Quantity)).ToList();
            double half = np.connectionWeightRange / 2;
            foreach (var c in chosen)
            {
                double w;
                switch (group.PerturbationType)
                {
                    case ConnectionPerturbationType.Reset: w = (random.NextDouble() * 2 - 1) * half; break;
                    case ConnectionPerturbationType.JigglyNormalDist:
                        double gauss = Math.Sqrt(-2 * Math.Log(1 - random.NextDouble())) * Math.Cos(2 * Math.PI * random.NextDouble());
                        w = c.Weight + gauss * group.Sigma;
                        break;
                    default: w = c.Weight + (random.NextDouble() * 2 - 1) * group.PerturbationFactor; break;
                }
                c.Weight = Math.Max(-half, Math.Min(half, w));
            }
        }

        /// <summary>Splits a random connection with a new hidden neuron: source to neuron with weight 1, neuron to target
        /// with the old weight. The neuron's function is drawn from the parameters' functions.</summary>
        public void Mutate_AddNode(EvolutionAlgorithm ea)
        {
            if (ConnectionGeneList.Count == 0) return;
            var np = ea.NeatParameters;
            var ids = ea.Population.IdGenerator;
            ids.EnsureInnovationIdAbove(NeuronGeneList.Select(n => n.InnovationId).Concat(ConnectionGeneList.Select(c => c.InnovationId)).Max());
            var old = ConnectionGeneList[np.fastRandom.Next(ConnectionGeneList.Count)];
            var neuron = new NeuronGene(ids.NextInnovationId, NeuronType.Hidden, GenomeFactory.RandomActivationFunction(np));
            ConnectionGeneList.Remove(old);
            NeuronGeneList.Add(neuron);
            ConnectionGeneList.Add(new ConnectionGene(ids.NextInnovationId, old.SourceNeuronId, neuron.InnovationId, 1.0));
            ConnectionGeneList.Add(new ConnectionGene(ids.NextInnovationId, neuron.InnovationId, old.TargetNeuronId, old.Weight));
        }

        /// <summary>True when the neurons are the bias, the inputs, the outputs and then hidden ones, ids are unique, and
        /// every connection joins two neurons of the genome.</summary>
        public bool PerformIntegrityCheck()
        {
            int n = NeuronGeneList.Count;
            if (n < 1 + InputNeuronCount + OutputNeuronCount || NeuronGeneList[0].NeuronType != NeuronType.Bias) return false;
            for (int i = 1; i < n; i++)
            {
                var expected = i <= InputNeuronCount ? NeuronType.Input : i <= InputNeuronCount + OutputNeuronCount ? NeuronType.Output : NeuronType.Hidden;
                if (NeuronGeneList[i].NeuronType != expected) return false;
            }
            var neuronIds = new HashSet<uint>(NeuronGeneList.Select(g => g.InnovationId));
            if (neuronIds.Count != n) return false;
            if (ConnectionGeneList.Select(c => c.InnovationId).Distinct().Count() != ConnectionGeneList.Count) return false;
            return ConnectionGeneList.All(c => neuronIds.Contains(c.SourceNeuronId) && neuronIds.Contains(c.TargetNeuronId));
        }

        /// <summary>A hidden neuron that no connection touches.</summary>
        public bool IsNeuronRedundant(uint neuronId)
        {
            var neuron = NeuronGeneList.GetNeuronById(neuronId);
            return neuron != null && neuron.NeuronType == NeuronType.Hidden
                && !ConnectionGeneList.Any(c => c.SourceNeuronId == neuronId || c.TargetNeuronId == neuronId);
        }

        /// <summary>A copy under a new genome id, keeping the fitness and the species; it counts as not evaluated, so a
        /// run that starts from it evaluates it against its own fitness.</summary>
        public IGenome Clone(EvolutionAlgorithm ea) =>
            new NeatGenome(this, ea.Population.IdGenerator.NextGenomeId) { Fitness = Fitness, RealFitness = RealFitness, SpeciesId = SpeciesId };

        /// <summary>
        /// Crossover: connections with the same innovation id come from either parent at random, the others from the
        /// fitter parent (from both when they are equally fit); the neurons are the fitter parent's and the hidden neurons
        /// the inherited connections need.
        /// </summary>
        public IGenome CreateOffspring_Sexual(EvolutionAlgorithm ea, IGenome parent)
        {
            var other = (NeatGenome)parent;
            var random = ea.NeatParameters.fastRandom;
            bool equal = Fitness == other.Fitness;
            var (fitter, weaker) = Fitness >= other.Fitness ? (this, other) : (other, this);
            var weakerGenes = weaker.ConnectionGeneList.ToDictionary(c => c.InnovationId);
            var neurons = new NeuronGeneList();
            neurons.AddRange(fitter.NeuronGeneList.Select(n => new NeuronGene(n)));
            var connections = new ConnectionGeneList();
            foreach (var gene in fitter.ConnectionGeneList)
                connections.Add(new ConnectionGene(weakerGenes.TryGetValue(gene.InnovationId, out var match) && random.NextDouble() < 0.5 ? match : gene));
            if (equal)
                connections.AddRange(weaker.ConnectionGeneList.Where(c => !connections.Any(k => k.InnovationId == c.InnovationId)).Select(c => new ConnectionGene(c)));
            foreach (var c in connections)
                foreach (var id in new[] { c.SourceNeuronId, c.TargetNeuronId })
                    if (neurons.GetNeuronById(id) == null && weaker.NeuronGeneList.GetNeuronById(id) is NeuronGene extra) neurons.Add(new NeuronGene(extra));
            var child = new NeatGenome(ea.Population.IdGenerator.NextGenomeId, neurons, connections, InputNeuronCount, OutputNeuronCount)
            {
                ParentSpeciesId1 = SpeciesId, ParentSpeciesId2 = other.SpeciesId
            };
            return child;
        }

        /// <summary>One mutation, drawn by the parameters' probabilities: a new neuron, a new connection, a deleted
        /// connection, or changed weights; while pruning only connections are deleted.</summary>
        public void Mutate(EvolutionAlgorithm ea)
        {
            var np = ea.NeatParameters;
            if (ea.IsInPruningMode) { Mutate_DeleteConnection(np); return; }
            double[] p = { np.pMutateAddNode, np.pMutateAddConnection, np.pMutateDeleteConnection, np.pMutateConnectionWeights };
            double pick = np.fastRandom.NextDouble() * p.Sum();
            int kind = 0;
            while (kind < p.Length - 1 && pick >= p[kind]) pick -= p[kind++];
            if (kind == 0) Mutate_AddNode(ea);
            else if (kind == 1) Mutate_AddConnection(ea);
            else if (kind == 2) Mutate_DeleteConnection(np);
            else Mutate_ConnectionWeights(np);
        }

        /// <summary>Joins two neurons not yet joined (the target being no bias or input) with a random weight.</summary>
        public void Mutate_AddConnection(EvolutionAlgorithm ea)
        {
            var np = ea.NeatParameters;
            var targets = NeuronGeneList.Where(n => n.NeuronType == NeuronType.Output || n.NeuronType == NeuronType.Hidden).ToList();
            var source = NeuronGeneList[np.fastRandom.Next(NeuronGeneList.Count)];
            var target = targets[np.fastRandom.Next(targets.Count)];
            if (ConnectionGeneList.Any(c => c.SourceNeuronId == source.InnovationId && c.TargetNeuronId == target.InnovationId)) return;
            var ids = ea.Population.IdGenerator;
            ids.EnsureInnovationIdAbove(NeuronGeneList.Select(n => n.InnovationId).Concat(ConnectionGeneList.Select(c => c.InnovationId)).Max());
            ConnectionGeneList.Add(new ConnectionGene(ids.NextInnovationId, source.InnovationId, target.InnovationId, (np.fastRandom.NextDouble() * 2 - 1) * np.connectionWeightRange / 2));
        }

        /// <summary>Removes a random connection, and the hidden neurons left without connections.</summary>
        public void Mutate_DeleteConnection(NeatParameters np)
        {
            if (ConnectionGeneList.Count < 2) return;
            ConnectionGeneList.RemoveAt(np.fastRandom.Next(ConnectionGeneList.Count));
            NeuronGeneList.RemoveAll(n => IsNeuronRedundant(n.InnovationId));
        }

        /// <summary>The compatibility distance: excess and disjoint connections (by innovation id) and the mean weight
        /// difference of the matching ones, each by its coefficient.</summary>
        public double CompatibilityDistance(NeatGenome other, NeatParameters np)
        {
            var mine = ConnectionGeneList.ToDictionary(c => c.InnovationId);
            var theirs = other.ConnectionGeneList.ToDictionary(c => c.InnovationId);
            uint limit = Math.Min(mine.Count == 0 ? 0 : mine.Keys.Max(), theirs.Count == 0 ? 0 : theirs.Keys.Max());
            int excess = 0, disjoint = 0, matching = 0;
            double weightDelta = 0;
            foreach (var id in mine.Keys.Union(theirs.Keys))
            {
                if (mine.TryGetValue(id, out var a) && theirs.TryGetValue(id, out var b)) { matching++; weightDelta += Math.Abs(a.Weight - b.Weight); }
                else if (id > limit) excess++;
                else disjoint++;
            }
            return np.compatibilityExcessCoeff * excess + np.compatibilityDisjointCoeff * disjoint
                + np.compatibilityWeightDeltaCoeff * (matching == 0 ? 0 : weightDelta / matching);
        }

        public override string ToString() =>
            $"NeatGenome {GenomeId}: {InputNeuronCount} inputs, {OutputNeuronCount} outputs, {NeuronGeneList.Count - 1 - InputNeuronCount - OutputNeuronCount} hidden, {ConnectionGeneList.Count} connections";
    }

    public static class GenomeFactory
    {
        /// <summary>A genome of a bias, the inputs and the outputs; each bias or input connects to each output with
        /// probability connectionProportion, at a random weight in the weight range. Outputs draw their functions from
        /// the parameters' functions.</summary>
        public static IGenome CreateGenome(NeatParameters np, IdGenerator idGenerator, int inputNeuronCount, int outputNeuronCount, float connectionProportion)
        {
            var factory = new ActivationFunctionFactory();
            var neurons = new NeuronGeneList { new NeuronGene(idGenerator.NextInnovationId, NeuronType.Bias, factory.GetActivationFunction("Linear")) };
            for (int i = 0; i < inputNeuronCount; i++) neurons.Add(new NeuronGene(idGenerator.NextInnovationId, NeuronType.Input, factory.GetActivationFunction("Linear")));
            for (int i = 0; i < outputNeuronCount; i++) neurons.Add(new NeuronGene(idGenerator.NextInnovationId, NeuronType.Output, RandomActivationFunction(np)));
            var connections = new ConnectionGeneList();
            double half = np.connectionWeightRange / 2;
            foreach (var source in neurons.Take(1 + inputNeuronCount))
                foreach (var target in neurons.Skip(1 + inputNeuronCount))
                    if (np.fastRandom.NextDouble() < connectionProportion)
                        connections.Add(new ConnectionGene(idGenerator.NextInnovationId, source.InnovationId, target.InnovationId, (np.fastRandom.NextDouble() * 2 - 1) * half));
            return new NeatGenome(idGenerator.NextGenomeId, neurons, connections, inputNeuronCount, outputNeuronCount);
        }

        /// <summary>A population of genomes that share one structure (the same neuron and connection ids), each keeping a
        /// connection with probability connectionProportion, at random weights.</summary>
        public static GenomeList CreateGenomeList(NeatParameters np, IdGenerator idGenerator, int inputNeuronCount, int outputNeuronCount, float connectionProportion, int length)
        {
            var template = (NeatGenome)CreateGenome(np, idGenerator, inputNeuronCount, outputNeuronCount, 1f);
            var list = new GenomeList();
            double half = np.connectionWeightRange / 2;
            for (int i = 0; i < length; i++)
            {
                var genome = new NeatGenome(template, idGenerator.NextGenomeId);
                genome.ConnectionGeneList.RemoveAll(c => np.fastRandom.NextDouble() >= connectionProportion);
                foreach (var c in genome.ConnectionGeneList) c.Weight = (np.fastRandom.NextDouble() * 2 - 1) * half;
                list.Add(genome);
            }
            return list;
        }

        /// <summary>A function drawn from the parameters' functions by their probabilities.</summary>
        public static IActivationFunction RandomActivationFunction(NeatParameters np)
        {
            var functions = np.activationFunctionProbabilities;
            double pick = np.fastRandom.NextDouble() * functions.Values.Sum();
            string id = functions.Keys.Last();
            foreach (var pair in functions)
            {
                if (pick < pair.Value) { id = pair.Key; break; }
                pick -= pair.Value;
            }
            return new ActivationFunctionFactory().GetActivationFunction(id);
        }
    }
}
