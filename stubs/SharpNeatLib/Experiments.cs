// Replacement for SharpNeatLib (not served): reading the activation functions and their probabilities into the
// parameters of a run.
using System;
using System.Collections.Generic;
using System.Globalization;
using SharpNeatLib.Evolution;
using SharpNeatLib.NeuralNetwork;
using SharpNeatLib.NeatGenome;

namespace SharpNeatLib.Experiments
{
    public class HyperNEATParameters
    {
        /// <summary>
        /// Reads the lines between "StartActivationFunctions" and "EndActivationFunctions", each "Name probability", into
        /// the functions that new neurons draw from; unknown names and unreadable lines are passed over.
        /// </summary>
        public void setParameters(List<string> lines, ref NeatParameters neatParameters)
        {
            var functions = new Dictionary<string, double>();
            bool inside = false;
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line == "StartActivationFunctions") { inside = true; continue; }
                if (line == "EndActivationFunctions") { inside = false; continue; }
                if (!inside) continue;
                string[] parts = line.Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2 && ActivationFunctionFactory.Exists(parts[0])
                    && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double p) && p > 0)
                    functions[parts[0]] = p;
            }
            if (functions.Count > 0) neatParameters.activationFunctionProbabilities = functions;
        }
    }
}

namespace SharpNeatLib.Experiments
{
    /// <summary>Evaluates one genome: its fitness, with its behaviour (objectives and behaviour values) and its
    /// phenotype.</summary>
    public interface INetworkEvaluator
    {
        double EvaluateNetwork(IGenome genome, out BehaviorType behavior, out List<object> phenotype);
        double threadSafeEvaluateNetwork(IGenome genome, System.Threading.Semaphore sem, out BehaviorType behavior, int thread, out List<object> phenotype);
        string EvaluatorStateMessage { get; }
    }
}

namespace SharpNeatLib.Experiments
{
    /// <summary>
    /// Evaluates the genomes one after the other (those not evaluated yet): the fitness, behaviour, objectives and
    /// phenotype the network evaluator gives. A genome whose evaluation throws is recorded as failed and replaced by a
    /// mutant of itself, up to the parameters' number of retries; when all fail it keeps the least fitness.
    /// </summary>
    public class SingleFilePopulationEvaluator : IPopulationEvaluator
    {
        readonly INetworkEvaluator networkEvaluator;
        public SingleFilePopulationEvaluator(INetworkEvaluator networkEvaluator, object activationFunction) { this.networkEvaluator = networkEvaluator; }
        public ulong EvaluationCount { get; private set; }

        public void EvaluatePopulation(Population pop, EvolutionAlgorithm ea)
        {
            var list = pop.GenomeList;
            for (int i = 0; i < list.Count; i++)
            {
                var genome = (NeatGenome.NeatGenome)list[i];
                if (genome.EvaluationCount > 0) continue;
                for (int retry = 0; ; retry++)
                {
                    try
                    {
                        genome.Fitness = Math.Max(networkEvaluator.EvaluateNetwork(genome, out BehaviorType behavior, out List<object> phenotype), 1e-7);
                        genome.RealFitness = genome.Fitness;
                        genome.Behavior = behavior;
                        genome.objectives = behavior?.objectives;
                        genome.Phenotype = phenotype;
                        break;
                    }
                    catch (Exception)
                    {
                        pop.FailedGenomeList.Add(genome);
                        if (retry >= ea.NeatParameters.onEvalFailHowManyMutatedRetries)
                        {
                            pop.TimesOfGeneratingARetryForFailedGenomesFailed++;
                            genome.Fitness = genome.RealFitness = 1e-7;
                            break;
                        }
                        pop.TimesOfGeneratingARetryForFailedGenomes++;
                        genome = new NeatGenome.NeatGenome(genome, pop.IdGenerator.NextGenomeId);
                        genome.Mutate(ea);
                        list[i] = genome;
                    }
                }
                genome.EvaluationCount++;
                EvaluationCount++;
            }
        }
    }
}
