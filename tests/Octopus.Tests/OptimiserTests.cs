using System;
using Xunit;

using PluginTests;

namespace Octopus.Tests
{
  /// <summary>The optimiser component "Octopus" (J22): its Genome and Objectives sockets are linked by dragging.</summary>
  public class OptimiserTests
  {
    [Fact]
    public void GenomeAndObjectivesSocketsLinkTheObjectsTheyAreDroppedOn()
    {
      var d = Host.Run("oct = Octopus", "G = Gene Pool", "O = Mass Addition", "F = Number", "O.I <- G.N",
        "drag oct.Genome -> G.N", "drag oct.@82,31 -> F.N");
      var oct = (Octopus.OctopusOriginal.Iterator_Component)d.Objects["oct"];
      Assert.Equal(new[] { d.Objects["G"].InstanceGuid }, oct.Inputs);
      Assert.Empty(oct.Output);   // a floating number parameter is no objective
      d.Run(new[] { "drag oct.@82,31 -> O.I" });
      Assert.Equal(new Guid[] { ((Grasshopper.Kernel.IGH_Component)d.Objects["O"]).Params.Input[0].InstanceGuid }, oct.Output);
    }
  }
}
