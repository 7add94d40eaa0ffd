using System;
using System.IO;
using System.Linq;
using Xunit;

using PluginTests;

namespace Octopus.Tests
{
  /// <summary>SVM Learning, SVM Evaluate and the SVM param, with the libsvm core of Octopus.libSVM.</summary>
  public class SvmTests
  {
    static readonly double[] Xs = Enumerable.Range(0, 30).Select(i => -1 + 2.0 * i / 29).ToArray();

    static string[] Sine(params string[] lines) => new[]
    {
      "svm = SVMLearn (octSupervLearn)", "svm.Input = " + string.Join(" | ", Xs.Select(x => x.ToString("R"))),
      "svm.Output = " + string.Join("; ", Xs.Select(x => Math.Sin(3 * x).ToString("R"))),
      "at = SVMEval (octSupervLearn)", "at.SVM <- svm.SVM", "at.I = " + Xs[7].ToString("R"),
      "mid = SVMEval (octSupervLearn)", "mid.SVM <- svm.SVM", "mid.I = " + ((Xs[7] + Xs[8]) / 2).ToString("R")
    }.Concat(lines).ToArray();

    static double Value(GhRun.Definition d, string component, string output) => double.Parse(Host.Out(d, component, output).Single());

    [Fact]
    public void RegressionFollowsTheFunctionAtAndBetweenTrainingPoints()
    {
      var d = Host.Run(Sine("solve"));
      Assert.InRange(Value(d, "at", "O"), Math.Sin(3 * Xs[7]) - 0.11, Math.Sin(3 * Xs[7]) + 0.11);   // within the tube of 0.1
      Assert.InRange(Value(d, "mid", "O"), Math.Sin(1.5 * (Xs[7] + Xs[8])) - 0.11, Math.Sin(1.5 * (Xs[7] + Xs[8])) + 0.11);
      d.Run(new[] { "svm.Type = 1", "solve" });
      Assert.InRange(Value(d, "at", "O"), Math.Sin(3 * Xs[7]) - 0.05, Math.Sin(3 * Xs[7]) + 0.05);
    }

    [Fact]
    public void GridSearchPicksCAndGammaFromTheGridAndLogsIt()
    {
      string log = Path.Combine(Environment.CurrentDirectory, "params.txt");
      File.Delete(log);
      var d = Host.Run(Sine("svm.ParEst = true", "svm.TimeLim = 0", "solve"));
      Assert.Equal(110, File.ReadAllLines(log).Length);
      double c = Math.Log(Value(d, "svm", "C"), 2), g = Math.Log(Value(d, "svm", "G"), 2);
      Assert.True(c >= -5 && c <= 15 && Math.Abs(c % 2) == 1 && g >= -15 && g <= 3 && Math.Abs(g % 2) == 1);
    }

    [Fact]
    public void AConstantTargetIsPredictedExactly()
    {
      var d = Host.Run("svm = SVMLearn (octSupervLearn)", "svm.Input = 0 | 0.5 | 1", "svm.Output = 0.5; 0.5; 0.5",
                       "e = SVMEval (octSupervLearn)", "e.SVM <- svm.SVM", "e.I = 0.25", "solve");
      Assert.Equal(0.5, Value(d, "e", "O"), 12);
    }

    [Fact]
    public void AModelIsSavedAndLoadedWithTheDefinition()
    {
      string file = Path.Combine(Path.GetTempPath(), "svm-" + Path.GetRandomFileName() + ".gha");
      var d = Host.Run(Sine("keep = SVM (octSupervLearn)", "keep.SVM <- svm.SVM", "again = SVMEval (octSupervLearn)",
                            "again.SVM <- keep.SVM", "again.I = 0.3", "solve", "menu keep \"Internalise data\""));
      string before = Host.Out(d, "again", "O").Single();
      d.Run(new[] { "save " + file, "load " + file, "svm.C = 2", "solve" });
      Assert.Equal(before, Host.Out(d, "again", "O").Single());
    }
  }
}
