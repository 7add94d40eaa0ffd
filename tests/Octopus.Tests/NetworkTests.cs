using System.IO;
using System.Linq;
using Xunit;

using PluginTests;

namespace Octopus.Tests
{
  /// <summary>Network Training Settings, Network Learning and Network Evaluate, with the Encog replacement.</summary>
  public class NetworkTests
  {
    static readonly string[] Product;   // y = x1 * x2 on 20 points, one hidden layer of 6 nodes

    static NetworkTests()
    {
      var lines = File.ReadAllLines(Path.Combine(Path.GetDirectoryName(typeof(NetworkTests).Assembly.Location), "network.ghdef"));
      Product = new[] { "nts = NTS (octSupervLearn)", "learn = NetLearn (octSupervLearn)", "learn.Settings <- nts.S",
                        "learn.Layers = 1", "learn.Nodes = 6" }
        .Concat(lines.Where(l => l.StartsWith("learn.Input") || l.StartsWith("learn.Output")).Take(2)).ToArray();
    }

    static GhRun.Definition Run(params string[] lines) => Host.Run(Product.Concat(lines).ToArray());

    [Fact]
    public void LearningLowersTheErrorAndTheNetworkEvaluatesNearTheTarget()
    {
      var d = Run("nts.MaxSteps = 20", "eval = EvalN (octSupervLearn)", "eval.Network <- learn.Network", "eval.I = 0.25; 0.48", "solve");
      var errors = Host.Out(d, "learn", "Err").Select(double.Parse).ToArray();
      Assert.True(errors.Last() < errors.First() / 2);
      Assert.InRange(double.Parse(Host.Out(d, "eval", "O").Single()), 0.12 - 0.05, 0.12 + 0.05);
    }

    [Fact]
    public void TrainingStopsAtTheStepLimitAndAtTheErrorLimit()
    {
      var d = Run("nts.MaxSteps = 5", "solve");
      Assert.Equal("5", Host.Out(d, "learn", "Iter").Single());
      Assert.Equal(4, Host.Out(d, "learn", "Err").Length);
      d.Run(new[] { "nts.MaxSteps = 0", "nts.MaxTime = 0", "nts.MinErr = 0.01", "solve" });
      var errors = Host.Out(d, "learn", "Err").Select(double.Parse).ToArray();
      Assert.True(errors.Last() <= 0.01);
      Assert.True(errors.Take(errors.Length - 1).All(e => e > 0.01));
    }

    [Fact]
    public void ATrainedNetworkIsSavedAndLoadedWithTheDefinition()
    {
      string file = Path.Combine(Path.GetTempPath(), "net-" + Path.GetRandomFileName() + ".gha");
      var d = Run("nts.MaxSteps = 5", "keep = Network (octSupervLearn)", "keep.Network <- learn.Network",
                  "eval = EvalN (octSupervLearn)", "eval.Network <- keep.Network", "eval.I = 0.25; 0.48", "solve",
                  "menu keep \"Internalise data\"");
      string before = Host.Out(d, "eval", "O").Single();
      d.Run(new[] { "save " + file, "load " + file, "learn.Seed = 7", "solve" });
      Assert.Equal(before, Host.Out(d, "eval", "O").Single());
      // stored network data that cannot be read fails the read
      var corrupt = new GH_IO.Serialization.GH_Chunk("network");
      corrupt.SetString("GH_EncogANN_binary", System.Convert.ToBase64String(new byte[] { 1, 2, 3 }));
      Assert.False(new Octopus.ghEncog.GH_EncogANN().Read(corrupt));
    }
  }
}
