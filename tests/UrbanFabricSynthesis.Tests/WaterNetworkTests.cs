using System;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Xunit;

using PluginTests;

namespace UrbanFabricSynthesis.Tests
{
  /// <summary>WriteHydroNet, ReadHydroNet and AnalyseHydroNet through the Epanet replacement and epanet-js.</summary>
  public class WaterNetworkTests
  {
    // A reservoir feeds a pump to A; pipes A-B, B-C, B-D, C-T, D-T, A-D; a tank T; consumers at B, C, D.
    static GhRun.Definition Run(string name, params string[] lines) => Host.Run(new[]
    {
      "write = WriteHN", "write.F = \"" + name + "\"",
      "write.P = {0,0,50}>{100,0,40}; {100,0,40}>{200,0,40}; {200,0,40}>{300,0,40}; {200,0,40}>{200,100,40}; {300,0,40}>{300,100,55}; {200,100,40}>{300,100,55}; {100,0,40}>{200,100,40}",
      "write.PID = 0", "write.PH = 5", "write.C = {200,0,40}; {300,0,40}; {200,100,40}", "write.Dem = 2; 3; 1.5",
      "write.T = {300,100,55}", "write.Res = {0,0,50}"
    }.Concat(lines).ToArray());

    static string Name() => "hn-" + Path.GetRandomFileName().Replace(".", "");

    [Fact]
    public void WriteMergesLineEndsIntoNodesAndWritesTheNetworkFile()
    {
      string name = Name();
      var d = Run(name, "solve");
      string path = Host.Out(d, "write", "P").Single();
      Assert.Equal(Path.Combine(Path.GetTempPath(), name + ".inp"), path);
      string text = File.ReadAllText(path);
      Assert.Contains("[PUMPS]", text);
      Assert.Contains("POWER 5", text);
      Assert.Equal(new[] { "2", "3", "4" }, Host.Out(d, "write", "NID"));   // consumers snapped to B, C, D
      Assert.Equal(new[] { "5" }, Host.Out(d, "write", "CID"));             // the tank
      Assert.Equal(new[] { "0" }, Host.Out(d, "write", "CC"));              // the reservoir
    }

    [Fact]
    public void UnderADecimalCommaTheFileStillWritesPoints()
    {
      var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
      System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
      try
      {
        string text = File.ReadAllText(Host.Out(Run(Name(), "solve"), "write", "P").Single());
        Assert.Contains("1.5", text);   // the demand at D
        Assert.DoesNotContain("1,5", text);
      }
      finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
    }

    [Fact]
    public void ConsumersWithNoLinesAreLeftOutAndTheFileIsWritten()
    {
      var d = Host.Run("write = WriteHN", "write.F = \"" + Name() + "\"", "write.C = {200,0,40}; {300,0,40}", "write.Dem = 2; 3", "solve");
      Assert.True(File.Exists(Host.Out(d, "write", "P").Single()));
      Assert.Contains(((IGH_Component)d.Objects["write"]).RuntimeMessages(GH_RuntimeMessageLevel.Warning), m => m.Contains("left out"));
    }

    [Fact]
    public void ReadGivesTheLinksNodesAndSolidsThatWereDrawn()
    {
      var d = Run(Name(), "read = ReadHN", "read.P <- write.P", "solve");
      Assert.Equal(7, Host.Out(d, "read", "L").Length);
      Assert.Equal(new[] { "0", "0", "0", "0", "1", "2" }, Host.Out(d, "read", "NT"));
      Assert.Single(Host.Out(d, "read", "Pu"));
      Assert.Equal(6, Host.Out(d, "read", "Pi").Length);
      Assert.Single(Host.Out(d, "read", "Ta"));
      Assert.Single(Host.Out(d, "read", "Re"));
    }

    [Fact]
    public void AnalyseSimulatesAndReports()
    {
      string name = Name();
      var d = Run(name, "analyse = AnalyseHN", "analyse.P <- write.P", "analyse.S = 3", "solve");
      Assert.Equal(new[] { "0", "0", "0", "0", "0", "0", "1" }, Host.Out(d, "analyse", "LT"));
      Assert.Equal(new[] { "1", "2", "3", "4", "0", "5" }, Host.Out(d, "analyse", "ID"));
      Assert.True(File.Exists(Path.Combine(Path.GetTempPath(), name + ".rpt")));
      Assert.Contains("E P A N E T", File.ReadAllText(Path.Combine(Path.GetTempPath(), name + ".rpt")));
    }

    [Fact]
    public void FlowsBalanceAtEveryJunction()
    {
      var d = Run(Name(), "analyse = AnalyseHN", "analyse.P <- write.P", "analyse.S = 3", "solve");
      var component = (IGH_Component)d.Objects["analyse"];
      var links = component.Params.Output[0].VolatileData;
      var nodes = component.Params.Output[2].VolatileData;
      string[] ids = Host.Out(d, "analyse", "ID");
      // Link i of the file (pipes 1..6 in order, then pump 0) joins these node ids.
      var ends = new[] { ("1", "2"), ("2", "3"), ("2", "4"), ("3", "5"), ("4", "5"), ("1", "4"), ("0", "1") };
      double Flow(int link) => double.Parse(links.get_Branch(new GH_Path(link))[0].ToString());
      foreach (var junction in new[] { "1", "2", "3", "4" })
      {
        double net = Enumerable.Range(0, ends.Length).Sum(l => ends[l].Item2 == junction ? Flow(l) : ends[l].Item1 == junction ? -Flow(l) : 0);
        double demand = double.Parse(nodes.get_Branch(new GH_Path(Array.IndexOf(ids, junction)))[0].ToString());
        Assert.Equal(demand, net, 3);
      }
    }
  }
}
