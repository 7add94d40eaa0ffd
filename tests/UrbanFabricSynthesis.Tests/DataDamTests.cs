using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Xunit;

using PluginTests;

namespace UrbanFabricSynthesis.Tests
{
  public class DataDamTests
  {
    static string[] Data(GhRun.Definition d, string name) =>
      ((IGH_Component)d.Objects[name]).Params.Output[0].VolatileData.AllGoo.Select(g => g.ToString()).ToArray();

    [Fact]
    public void ClosedDamKeepsTheOldDataAndHoldsBackDownstream()
    {
      var d = Host.Run("dam = DataDam", "dam.A = 1; 2; 3", "dam.T = true", "next = DataDam", "next.A <- dam.A", "solve",
                       "dam.T = false", "solve", "dam.A = 4; 5", "solve");
      Assert.Equal(new[] { "1", "2", "3" }, Data(d, "dam"));
      Assert.Equal(new[] { "1", "2", "3" }, Data(d, "next"));
      Assert.DoesNotContain(d.Objects["next"], d.Document.SolvedObjects);

      d.Run(new[] { "dam.T = true", "solve" });
      Assert.Equal(new[] { "4", "5" }, Data(d, "next"));
      Assert.Contains(d.Objects["next"], d.Document.SolvedObjects);
    }
  }
}
