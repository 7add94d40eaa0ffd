// Stand-in for the host's DataTree<T> (namespace Grasshopper): a tree of plain values, as the plug-ins build them
// for output. Written from the project's calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper
{
  public class DataTree<T> : IGH_Structure
  {
    readonly SortedList<GH_Path, List<T>> data = new SortedList<GH_Path, List<T>>();
    public IList<GH_Path> Paths => data.Keys;
    public IList<List<T>> Branches => data.Values;
    public int BranchCount => data.Count;
    public int PathCount => data.Count;
    public int DataCount => data.Values.Sum(b => b.Count);
    public List<T> Branch(GH_Path path) => data.TryGetValue(path, out var b) ? b : null;
    public List<T> Branch(params int[] path) => Branch(new GH_Path(path));
    IList IGH_Structure.get_Branch(GH_Path path) => Branch(path);
    IList IGH_Structure.get_Branch(int index) => data.Values[index];
    public IEnumerable<IGH_Goo> AllData(bool skipNulls) => AllGoo.Where(g => !skipNulls || g != null);
    public List<T> EnsurePath(GH_Path path)
    {
      if (!data.TryGetValue(path, out var b)) data.Add(path, b = new List<T>());
      return b;
    }
    public void Add(T item, GH_Path path) => EnsurePath(path).Add(item);
    public void AddRange(IEnumerable<T> items, GH_Path path) => EnsurePath(path).AddRange(items);
    public IEnumerable<IGH_Goo> AllGoo => data.Values.SelectMany(b => b).Select(v => Kernel.GH_Convert.ToGoo(v));
    public bool IsEmpty => DataCount == 0;
    public void Clear() => data.Clear();
  }
}

// The host's namespaces Grasshopper.Kernel.Parameters.Hints, .Undo(.Actions), GH_IO.Types and Galapagos are imported by
// the plug-ins, which call nothing of them; they are declared so that the imports resolve.
namespace Grasshopper.Kernel.Parameters.Hints { internal static class NamespaceDeclaration { } }
namespace Grasshopper.Kernel.Types.Transforms
{
  /// <summary>A translation as the host's transform goo holds it.</summary>
  public class Translation
  {
    readonly Rhino.Geometry.Vector3d motion;
    public Translation(Rhino.Geometry.Vector3d motion) { this.motion = motion; }
    public Rhino.Geometry.Transform ToMatrix() => Rhino.Geometry.Transform.Translation(motion);
  }
}
namespace Grasshopper.Kernel.Undo { internal static class NamespaceDeclaration { } }
namespace GH_IO.Types { internal static class NamespaceDeclaration { } }
namespace Galapagos { internal static class NamespaceDeclaration { } }

namespace Grasshopper.Kernel.Undo.Actions { internal static class NamespaceDeclaration { } }
namespace Grasshopper.Kernel.Toolbar { internal static class NamespaceDeclaration { } }
namespace Grasshopper.Kernel.Expressions { internal static class NamespaceDeclaration { } }
namespace Grasshopper.Kernel.Graphs { internal static class NamespaceDeclaration { } }
namespace Grasshopper.Kernel.Attributes.Defaults { internal static class NamespaceDeclaration { } }
namespace Grasshopper.Documentation { internal static class NamespaceDeclaration { } }
namespace Grasshopper.GUI.Base { internal static class NamespaceDeclaration { } }
namespace Grasshopper.Kernel.Geometry.Delaunay { internal static class NamespaceDeclaration { } }
