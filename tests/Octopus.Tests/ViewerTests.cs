using System.IO;
using GH_IO.Serialization;
using Xunit;

using PluginTests;

namespace Octopus.Tests
{
  /// <summary>Select Solutions: the part of the component that runs without WPF, its window settings.</summary>
  public class ViewerTests
  {
    [Fact]
    public void WindowSettingsAreKeptInTheDefinition()
    {
      string file = Path.Combine(Path.GetTempPath(), "viewer-" + Path.GetRandomFileName() + ".gha");
      var d = Host.Run("sel = Select Solutions");
      var settings = new GH_Chunk("settings");
      settings.CreateChunk("NoOfCols").SetInt32("NoOfCols", 7);
      settings.CreateChunk("HeightOfRows").SetInt32("HeightOfRows", 220);
      settings.CreateChunk("windowHeight").SetInt32("windowHeight", 480);
      settings.CreateChunk("windowWidth").SetInt32("windowWidth", 640);
      settings.CreateChunk("opacity").SetDouble("opacity", 0.8);
      settings.CreateChunk("singleCam").SetBoolean("singleCam", false);
      d.Objects["sel"].Read(settings);

      d.Run(new[] { "save " + file, "load " + file });
      var written = new GH_Chunk("written");
      d.Objects["sel"].Write(written);
      Assert.Equal(7, written.FindChunk("NoOfCols").GetInt32("NoOfCols"));
      Assert.Equal(220, written.FindChunk("HeightOfRows").GetInt32("HeightOfRows"));
      Assert.Equal(480, written.FindChunk("windowHeight").GetInt32("windowHeight"));
      Assert.Equal(640, written.FindChunk("windowWidth").GetInt32("windowWidth"));
      Assert.Equal(0.8, written.FindChunk("opacity").GetDouble("opacity"));
      Assert.False(written.FindChunk("singleCam").GetBoolean("singleCam"));
    }
  }
}
