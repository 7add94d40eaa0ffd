using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Octopus.Explicit;
using Xunit;

using PluginTests;

namespace Octopus.Tests
{
  /// <summary>Solutions, Pareto fronts and selection, crossover and mutation, each through GhRun's host part.</summary>
  public class SolutionTests
  {
    // Six solutions, two objectives (minimised): S0 (1,5), S1 (2,3), S2 (4,1), S3 (3,4), S4 (5,5), S5 = S1.
    static readonly string[] Six =
    {
      "cs = Construct Solution", "cs.P = 0.1; 0.2 | 0.3; 0.4 | 0.5; 0.6 | 0.7; 0.8 | 0.2; 0.9 | 0.3; 0.4",
      "cs.O = 1; 5 | 2; 3 | 4; 1 | 3; 4 | 5; 5 | 2; 3", "cs.D = \"cost\"; \"time\""
    };

    static string[] Objectives(GhRun.Definition d, string component, string output) =>
      ((IGH_Component)d.Objects[component]).Params.Output.First(p => p.NickName == output).VolatileData.AllGoo
        .Select(g => string.Join(",", ((GH_OctoSolution)g).Value.getObjList())).ToArray();

    static GhRun.Definition Run(params string[] lines) => Host.Run(Six.Concat(lines).ToArray());

    [Fact]
    public void SolutionsAreConstructedDeconstructedSavedAndLoaded()
    {
      string file = Path.Combine(Path.GetTempPath(), "octo-" + Path.GetRandomFileName() + ".gha");
      var d = Run("ds = Deconstruct Solution", "ds.OS <- cs.OS", "keep = Octopus Solution", "keep.OS <- cs.OS",
                  "kept = Deconstruct Solution", "kept.OS <- keep.OS", "solve");
      Assert.Equal(new[] { "0.3", "0.4" }, Host.Out(d, "ds", "P").Skip(2).Take(2));
      Assert.Equal(new[] { "cost", "time" }, Host.Out(d, "ds", "D").Take(2));
      d.Run(new[] { "menu keep \"Internalise data\"", "save " + file, "load " + file, "solve" });
      Assert.Equal(12, Host.Out(d, "kept", "O").Length);
      Assert.Equal(new[] { "5", "5" }, Host.Out(d, "kept", "O").Skip(8).Take(2));
      // stored data that holds a type a solution is not made of is not read
      var odd = new OctoSolution { serializePhenotype = true };
      odd.Phenotype.Add(new System.Version(1, 2));
      var chunk = new GH_IO.Serialization.GH_Chunk("solution");
      new GH_OctoSolution(odd).Write(chunk);
      var read = new GH_OctoSolution();
      read.Read(chunk);
      Assert.Null(read.Value);
    }

    [Fact]
    public void FrontsDuplicatesEliteAndTournament()
    {
      var d = Run("pf = Pareto Fronts", "pf.OS <- cs.OS", "flatten pf.OS", "dup = Cull Duplicate Solutions", "dup.OS <- cs.OS",
                  "flatten dup.OS", "elite = Cull Elite", "elite.OS <- cs.OS", "flatten elite.OS", "elite.S = 3",
                  "ts = TS", "ts.OS <- cs.OS", "flatten ts.OS", "ts.N = 4", "solve");
      Assert.Equal(new[] { "1,5", "2,3", "4,1", "2,3" }, Objectives(d, "pf", "F"));
      Assert.Equal(new[] { "3,4", "5,5" }, Objectives(d, "pf", "D"));
      Assert.Equal(new[] { "5" }, Host.Out(d, "dup", "i"));
      Assert.Equal(new[] { "1,5", "2,3", "4,1" }, Objectives(d, "elite", "E").OrderBy(s => s));
      Assert.Equal(4, Host.Out(d, "ts", "W").Length);
      Assert.DoesNotContain("4", Host.Out(d, "ts", "i"));   // S4 is dominated by every other, it never wins
      // the last solution, which dominates the three others, is reachable and wins
      var last = Host.Run("cs = Construct Solution", "cs.P = 0.1 | 0.2 | 0.3 | 0.4", "cs.O = 3; 4 | 4; 3 | 5; 5 | 1; 1", "ts = TS",
                          "ts.OS <- cs.OS", "flatten ts.OS", "ts.R = 5", "ts.N = 10", "ts.S = 9", "solve");
      Assert.Contains("3", Host.Out(last, "ts", "i"));

      d.Run(new[] { "menu pf \"Get All Fronts\"" });
      var ranks = ((IGH_Component)d.Objects["pf"]).Params.Output[1].VolatileData;
      Assert.Equal(2, ranks.PathCount);
      d.Run(new[] { "elite.T = 1", "solve" });
      Assert.Equal(new[] { "1,5", "2,3", "4,1" }, Objectives(d, "elite", "E").OrderBy(s => s));
    }

    [Fact]
    public void CrossoverAndMutationMakeNewUnevaluatedSolutions()
    {
      var d = Host.Run("a = Construct Solution", "a.P = 0.2; 0.8; 0.5; 0.3", "a.O = 1; 2", "b = Construct Solution",
                       "b.P = 0.6; 0.4; 0.9; 0.1", "b.O = 2; 1", "x = Simulated Binary Crossover", "x.A <- a.OS", "x.B <- b.OS",
                       "m = Mutate an Octopus Solution", "m.OS <- a.OS", "m.P = 1", "solve");
      var child = ((GH_OctoSolution)((IGH_Component)d.Objects["x"]).Params.Output[0].VolatileData.AllGoo.Single()).Value;
      var mutant = ((GH_OctoSolution)((IGH_Component)d.Objects["m"]).Params.Output[0].VolatileData.AllGoo.Single()).Value;
      Assert.Empty(child.Objectives);
      Assert.Empty(mutant.Objectives);
      Assert.NotEqual(new[] { 0.2, 0.8, 0.5, 0.3 }, child.getParameterList());
      Assert.NotEqual(new[] { 0.2, 0.8, 0.5, 0.3 }, mutant.getParameterList());
      Assert.All(mutant.getParameterList(), v => Assert.InRange(v, 0, 1));
      // values within [0;1] are mutated within [0;1], so a lone solution moves by small steps, not at random
      var lone = Host.Run("m = Mutate an Octopus Solution", "s = Construct Solution", "s.P = 0.5; 0.5; 0.5", "s.O = 1; 2", "m.OS <- s.OS",
                          "m.P = 1", "m.R = 0.9", "solve");
      var moved = ((GH_OctoSolution)((IGH_Component)lone.Objects["m"]).Params.Output[0].VolatileData.AllGoo.Single()).Value;
      Assert.All(moved.getParameterList(), v => Assert.InRange(v, 0.4, 0.6));
    }

    [Fact]
    public void DominanceNeedsOneStrictlyBetterObjective()
    {
      var d = Host.Run("a = Construct Solution", "a.O = 1; 2", "b = Construct Solution", "b.O = 1; 3", "c = Construct Solution",
                       "c.O = 1; 2", "ab = Check Pareto Dominance", "ab.A <- a.OS", "ab.B <- b.OS", "ba = Check Pareto Dominance",
                       "ba.A <- b.OS", "ba.B <- a.OS", "ac = Check Pareto Dominance", "ac.A <- a.OS", "ac.B <- c.OS", "solve");
      Assert.Equal("True", Host.Out(d, "ab", "D").Single());
      Assert.Equal("False", Host.Out(d, "ba", "D").Single());
      Assert.Equal("False", Host.Out(d, "ac", "D").Single());
    }

    [Fact]
    public void DuplicatesAreFoundWithinTheTolerance()
    {
      var d = Host.Run("cs = Construct Solution", "cs.P = 0.5; 0.5 | 0.5; 0.5000000000001 | 0.5; 0.501", "cs.O = 1 | 1 | 1",
                       "dup = Cull Duplicate Solutions", "dup.OS <- cs.OS", "flatten dup.OS", "solve");
      Assert.Equal(new[] { "1" }, Host.Out(d, "dup", "i"));
      d.Run(new[] { "dup.t = 0.01", "solve" });
      Assert.Equal(new[] { "2", "1" }, Host.Out(d, "dup", "i"));
    }

    [Fact]
    public void Spea2EliteOfACrowdedFrontDropsTheMostCrowded()
    {
      var d = Host.Run("cs = Construct Solution", "cs.P = 0.1 | 0.2 | 0.3 | 0.4 | 0.5 | 0.6 | 0.7 | 0.8 | 0.9 | 1",
                       "cs.O = 2; 9 | 3; 6 | 6; 3 | 9; 1 | 4; 7 | 3; 6 | 7; 8 | 8; 4 | 10; 10 | 5; 5", "elite = Cull Elite",
                       "elite.OS <- cs.OS", "flatten elite.OS", "elite.S = 3", "solve");
      // the front (2,9) (3,6) (5,5) (6,3) (9,1): (5,5) goes first, then (3,6)
      Assert.Equal(new[] { "2,9", "6,3", "9,1" }, Objectives(d, "elite", "E").OrderBy(s => s));
    }

    [Fact]
    public void Spea2EliteLargerThanTheFrontKeepsTheWholeFront()
    {
      var d = Run("elite = Cull Elite", "elite.OS <- cs.OS", "flatten elite.OS", "elite.S = 5", "solve");
      var elite = Objectives(d, "elite", "E");
      Assert.Equal(5, elite.Length);
      Assert.Equal(2, elite.Count(o => o == "2,3"));
      Assert.Contains("1,5", elite);
      Assert.Contains("4,1", elite);
      Assert.Contains("3,4", elite);   // the best dominated one fills the last place
    }
  }
}
