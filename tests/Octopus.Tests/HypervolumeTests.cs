using System.Linq;
using Grasshopper.Kernel;
using Octopus.Explicit;
using Xunit;

using PluginTests;

namespace Octopus.Tests
{
  /// <summary>Hypervolume, contributions, remapping, diversity and nearest neighbours.</summary>
  public class HypervolumeTests
  {
    // A staircase (1,3), (2,2), (3,1) and one dominated solution (3,3).
    static readonly string[] Staircase =
    {
      "cs = Construct Solution", "cs.P = 0.1; 0.9 | 0.5; 0.5 | 0.9; 0.1 | 0.8; 0.8", "cs.O = 1; 3 | 2; 2 | 3; 1 | 3; 3"
    };

    static GhRun.Definition Run(params string[] lines) => Host.Run(Staircase.Concat(lines).ToArray());

    [Fact]
    public void HypervolumeOfTheStaircaseAndTheReferenceCheck()
    {
      var d = Run("hv = Hypervolume", "hv.OS <- cs.OS", "flatten hv.OS", "hv.R = 2", "solve");
      Assert.Equal(0.8125, double.Parse(Host.Out(d, "hv", "HV").Single()), 9);   // 3.25 scaled by 1/2 per objective
      Assert.Single(Host.Out(d, "hv", "N"));
      d.Run(new[] { "hv.R = 0.5", "solve" });
      Assert.Contains("Reference Point must be outside 0;1", ((IGH_Component)d.Objects["hv"]).RuntimeMessages(GH_RuntimeMessageLevel.Error));
    }

    [Fact]
    public void ContributionsAreTheExclusiveBoxes()
    {
      var d = Run("c = HV+", "c.OS <- cs.OS", "flatten c.OS", "c.R = 2", "solve");
      var hv = Host.Out(d, "c", "HV+").Select(double.Parse).ToArray();
      Assert.Equal(new[] { 0.5, 0.25, 0.5 }, hv.Select(v => System.Math.Round(v, 2)));
    }

    [Fact]
    public void RemapMapsTheObjectivesIntoTheDomain()
    {
      var d = Run("r = Remap Objectives", "r.OS <- cs.OS", "flatten r.OS", "r.T = 0 To 10", "o = Deconstruct Solution", "o.OS <- r.OS", "solve");
      Assert.Equal(new[] { "0", "10", "5", "5", "10", "0", "10", "10" }, Host.Out(d, "o", "O"));
    }

    [Fact]
    public void DiversityIsTheNegativeSpreadToTheNearestNeighbours()
    {
      var d = Run("v = Compute Diversity", "v.OS <- cs.OS", "flatten v.OS", "o = Deconstruct Solution", "o.OS <- v.OS", "solve");
      var objectives = Host.Out(d, "o", "O").Select(double.Parse).ToArray();
      Assert.Equal(new[] { -0.82, -0.5, -0.82, -0.68 }, new[] { objectives[2], objectives[5], objectives[8], objectives[11] }.Select(v => System.Math.Round(v, 6)));
    }

    [Fact]
    public void NearestNeighboursOfASetInADistinctCloud()
    {
      var d = Host.Run("nn = MD NearN", "nn.S = 0; 0 | 5; 5", "nn.C = 0; 1 | 4; 4 | 9; 9 | 0.5; 0 | 6; 5", "nn.NN = 2", "solve");
      var tree = ((IGH_Component)d.Objects["nn"]).Params.Output[0].VolatileData;
      Assert.Equal(new[] { "3", "0" }, tree.get_Branch(tree.Paths[0]).Cast<object>().Select(g => g.ToString()));
      Assert.Equal(new[] { "4", "1" }, tree.get_Branch(tree.Paths[1]).Cast<object>().Select(g => g.ToString()));
    }

    [Fact]
    public void ExactHypervolumeInThreeObjectives()
    {
      // Three boxes of 0.25 from the origin; each pair and all three overlap in the cube of side 0.5:
      // 0.75 - 3 * 0.125 + 0.125 = 0.5.
      var front = new[] { new[] { 1, 0.5, 0.5 }, new[] { 0.5, 1, 0.5 }, new[] { 0.5, 0.5, 1.0 } };
      Assert.Equal(0.5, new HypervolumeExact().calculateHypervolume(front, 3, 3), 12);
    }
  }
}
