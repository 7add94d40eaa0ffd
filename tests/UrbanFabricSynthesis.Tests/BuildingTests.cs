using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;

using PluginTests;

namespace UrbanFabricSynthesis.Tests
{
  /// <summary>Buildable areas and buildings on a block of four plots along its street edge (y = 0).</summary>
  public class BuildingTests
  {
    const string Block = "{0,0,0}>{80,0,0}>{80,60,0}>{0,60,0}>{0,0,0}";
    const string Plots = "{0,0,0}>{20,0,0}>{20,30,0}>{0,30,0}>{0,0,0}; {20,0,0}>{40,0,0}>{40,30,0}>{20,30,0}>{20,0,0}; " +
                         "{40,0,0}>{60,0,0}>{60,30,0}>{40,30,0}>{40,0,0}; {60,0,0}>{80,0,0}>{80,30,0}>{60,30,0}>{60,0,0}";

    static GhRun.Definition Areas(string plots = Plots, string block = Block) =>
      Host.Run("ba = BA", "ba.Pl = " + plots, "ba.Bl = " + block, "ba.RS = 5", "ba.SS = 2", "ba.BS = 4", "solve");

    static GhRun.Definition Buildings(int type, params string[] more) =>
      Host.Run(new[] { "ba = BA", "ba.Pl = " + Plots, "ba.Bl = " + Block, "ba.RS = 5", "ba.SS = 2", "ba.BS = 4",
        "bg = BG", "bg.BA <- ba.BA", "bg.Pl = " + Plots, "bg.Bl = " + Block, "bg.D = 8", "bg.Len = 12", "bg.T = " + type,
        "bg.FAR = 1.2", "bg.FH = 3" }.Concat(more).Concat(new[] { "solve" }).ToArray());

    static List<Polyline> Curves(GhRun.Definition d, string component, string output) =>
      ((IGH_Component)d.Objects[component]).Params.Output.First(p => p.NickName == output).VolatileData.AllGoo
        .Select(g => { ((GH_Curve)g).Value.TryGetPolyline(out var pl); return pl; }).ToList();

    static double Area(Polyline p) => AreaMassProperties.Compute(new PolylineCurve(p)).Area;

    static void AssertBox(Polyline p, double x0, double x1, double y0, double y1)
    {
      Assert.Equal(new[] { x0, x1, y0, y1 }, new[] { p.Min(q => q.X), p.Max(q => q.X), p.Min(q => q.Y), p.Max(q => q.Y) });
      Assert.Equal((x1 - x0) * (y1 - y0), Area(p), 6);
    }

    static bool Inside(Polyline inner, Polyline outer) =>
      inner.All(q => { var c = new PolylineCurve(outer).Contains(q); return c == PointContainment.Inside || c == PointContainment.Coincident; });

    [Fact]
    public void BuildableAreaKeepsTheRoadSideAndBackSetbacks()
    {
      var areas = Curves(Areas(), "ba", "BA");
      Assert.Equal(4, areas.Count);
      AssertBox(areas[1], 22, 38, 5, 26);   // side 2 left and right, road 5 at y = 0, back 4 at y = 30
    }

    [Fact]
    public void EdgesAreLabelledByTheRoadEdgesTheyFace()
    {
      // the corner plot has two road edges (its others take the side setback); a plot away from the block's edge has
      // none, and all its edges take the back setback
      var areas = Curves(Areas(Plots + "; {30,40,0}>{50,40,0}>{50,55,0}>{30,55,0}>{30,40,0}"), "ba", "BA");
      AssertBox(areas[0], 5, 18, 5, 28);
      AssertBox(areas[4], 34, 46, 44, 51);
      // a street edge of two segments (a vertex at x = 30) leaves the back edge its back setback
      AssertBox(Curves(Areas("{20,0,0}>{30,0,0}>{40,0,0}>{40,30,0}>{20,30,0}>{20,0,0}"), "ba", "BA")[0], 22, 38, 5, 26);
    }

    [Fact]
    public void AnOpenPlotIsLeftOutWithAWarning()
    {
      var d = Areas(Plots.Substring(0, Plots.LastIndexOf('>')));
      Assert.Equal(3, Curves(d, "ba", "BA").Count);
      Assert.Contains(((IGH_Component)d.Objects["ba"]).RuntimeMessages(GH_RuntimeMessageLevel.Warning), m => m.Contains("not closed"));
    }

    [Fact]
    public void APlotTheSideSetbacksUseUpIsLeftOutWithAWarning()
    {
      var d = Areas("{20,0,0}>{23,0,0}>{23,30,0}>{20,30,0}>{20,0,0}; {23,0,0}>{43,0,0}>{43,30,0}>{23,30,0}>{23,0,0}");
      AssertBox(Curves(d, "ba", "BA").Single(), 25, 41, 5, 26);
      Assert.Contains(((IGH_Component)d.Objects["ba"]).RuntimeMessages(GH_RuntimeMessageLevel.Warning), m => m.Contains("could not be computed"));
    }

    [Fact]
    public void ABlockThatIsNotAPolygonIsLeftOutAndTheNextBlockGoesOn()
    {
      const string Blocks = "{0,100,0}>{80,100,0}; " + Block, Plot = "{20,0,0}>{40,0,0}>{40,30,0}>{20,30,0}>{20,0,0}";
      var d = Host.Run("ba = BA", "ba.Pl = " + Plot, "ba.Bl = " + Blocks, "ba.RS = 5", "ba.SS = 2", "ba.BS = 4",
        "bg = BG", "bg.BA <- ba.BA", "bg.Pl = " + Plot, "bg.Bl = " + Blocks, "bg.D = 8", "bg.Len = 12", "solve");
      AssertBox(Curves(d, "ba", "BA").Single(), 22, 38, 5, 26);
      AssertBox(Curves(d, "bg", "B").Single(), 24, 36, 5, 13);
      Assert.Contains(((IGH_Component)d.Objects["bg"]).RuntimeMessages(GH_RuntimeMessageLevel.Warning), m => m.Contains("not a polyline"));
    }

    [Fact]
    public void ABuildableAreaThatIsNotAPolygonIsItsPlotsOnlyEntryAndTheNextPlotKeepsItsOwn()
    {
      // a line lies first among the buildable areas, inside the first plot
      var d = Host.Run("bg = BG", "bg.BA = {2,10,0}>{16,10,0}; {2,5,0}>{2,26,0}>{18,26,0}>{18,5,0}>{2,5,0}; " +
        "{22,5,0}>{22,26,0}>{38,26,0}>{38,5,0}>{22,5,0}", "bg.Pl = " + Plots.Substring(0, Plots.IndexOf("; {40")),
        "bg.Bl = " + Block, "bg.D = 8", "bg.Len = 12", "bg.FAR = 1.2", "bg.FH = 3", "solve");
      AssertBox(Curves(d, "bg", "B").Single(), 24, 36, 5, 13);
      Assert.Equal("{0;1}", ((IGH_Component)d.Objects["bg"]).Params.Output.First(p => p.NickName == "F").VolatileData.Paths.Single().ToString());
    }

    [Fact]
    public void SingleBuildingsStandAtTheRoadEdgeWithFloorsFromTheTargetRatio()
    {
      var d = Buildings(0);
      var footprints = Curves(d, "bg", "B");
      AssertBox(footprints[1], 24, 36, 5, 13);
      var areas = Curves(d, "ba", "BA");
      Assert.All(footprints.Zip(areas, (f, a) => Inside(f, a)), Assert.True);
      // floors = ceil(600 x 1.2 / 96) = 8, height 8 x 3, achieved ratio 8 x 96 / 600, gross floor area 8 x 96
      Assert.Equal(new[] { "8", "8", "8", "8" }, Host.Out(d, "bg", "F"));
      Assert.Equal("24", Host.Out(d, "bg", "H")[1]);
      Assert.Equal("1.28", Host.Out(d, "bg", "FAR")[1]);
      Assert.Equal("768", Host.Out(d, "bg", "GFA")[1]);
      // a plot away from the block's edge has no road edge: its building stands at its longest side
      const string Inner = "{30,40,0}>{50,40,0}>{50,55,0}>{30,55,0}>{30,40,0}";
      AssertBox(Curves(Buildings(0, "ba.Pl = " + Inner, "bg.Pl = " + Inner, "bg.D = 4"), "bg", "B").Single(), 34, 46, 47, 51);
    }

    [Fact]
    public void ABuildingAtAGivenPointKeepsItsCentreThereWhenTurned()
    {
      var d = Buildings(0, "bg.L = {30,18,0}", "bg.O = 0.5");
      var footprint = Curves(d, "bg", "B")[1];
      var centre = footprint.Take(4).Aggregate(Point3d.Origin, (c, q) => c + q / 4);
      Assert.True(centre.DistanceTo(new Point3d(30, 18, 0)) < 1e-6);
      Assert.Equal(96, Area(footprint), 4);
      Assert.Equal(0.5, Math.Atan2(footprint[1].Y - footprint[2].Y, footprint[1].X - footprint[2].X) % Math.PI, 6);
      // points given in one list: each plot takes the point inside it
      var first = Curves(Buildings(0, "bg.L = {45,18,0}; {12,18,0}"), "bg", "B")[0];
      Assert.True(first.Take(4).Aggregate(Point3d.Origin, (c, q) => c + q / 4).DistanceTo(new Point3d(12, 18, 0)) < 1e-6);
    }

    [Fact]
    public void RowsRunThroughTheAreaAndPerimeterBlocksFollowEveryRoadEdge()
    {
      var rows = Buildings(1);
      AssertBox(Curves(rows, "bg", "B")[1], 22, 38, 5, 13);
      Assert.Equal("6", Host.Out(rows, "bg", "F")[1]);   // ceil(720 / 128)
      var perimeter = Buildings(2);
      var corner = Curves(perimeter, "bg", "B")[0];
      Assert.Equal(13 * 8 + 8 * 15, Area(corner), 4);   // an L along the two road edges
      Assert.Equal("4", Host.Out(perimeter, "bg", "F")[0]);   // ceil(720 / 224)
      // a plot with road edges on both sides gets two blocks; the next plot keeps its own figures
      const string Through = "{20,0,0}>{40,0,0}>{40,60,0}>{20,60,0}>{20,0,0}; {40,0,0}>{60,0,0}>{60,30,0}>{40,30,0}>{40,0,0}";
      var two = Buildings(2, "ba.Pl = " + Through, "bg.Pl = " + Through);
      Assert.Equal(new[] { "6", "6" }, Host.Out(two, "bg", "F"));   // ceil(1440 / 256), ceil(720 / 128)
      Assert.Equal(new[] { "1536", "768" }, Host.Out(two, "bg", "GFA"));
      // the road edge (40,0)-(0,0) runs on, nearly straight, into an inner edge: the block ends where the road edge does
      const string Bent = "{0,0,0}>{40,0,0}>{80,1.2,0}>{80,30,0}>{0,30,0}>{0,0,0}";
      var bent = Host.Run("bg = BG", "bg.BA = " + Bent, "bg.Pl = " + Bent, "bg.Bl = {0,0,0}>{40,0,0}>{40,-20,0}>{120,-20,0}>{120,60,0}>{0,60,0}>{0,0,0}",
        "bg.D = 8", "bg.T = 2", "solve");
      Assert.Equal(40 * 8 + 8 * 22, Area(Curves(bent, "bg", "B").Single()), 4);
    }
  }
}
