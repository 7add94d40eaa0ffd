using System;
using System.Linq;
using Grasshopper.Kernel;
using Xunit;

using PluginTests;

namespace UrbanFabricSynthesis.Tests
{
  public class TerrainAndVisibilityTests
  {
    static double[] Numbers(GhRun.Definition d, string component, string output) =>
      Host.Out(d, component, output).Select(double.Parse).ToArray();

    const string Valley = "{0,0,9}>{0,5,8}>{0,10,9} / {5,0,7}>{5,5,5}>{5,10,7} / {10,0,5}>{10,5,2}>{10,10,5}";

    [Fact]
    public void FlowPathsRunDownhillAndJoinWhereTheyMeet()
    {
      var d = Host.Run("f = FlowP", "f.S = " + Valley, "f.H = 5", "f.W = 5", "solve");
      var raw = Host.Out(d, "f", "P");
      var joined = Host.Out(d, "f", "JP");
      Assert.Equal("{0,0,9} > {2.5,2.5,7.25} > {5,5,5} > {7.5,5,3.5} > {10,5,2}", raw[0]);
      // The second path runs into the first at the valley's middle and is joined to its lower part.
      Assert.Equal("{0,10,9} > {2.5,7.5,7.25} > {5,5,5}", raw[1]);
      Assert.Equal("{0,10,9} > {2.5,7.5,7.25} > {5,5,5} > {7.5,5,3.5} > {10,5,2}", joined[1]);
      // In a bowl the second path ends at the pit where the first ends: there is nothing to join.
      d = Host.Run("f = FlowP", "f.S = {0,0,5}>{0,5,5}>{0,10,5} / {5,0,5}>{5,5,0}>{5,10,5} / {10,0,5}>{10,5,5}>{10,10,5}",
                   "f.H = 5", "f.W = 5", "solve");
      Assert.Equal("{0,2.5,5} > {2.5,5,2.5} > {5,5,0}", Host.Out(d, "f", "JP")[1]);
      // A step near zero rebuilds the surface with the fewest points it can have.
      d = Host.Run("f = FlowP", "f.S = " + Valley, "f.St = 0.1", "f.H = 5", "f.W = 5", "solve");
      Assert.Equal("Brep on Surface (2 x 2 points)", Host.Out(d, "f", "S").Single());
    }

    [Fact]
    public void IsovistOfTwoObserversGivesSeventeenMeasuresEach()
    {
      var d = Host.Run("i = Iso2D", "i.O = {0,0,0}; {20,0,0}", "i.Obs = {-1,3,0}>{1,3,0}", "i.R = 10", "i.A = 180", "solve");
      Assert.Equal(2, Host.Out(d, "i", "I").Length);
      var first = ((IGH_Component)d.Objects["i"]).Params.Output[3].VolatileData.get_Branch(new Grasshopper.Kernel.Data.GH_Path(0));
      var second = ((IGH_Component)d.Objects["i"]).Params.Output[3].VolatileData.get_Branch(new Grasshopper.Kernel.Data.GH_Path(1));
      Assert.Equal(17, first.Count);
      // The second observer sees an open half disc of radius 10 (to within the 1 degree rays).
      Assert.Equal(Math.PI * 50, double.Parse(second[0].ToString()), 0);
      // The first loses the shadow of the wall in front of it, and it sees the wall end on: occlusivity > 0.
      Assert.True(double.Parse(first[0].ToString()) < Math.PI * 50 - 5);
      Assert.True(double.Parse(first[6].ToString()) > 0);
    }

    [Fact]
    public void IsovistInTheMiddleOfASquareRoomIsTheRoom()
    {
      var d = Host.Run("i = Iso2D", "i.O = {5,5,0}",
        "i.Obs = {0,0,0}>{10,0,0}; {10,0,0}>{10,10,0}; {10,10,0}>{0,10,0}; {0,10,0}>{0,0,0}", "i.R = 50", "solve");
      var m = Numbers(d, "i", "VA");
      Assert.Equal(100, m[0], 6);            // area
      Assert.Equal(40, m[2], 6);             // perimeter
      Assert.Equal(Math.PI / 4, m[3], 6);    // compactness
      Assert.Equal(0, m[6], 6);              // occlusivity
      Assert.Equal(5, m[7], 6);              // min radial
      Assert.Equal(Math.Sqrt(50), m[8], 6);  // max radial
      Assert.Equal(1, m[14], 6);             // elongation
    }
  }
}
