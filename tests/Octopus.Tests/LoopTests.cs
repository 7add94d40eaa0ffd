using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Octopus.ghSharpNeatLib.Iterator;
using Octopus.ghSharpNeatLib.Iterator.graph;
using Octopus.ghSharpNeatLib.Iterator.grasshopper_native;
using Xunit;

using PluginTests;

namespace Octopus.Tests
{
  /// <summary>The Iterator machinery: Octopus Loop, the Iterator Receiver and the If and Controller rigs, each linked
  /// to its body by dragging from its slots.</summary>
  public class LoopTests
  {
    // D0 goes into A of an addition with B = 1 and comes back from its result.
    static readonly string[] AddOne =
    {
      "Loop = Octopus Loop", "Add = Addition", "Loop.D0 = 0", "Add.B = 1", "drag Loop.D0 -> Add.A", "drag Loop.D0#2 -> Add.R"
    };

    static string[] Warnings(GhRun.Definition d, string name) =>
      ((IGH_ActiveObject)d.Objects[name]).RuntimeMessages(GH_RuntimeMessageLevel.Warning).ToArray();

    [Fact]
    public void LoopRunsTheBodyNTimesAndKeepsItsLinksThroughSaveAndLoad()
    {
      // An added input D1 goes into an addition with the counter C and comes back from its result.
      var d = Host.Run(AddOne.Concat(new[] { "add input Loop", "Plus = Addition", "Loop.D1 = 100", "drag Loop.D1 -> Plus.A",
                                             "drag Loop.C -> Plus.B", "drag Loop.D1#2 -> Plus.R", "Loop.N = 10", "solve" }).ToArray());
      Assert.Equal(new[] { "10" }, Host.Out(d, "Loop", "D0"));
      Assert.Equal(new[] { "145" }, Host.Out(d, "Loop", "D1"));
      Assert.Equal(10, Host.Out(d, "Loop", "T").Length);
      d.Run(new[] { "save loop-test.gha", "load loop-test.gha", "Loop.N = 4", "Loop.D1 = 5", "solve" });
      Assert.Equal(new[] { "4" }, Host.Out(d, "Loop", "D0"));
      Assert.Equal(new[] { "11" }, Host.Out(d, "Loop", "D1"));
    }

    [Fact]
    public void ACopiedBodyReadsItsSliderAtTheValueItWasSetTo()
    {
      var d = Host.Run("Loop = Octopus Loop", "Add = Addition", "S = Number Slider", "S.N = 1", "Add.B <- S.N", "Loop.D0 = 0",
        "drag Loop.D0 -> Add.A", "drag Loop.D0#2 -> Add.R", "Loop.N = 5", "solve");
      Assert.Equal(new[] { "5" }, Host.Out(d, "Loop", "D0"));
    }

    [Fact]
    public void TheExitStopsTheLoopAfterTheIterationThatSetsItAndTheHistoryKeepsEachRound()
    {
      var d = Host.Run(AddOne.Concat(new[] { "More = Larger Than", "More.A <- Add.R", "More.B = 4.5", "drag Loop.E -> More.>",
                                             "Loop.N = 10", "Loop.R = true", "solve" }).ToArray());
      Assert.Equal(new[] { "0", "1", "2", "3", "4", "5" }, Host.Out(d, "Loop", "D0"));
      // Solving on increments, a larger N goes on after the rounds that were run.
      d.Run(new[] { "menu Loop \"Solve On Trigger or Increments only\"", "Loop.N = 12", "solve" });
      Assert.Equal(new[] { "0", "1", "2", "3", "4", "5", "6" }, Host.Out(d, "Loop", "D0"));
      // a changed trigger starts again from the inputs, also when N grows
      d.Run(new[] { "Loop.D0 = -10", "Loop.T = 1", "Loop.N = 13", "solve" });
      Assert.Equal(new[] { "-10", "-9", "-8", "-7", "-6", "-5", "-4", "-3", "-2", "-1", "0", "1", "2", "3" }, Host.Out(d, "Loop", "D0"));
    }

    [Fact]
    public void TheCopiedBodyIsSolvedUpstreamFirstWhateverTheOrderOnTheCanvas()
    {
      // The second addition stands before the first in the document.
      var d = Host.Run("Loop = Octopus Loop", "Ten = Addition", "One = Addition", "Ten.A <- One.R", "Ten.B = 10", "One.B = 1",
        "Loop.D0 = 0", "drag Loop.D0 -> One.A", "drag Loop.D0#2 -> Ten.R", "Loop.N = 2", "solve");
      Assert.Equal(new[] { "22" }, Host.Out(d, "Loop", "D0"));
    }

    [Fact]
    public void ALoopLinkedToNothingWarnsAndRepeatsNothing()
    {
      var d = Host.Run("Loop = Octopus Loop", "Loop.N = 3", "solve");
      Assert.Contains("Loop's evaluation unit is not ready to execute", Warnings(d, "Loop"));
      Assert.Empty(Host.Out(d, "Loop", "T"));
    }

    [Fact]
    public void IfRunsTheUnitItsConditionChooses()
    {
      var d = Host.Run("If = If", "Plus = Addition", "Minus = Addition", "Plus.B = 1", "Minus.B = -1", "add input If", "If.II0 = 10",
        "drag If.II0 -> Plus.A", "drag If.IO0 -> Plus.R", "drag If.EI0 -> Minus.A", "drag If.EO0 -> Minus.R", "If.cond = true", "solve");
      Assert.Equal(new[] { "11" }, Host.Out(d, "If", "IO0"));
      d.Run(new[] { "If.cond = false", "solve" });
      Assert.Equal(new[] { "9" }, Host.Out(d, "If", "IO0"));
    }

    [Fact]
    public void ControllerRunsItsUnitRepsTimesAndPushesValuesIntoTheSlider()
    {
      var d = Host.Run("Ctl = ControllerComponent", "M = Merge", "S = Number Slider", "M.D2 <- S.N", "Ctl.R = 3",
        "drag Ctl.Propagate1 -> M.D1", "drag Ctl.Receiver1 -> M.R", "drag Ctl.@34,86 -> S.N", "solve");
      Assert.Equal(new[] { "0", "0", "0" }, Host.Out(d, "Ctl", "Cp"));
      Assert.Equal(1m, ((Grasshopper.Kernel.Special.GH_NumberSlider)d.Objects["S"]).Slider.Value);
    }

    [Fact]
    public void AControllerOnASliderAndAGenePoolFillsTheSliderFirst()
    {
      var d = Host.Run("Ctl = ControllerComponent", "M = Merge", "S = Number Slider", "G = Gene Pool", "M.D2 <- S.N", "Ctl.R = 3",
        "drag Ctl.Propagate1 -> M.D1", "drag Ctl.Receiver1 -> M.R", "drag Ctl.@34,86 -> S.N", "drag Ctl.@34,86 -> G.Genome", "solve");
      Assert.Equal(1m, ((Grasshopper.Kernel.Special.GH_NumberSlider)d.Objects["S"]).Slider.Value);
      Assert.Equal(new[] { "1", "1", "0.5" }, ((IGH_Param)d.Objects["G"]).VolatileData.AllGoo.Select(g => g.ToString()).Take(3));
    }

    [Fact]
    public void TheReceiverListensOnItsPortOnThisMachine()
    {
      Host.Run("Recv = Iterator Receiver", "menu Recv \"Listen\"");
      using (var client = new TcpClient(Dns.GetHostEntry("").AddressList[0].AddressFamily))
      {
        client.Connect(Dns.GetHostEntry("").AddressList[0], 4510);
        Assert.True(client.Connected);
      }
    }

    [Fact]
    public void ALinkBetweenASurrogateAndANodeIsRemovedAsItWasAdded()
    {
      var document = new IteratorDocument();
      var surrogate = new SurrogateParameter(new ExternalParameter("D0", new Param_Number(), IterParameter.ParamType.Propagate), false);
      var number = (Param_Number)Host.Run("N = Number").Objects["N"];
      var node = new NodeParameter(new IterNode(1, number), 0, number, IterParameter.ParamType.Input);
      Assert.True(document.addConnection(node, surrogate));
      Assert.Contains(number, surrogate.GHParam.Sources);
      Assert.True(document.removeConnection(node, surrogate));
      Assert.Empty(surrogate.GHParam.Sources);
      Assert.Empty(surrogate.Targets);
    }

    [Fact]
    public void TheIteratorCanvasDrawsAComponentsBodyInTheObjectsPass()
    {
      var add = (IGH_Component)Host.Run("Add = Addition").Objects["Add"];
      using (var canvas = new IteratorCanvas { Width = 400, Height = 300 })
      using (var bitmap = new Bitmap(400, 300))
      using (var g = Graphics.FromImage(bitmap))
      {
        g.Clear(Color.White);
        var render = new GHRender();
        render.renderObject(add, new IterCanvasRenderArgs(canvas, render, g, IteratorCanvas.Render_Channel.OBJECTS));
        Assert.Contains(Enumerable.Range(0, 400 * 300), i => bitmap.GetPixel(i % 400, i / 400).ToArgb() != Color.White.ToArgb());
      }
    }
  }
}
