using Xunit;

using PluginTests;

namespace Octopus.Tests
{
  /// <summary>Octopus Evaluator and Octopus Generic Evaluator on the Iterator machinery.</summary>
  public class EvaluatorTests
  {
    [Fact]
    public void EvaluatorWritesTheObjectivesTheLinkedBodyComputesIntoEachSolution()
    {
      var d = Host.Run("cs = Construct Solution", "cs.P = 1; 2 | 3; 4 | 5; 0", "ev = Octopus Evaluator", "ev.OS <- cs.OS", "flatten ev.OS",
        "X = Number", "MA = Mass Addition", "MM = Mass Multiplication", "MA.I <- X.N", "MM.I <- X.N", "M = Merge", "M.D1 <- MA.R",
        "M.D2 <- MM.R", "drag ev.Par -> X.N", "drag ev.Obj -> M.R", "ds = Deconstruct Solution", "ds.OS <- ev.OS", "solve");
      Assert.Equal(new[] { "3", "2", "7", "12", "5", "0" }, Host.Out(d, "ds", "O"));
    }

    [Fact]
    public void GenericEvaluatorRunsEachBranchThroughTheBody()
    {
      var d = Host.Run("ge = Octopus Generic Evaluator", "ge.D = 1; 2 | 3 | 4; 5; 6", "X = Number", "Sum = Mass Addition", "Sum.I <- X.N",
        "drag ge.Data -> X.N", "drag ge.Res -> Sum.R", "solve");
      Assert.Equal(new[] { "3", "3", "15" }, Host.Out(d, "ge", "R"));
    }
  }
}
