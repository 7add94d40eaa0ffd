using System;
using System.Linq;
using Xunit;

using PluginTests;

namespace Octopus.Tests
{
  /// <summary>The NEAT Breeder: networks evolved against a fitness the definition computes through the Breeder's
  /// slots.</summary>
  public class BreederTests
  {
    static readonly double[][] Cases = { new[] { 0.0, 0 }, new[] { 0.0, 1 }, new[] { 1.0, 0 }, new[] { 1.0, 1 } };
    static readonly double[] Xor = { 0, 1, 1, 0 };

    // fitness = 4 - the squared errors of the network N on XOR's four cases
    static string[] Breeder(int generations, string settings) => new[]
    {
      "neat = NEAT (octEvoLearn)", "neat.#Inputs = 2", "neat.#Outputs = 1", $"neat.Generations = {generations}",
      "neat.Functions = \"SteepenedSigmoid 1\"", "set = SetAll (octEvoLearn)", settings, "neat.Settings <- set.Settings",
      "ev = EvalN (octEvoLearn)", "ev.I = 0; 0 | 0; 1 | 1; 0 | 1; 1", "err = Addition", "err.A <- ev.O", "err.B = 0 | -1 | -1 | 0",
      "sq2 = Merge", "sq2.D1 <- err.R", "sq2.D2 <- err.R", "sq = Mass Multiplication", "sq.I <- sq2.R", "sse = Mass Addition",
      "sse.I <- sq.R", "flatten sse.I", "neg2 = Merge", "neg2.D1 <- sse.R", "neg2.D2 = -1", "neg = Mass Multiplication",
      "neg.I <- neg2.R", "fit = Addition", "fit.A <- neg.R", "fit.B = 4", "drag neat.Network -> ev.N", "drag neat.Objectives -> fit.R",
      "neat.Run = true"
    };

    [Fact]
    public void TheEvolvedNetworkCarriesTheFitnessTheLinkedBodyGivesIt()
    {
      var d = Host.Run(Breeder(3, "set.pMutateAddNode = 0.1").Concat(new[]
      {
        "best = DeconNObj (octEvoLearn)", "best.N <- neat.\"Evolved Networks\"", "check = EvalN (octEvoLearn)", "check.N <- neat.\"Evolved Networks\"",
        "check.I = 0; 0 | 0; 1 | 1; 0 | 1; 1", "solve"
      }).ToArray());
      Assert.Contains("generations evolved: 3", Host.Out(d, "neat", "Info").Single());
      var outputs = Host.Out(d, "check", "O").Select(double.Parse).ToArray();
      double expected = 4 - Enumerable.Range(0, 4).Sum(i => Math.Pow(outputs[i] - Xor[i], 2));
      Assert.Equal(expected, double.Parse(Host.Out(d, "best", "O").First()), 6);
      // the task changes to XNOR (targets 1 0 0 1): the kept population is evaluated against it
      d.Run(new[] { "err.B = -1 | 0 | 0 | -1", "neat.Generations = 1", "solve" });
      outputs = Host.Out(d, "check", "O").Select(double.Parse).ToArray();
      expected = 4 - Enumerable.Range(0, 4).Sum(i => Math.Pow(outputs[i] - (1 - Xor[i]), 2));
      Assert.Equal(expected, double.Parse(Host.Out(d, "best", "O").First()), 6);
    }

    [Fact]
    public void TheCompatibilityThresholdDecidesHowManySpeciesThePopulationSplitsInto()
    {
      var one = Host.Run(Breeder(1, "set.compatibilityThreshold = 1000").Concat(new[] { "solve" }).ToArray());
      Assert.Contains("species table length: 1\n", Host.Out(one, "neat", "Info").Single());
      var many = Host.Run(Breeder(1, "set.compatibilityThreshold = 0.01").Concat(new[] { "solve" }).ToArray());
      Assert.DoesNotContain("species table length: 1\n", Host.Out(many, "neat", "Info").Single());
    }
  }
}
