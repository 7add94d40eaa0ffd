using System.IO;
using System.Linq;
using GhRun;
using Grasshopper.Kernel;

namespace PluginTests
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

    /// <summary>The items of an output (by nickname) of a placed component, as text.</summary>
    public static string[] Out(Definition d, string component, string output) =>
      ((IGH_Component)d.Objects[component]).Params.Output.First(p => p.NickName == output)
        .VolatileData.AllGoo.Select(g => g?.ToString()).ToArray();
  }
}
