using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Xunit;

using PluginTests;

namespace UrbanFabricSynthesis.Tests
{
  /// <summary>The R components, each through the R.NET replacement and R. One class: they share the one R session.</summary>
  public class RStatisticsTests
  {
    const string Twelve = "3.2; 4.1; 5.5; 2.2; 7.9; 6.4; 4.4; 5.0; 3.3; 8.8; 1.9; 4.7";

    static string Folder()
    {
      string folder = Path.Combine(Path.GetTempPath(), "rgh-" + Path.GetRandomFileName()) + "/";
      Directory.CreateDirectory(folder);
      return folder;
    }

    [Fact]
    public void HistCountsTheBinsAndGivesTheMoments()
    {
      var d = Host.Run("h = Hist", "h.D = " + Twelve, "h.Br = 4", "solve");
      Assert.Equal(new[] { "1", "3", "5", "7", "9" }, Host.Out(d, "h", "M"));
      Assert.Equal(new[] { "1", "3", "5", "2", "1" }, Host.Out(d, "h", "C"));
      Assert.Equal(0.5084, double.Parse(Host.Out(d, "h", "Sk")[0]), 3);
      Assert.Equal(2.3997, double.Parse(Host.Out(d, "h", "Ku")[0]), 3);
    }

    [Fact]
    public void PlotDrawsTheSeriesIntoThePdfFolder()
    {
      string folder = Folder();
      var d = Host.Run("p = Plot", "p.D = 1; 3; 2 | 2; 2; 3", "p.N = \"a\"; \"b\"", "p.T = \"series\"", "p.Draw = true",
                       "p.Path = \"" + folder + "\"", "solve");
      Assert.Single(Host.Out(d, "p", "S"));
      Assert.True(new FileInfo(folder + "series.pdf").Length > 1000);
      // a given y interval is the plot's y axis (R widens it by 4 % each side)
      d.Run(new[] { "p.Y = 0 To 10", "p.Path = \"\"", "solve" });
      RDotNet.REngine.GetInstance().Evaluate("usr <- par(\"usr\")");
      Assert.Equal(10.4, RDotNet.REngine.GetInstance().GetSymbol("usr").AsNumeric()[3], 6);
    }

    [Fact]
    public void BarCountsNamesAndUsesGivenValues()
    {
      var d = Host.Run("b = Bar", "b.X = \"a\"; \"b\"; \"a\"; \"c\"", "solve");
      Assert.Equal(new[] { "a", "b", "c" }, Host.Out(d, "b", "X"));
      Assert.Equal(new[] { "2", "1", "1" }, Host.Out(d, "b", "C"));
      Assert.Equal(new[] { "0.5", "0.25", "0.25" }, Host.Out(d, "b", "R"));
      d.Run(new[] { "b.Y = 1; 3; 4; 2", "solve" });
      Assert.Equal(new[] { "1", "3", "4", "2" }, Host.Out(d, "b", "C"));
    }

    [Fact]
    public void BoxGivesTheBoxStatistics()
    {
      var d = Host.Run("b = Box", "b.X = \"a\"; \"a\"; \"a\"; \"b\"; \"b\"", "b.Y = 1; 2; 3; 10; 20", "solve");
      string stats = Host.Out(d, "b", "S").Single();
      Assert.Contains("[3,]  2.0   15", stats);
    }

    [Fact]
    public void CorFitsTheFormulaAndCorrelates()
    {
      var d = Host.Run("c = Cor", "c.X = 1; 2; 3; 4; 5", "c.Y = 1; 3; 2; 5; 4", "c.F = \"x\"", "solve");
      Assert.Equal("0.8", Host.Out(d, "c", "P")[0]);
      Assert.Equal("0.8", Host.Out(d, "c", "S")[0]);
      Assert.Equal(0.64, double.Parse(Host.Out(d, "c", "R2")[0]), 6);
      Assert.Contains("lm(formula = y ~ x", Host.Out(d, "c", "Sum")[0]);
    }

    [Fact]
    public void HeatCorrelatesTwoTreesAndWritesThePng()
    {
      string folder = Folder();
      var d = Host.Run("h = Heat", "h.Run = true", "h.D = 1; 2; 3; 4; 5 | 5; 3; 4; 1; 2", "h.D2 = 1; 3; 2; 5; 4 | 9; 7; 8; 6; 5",
                       "h.Path = \"" + folder + "\"", "solve");
      Assert.Equal(new[] { "0.8", "-1", "-0.9", "0.9" }, Host.Out(d, "h", "P"));
      Assert.True(Directory.GetFiles(folder, "*.png").Any());
    }

    [Fact]
    public void SumGivesCountMeanSpreadAndQuantiles()
    {
      var d = Host.Run("s = Sum", "s.D = 1; 2; 3; 4; 10", "s.Q = 0.5", "solve");
      Assert.Equal("5", Host.Out(d, "s", "N")[0]);
      Assert.Equal("4", Host.Out(d, "s", "Mean")[0]);
      Assert.Equal("2", Host.Out(d, "s", "IQR")[0]);
      Assert.Equal(new[] { "1", "2", "3", "4", "10" }, Host.Out(d, "s", "Q"));
      Assert.Equal(new[] { "3" }, Host.Out(d, "s", "CQ"));
    }
  }
}
