using System.IO;
using GhRun;

namespace UrbanFabricSynthesis.Tests
{
  /// <summary>Runs definitions the way GhRun does: the parts loaded once, each definition in a document of its own.</summary>
  public static class Host
  {
    public static readonly PluginLoader Parts = PluginLoader.Load();

    public static Definition Run(params string[] lines)
    {
      var definition = new Definition(Parts, Path.Combine(Path.GetTempPath(), "test.ghdef"), new StringWriter());
      definition.Run(lines);
      return definition;
    }
  }
}
