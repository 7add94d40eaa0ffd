// Stand-in for the Rhino host's application object (Rhino.RhinoApp): the command line the plug-ins write to is the
// standard error stream here.
using System;

namespace Rhino
{
  public static class RhinoApp
  {
    /// <summary>The host's major version: 7, whose curve offsets go to the right of the curve's direction.</summary>
    public static int ExeVersion => 7;
    public static void WriteLine(string message) => Console.Error.WriteLine(message);
    public static void WriteLine(string format, params object[] args) => Console.Error.WriteLine(format, args);
    /// <summary>A command for the host's command line; the stand-in has no commands and only writes it down.</summary>
    public static bool RunScript(string script, bool echo)
    {
      Console.Error.WriteLine("RunScript: " + script);
      return false;
    }
  }
}

// The host's namespaces Rhino.Display, Rhino.DocObjects and Rhino.Runtime are imported by the plug-ins, which call nothing of them.
namespace Rhino.Display { internal static class NamespaceDeclaration { } }
namespace Rhino.DocObjects { internal static class NamespaceDeclaration { } }
namespace Rhino.Runtime { internal static class NamespaceDeclaration { } }
