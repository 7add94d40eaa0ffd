using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Xunit;

using PluginTests;

namespace UrbanFabricSynthesis.Tests
{
  /// <summary>Street networks, slicing trees, blocks and parcels.</summary>
  public class StreetNetworkTests
  {
    const string Site = "{0,0,0}>{1000,0,0}>{1000,800,0}>{0,800,0}>{0,0,0}";
    const string Grid = "{0,0,0}>{400,0,0}; {400,0,0}>{400,300,0}; {400,300,0}>{0,300,0}; {0,300,0}>{0,0,0}; {200,0,0}>{200,300,0}; {0,150,0}>{400,150,0}; {400,150,0}>{500,150,0}";

    static List<Polyline> Curves(GhRun.Definition d, string component, string output) =>
      ((IGH_Component)d.Objects[component]).Params.Output.First(p => p.NickName == output).VolatileData.AllGoo
        .Select(g => { ((GH_Curve)g).Value.TryGetPolyline(out var pl); return pl; }).ToList();

    static List<Line> Lines(GhRun.Definition d, string component, string output) =>
      ((IGH_Component)d.Objects[component]).Params.Output.First(p => p.NickName == output).VolatileData.AllGoo
        .Select(g => g is GH_Line l ? l.Value : ((GH_Curve)g).Value is LineCurve lc ? lc.Line : default(Line)).ToList();

    static double Area(Polyline p) => Math.Abs(Enumerable.Range(0, p.Count - 1).Sum(i => p[i].X * p[i + 1].Y - p[i + 1].X * p[i].Y)) / 2;

    static bool Inside(Point3d p, Polyline poly, double tolerance = 1e-6)
    {
      var c = new PolylineCurve(poly).Contains(p);
      return c == PointContainment.Inside || c == PointContainment.Coincident
        || Enumerable.Range(0, poly.Count - 1).Any(i => new LineCurve(poly[i], poly[i + 1]).ClosestPoint(p, out double t) && new LineCurve(poly[i], poly[i + 1]).PointAt(t).DistanceTo(p) < tolerance);
    }

    [Fact]
    public void CustomizedParametersSetTheLeafCountOfTheSlicingTree()
    {
      var d = Host.Run("cp = CP", "cp.Seed = 7", "cp.nC = 12", "rs = RsTree", "rs.CP <- cp.CP", "rs.B = " + Site, "solve");
      Assert.Equal(12, Curves(d, "rs", "R").Count);
      d.Run(new[] { "cp.nC = 5", "solve" });
      Assert.Equal(5, Curves(d, "rs", "R").Count);
    }

    [Fact]
    public void SlicingTreeLeavesFillTheSite()
    {
      var d = Host.Run("rs = RsTree", "rs.CP = 0", "rs.B = " + Site, "solve");
      var leaves = Curves(d, "rs", "R");
      Assert.Equal(20, leaves.Count);   // the default count of children
      Assert.Equal(800000, leaves.Sum(Area), 3);
    }

    [Fact]
    public void ForestStreetsGrowFromTheAxisInsideTheBoundary()
    {
      var d = Host.Run("cp = CP", "cp.nC = 12", "f = SynForest", "f.CP <- cp.CP", "f.B = " + Site, "f.A = {100,400,0}>{900,400,0}", "solve");
      var streets = Lines(d, "f", "S");
      Assert.True(streets.Count > 2);
      Assert.Contains(streets, l => Math.Abs(l.FromY - 400) < 1e-9 && Math.Abs(l.ToY - 400) < 1e-9 && Math.Abs(l.ToX - 1000) < 1e-9);
      Assert.All(streets, l => Assert.True(l.FromX >= -1e-6 && l.ToX <= 1000 + 1e-6 && l.FromY >= -1e-6 && l.ToY <= 800 + 1e-6));
    }

    [Fact]
    public void StreetNetworkGrowsFromTheInitialStreetsInsideTheBorder()
    {
      var d = Host.Run("n = SNGen", "n.B = " + Site, "n.IS = {300,400,0}>{700,400,0}; {500,250,0}>{500,550,0}", "n.MinL = 60", "n.LR = 60",
                       "n.MinD = 40", "n.TD = 4", "n.S = 11", "solve");
      var streets = Lines(d, "n", "S");
      Assert.True(streets.Count > 10);
      var border = new Polyline { new Point3d(0, 0, 0), new Point3d(1000, 0, 0), new Point3d(1000, 800, 0), new Point3d(0, 800, 0), new Point3d(0, 0, 0) };
      Assert.All(streets, l => Assert.True(Inside(l.From, border) && Inside(l.To, border)));
      Assert.Contains(streets, l => l.From == new Point3d(300, 400, 0) || l.To == new Point3d(300, 400, 0));
    }

    [Fact]
    public void AStreetJoinedToANearbyJunctionCrossesNoOtherStreet()
    {
      var d = Host.Run("n = SNGen", "n.B = {500,0,0}>{1000,350,0}>{800,900,0}>{200,900,0}>{0,350,0}>{500,0,0}",
                       "n.IS = {300,400,0}>{700,400,0}; {500,250,0}>{500,550,0}", "n.MinL = 60", "n.LR = 60", "n.MinD = 40", "n.TD = 4", "n.S = 21", "solve");
      var streets = Lines(d, "n", "S");
      // the two initial streets cross each other as given; no other pair crosses
      Func<Line, bool> initial = l => l.FromY == 400 && l.ToY == 400 || l.FromX == 500 && l.ToX == 500;
      foreach (var a in streets)
        foreach (var b in streets.Where(b => !(initial(a) && initial(b))))
          Assert.False(Intersection.LineLine(a, b, out double ta, out double tb) && ta > 1e-6 && ta < 1 - 1e-6 && tb > 1e-6 && tb < 1 - 1e-6, $"{a} crosses {b}");
    }

    [Fact]
    public void BlocksAreTheFacesTheSegmentsEnclose()
    {
      var d = Host.Run("b = Blocks", "b.B = {-10,-10,0}>{450,-10,0}>{450,310,0}>{-10,310,0}>{-10,-10,0}", "b.S = " + Grid, "solve");
      var blocks = Curves(d, "b", "B");
      Assert.Equal(4, blocks.Count);   // the dead end to x = 500 bounds none
      Assert.All(blocks, b => Assert.Equal(30000, Area(b), 6));
      var segments = Grid.Split(';').Select(s => GhRun.Values.Parse(s.Trim())).Cast<Line>().ToList();
      foreach (var block in blocks)
        for (int i = 0; i + 1 < block.Count; i++)
          Assert.Contains(segments, s => new LineCurve(s).ClosestPoint(block[i], out double t) && new LineCurve(s).PointAt(t).DistanceTo(block[i]) < 1e-6
                                         && new LineCurve(s).ClosestPoint(block[i + 1], out double u) && new LineCurve(s).PointAt(u).DistanceTo(block[i + 1]) < 1e-6);
    }

    [Fact]
    public void ParcelsFillTheirBlocksAndFaceTheStreets()
    {
      var d = Host.Run("b = Blocks", "b.B = {-10,-10,0}>{450,-10,0}>{450,310,0}>{-10,310,0}>{-10,-10,0}", "b.S = " + Grid,
                       "p = Parcels", "p.B <- b.B", "p.W = 40", "p.Sc = 1", "solve");
      var blocks = Curves(d, "b", "B");
      var parcels = Curves(d, "p", "P");
      Assert.Equal(20, parcels.Count);
      Assert.Equal(blocks.Sum(Area), parcels.Sum(Area), 6);
      Assert.All(parcels, p => Assert.Contains(blocks, b => p.All(v => Inside(v, b))));
      Assert.All(parcels, p => Assert.Equal(40 * 150, Area(p), 6));
    }

    [Fact]
    public void ABlockUnderTheLeastAreaIsKeptWholeAtTheDefaultScale()
    {
      var d = Host.Run("p = Parcels", "p.B = {0,0,0}>{30,0,0}>{30,30,0}>{0,30,0}>{0,0,0}", "solve");
      var parcels = Curves(d, "p", "P");
      Assert.Single(parcels);
      Assert.Equal(900, Area(parcels[0]), 6);
    }
  }
}
