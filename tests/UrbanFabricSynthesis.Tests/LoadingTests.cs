using Xunit;

using PluginTests;

namespace UrbanFabricSynthesis.Tests
{
  public class LoadingTests
  {
    [Fact]
    public void EveryPartLoadsWithItsInfoAndComponents()
    {
      string listing = Host.Parts.Describe();
      Assert.Empty(Host.Parts.Failures);
      Assert.Contains("part SharedResources", listing);
      Assert.Contains("part Octopus", listing);
      Assert.Contains("info DataDam.DataDamInfo: name=DeCodingSpaces; version=v.", listing);
      Assert.Contains("component DataDam [DataDam] DeCodingSpaces/Utilities primary", listing);
      // Its names come from the shared metadata through SharedUtils.getXML.
      Assert.Contains("component Write Hydro Network [WriteHN] DeCodingSpaces/Hydrology", listing);
    }
  }
}
