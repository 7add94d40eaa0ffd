using System;
using System.IO;
using System.Linq;
using Xunit;

using PluginTests;

namespace Octopus.Tests
{
  /// <summary>The NEAT network components with the SharpNeatLib replacement.</summary>
  public class NeatNetworkTests
  {
    static readonly string[] Random342 = { "rn = RN (octEvoLearn)", "rn.I = 3", "rn.O = 2", "rn.H = 4" };

    // bias 0, input 1, hidden 2 (SteepenedSigmoid), output 3 (Linear): 1 -> 2 weight 1.5, 2 -> 3 weight -2
    static readonly string[] HandBuilt =
    {
      "cn = ConsN (octEvoLearn)", "cn.I = {0,0,0}; {1,0,0}", "cn.O = {0,-2,0}", "cn.H = {0,-1,0}", "cn.IF = \"Linear\"; \"Linear\"",
      "cn.OF = \"Linear\"", "cn.HF = \"SteepenedSigmoid\"", "cn.CS = 1; 3", "cn.CE = 3; 2", "cn.W = 1.5; -2"
    };

    static double[] Numbers(GhRun.Definition d, string component, string output) =>
      Host.Out(d, component, output).Select(double.Parse).ToArray();

    [Fact]
    public void RandomNetworkHasTheAskedNeuronsAndEachHiddenOneSplitsAConnection()
    {
      var d = Host.Run(Random342.Concat(new[] { "dn = DeconN (octEvoLearn)", "dn.N <- rn.N", "solve" }).ToArray());
      Assert.Equal(4, Host.Out(d, "dn", "I").Length);   // the bias and three inputs
      Assert.Equal(4, Host.Out(d, "dn", "H").Length);
      Assert.Equal(2, Host.Out(d, "dn", "O").Length);
      Assert.Equal(4 * 2 + 4, Host.Out(d, "dn", "W").Length);
      Assert.Equal(Host.Out(d, "dn", "W").Length, Host.Out(d, "dn", "C").Length);
    }

    [Fact]
    public void AHandBuiltNetworkActivatesAsComputedByHand()
    {
      var d = Host.Run(HandBuilt.Concat(new[] { "ev = EvalN (octEvoLearn)", "ev.N <- cn.NG", "ev.I = 0.4", "solve" }).ToArray());
      double hidden = 1 / (1 + Math.Exp(-4.9 * 1.5 * 0.4));
      Assert.Equal(-2 * hidden, Numbers(d, "ev", "O").Single(), 5);
    }

    [Fact]
    public void MutateChangesSomeWeightsAndKeepsTheTopology()
    {
      var d = Host.Run(Random342.Concat(new[] { "mw = MutW (octEvoLearn)", "mw.N <- rn.N", "mw.S = 11", "a = DeconN (octEvoLearn)",
                                                "a.N <- rn.N", "b = DeconN (octEvoLearn)", "b.N <- mw.N", "solve" }).ToArray());
      var before = Numbers(d, "a", "W");
      var after = Numbers(d, "b", "W");
      Assert.Equal(before.Length, after.Length);
      Assert.Contains(Enumerable.Range(0, before.Length), i => before[i] != after[i]);
      Assert.All(after, w => Assert.InRange(w, -5, 5));
      // settings that jiggle every weight evenly by 0.1 move each by 0.1 at most
      d.Run(new[] { "set = SetAll (octEvoLearn)", "set.connectionMutationParams = 1; 0; 0; 1; 0; 0.1; 0", "mw.Settings <- set.Settings", "solve" });
      var jiggled = Numbers(d, "b", "W");
      Assert.All(Enumerable.Range(0, before.Length), i => Assert.InRange(jiggled[i] - before[i], -0.1, 0.1));
    }

    [Fact]
    public void ModifySetsWeightsAndDropsConnectionsUnderTheThreshold()
    {
      var d = Host.Run(HandBuilt.Concat(new[] { "mod = Crossover (octEvoLearn)", "mod.N <- cn.NG", "mod.W = 0.5; 3", "dn = DeconN (octEvoLearn)",
                                                "dn.N <- mod.N", "solve" }).ToArray());
      Assert.Equal(new[] { 0.5, 3 }, Numbers(d, "dn", "W"));
      d.Run(new[] { "mod.T = 1", "solve" });   // 0.5 falls under the threshold
      Assert.Equal(new[] { 3.0 }, Numbers(d, "dn", "W"));
    }

    [Fact]
    public void ObjectivesAndBehaviourOfAConstructedNetworkAreDeconstructed()
    {
      var d = Host.Run("g = Construct Network by Geometry (octEvoLearn)", "g.I = {0,0,0}; {1,0,0}", "g.O = {0,-1,0}",
                       "g.IF = \"Linear\"; \"Linear\"", "g.OF = \"Linear\"", "g.C = {1,0,0}>{0,-1,0}", "g.W = 2",
                       "g.Objectives = 0.3; 0.7", "g.BC = 1; 2; 3", "o = DeconNObj (octEvoLearn)", "o.N <- g.N", "solve");
      Assert.Equal(new[] { "0.3", "0.7" }, Host.Out(d, "o", "O"));
      Assert.Equal(new[] { "1", "2", "3" }, Host.Out(d, "o", "BC"));
      // The internalised points and curve are kept with the definition.
      string file = Path.Combine(Path.GetTempPath(), "neat-" + Path.GetRandomFileName() + ".gha");
      d.Run(new[] { "dn = DeconN (octEvoLearn)", "dn.N <- g.N", "save " + file, "load " + file, "solve" });
      Assert.Equal(new[] { "2" }, Host.Out(d, "dn", "W"));
    }

    [Fact]
    public void ANetworkIsSavedAndLoadedWithTheDefinition()
    {
      string file = Path.Combine(Path.GetTempPath(), "neat-" + Path.GetRandomFileName() + ".gha");
      var d = Host.Run(Random342.Concat(new[] { "keep = Network (oEL)", "keep.N <- rn.N", "ev = EvalN (octEvoLearn)", "ev.N <- keep.N",
                                                "ev.I = 0.5; -0.2; 0.9", "solve", "menu keep \"Internalise data\"" }).ToArray());
      string before = string.Join(";", Host.Out(d, "ev", "O"));
      d.Run(new[] { "save " + file, "load " + file, "rn.S = 5", "solve" });
      Assert.Equal(before, string.Join(";", Host.Out(d, "ev", "O")));
    }
  }
}
