// GhRun: the host's part, nothing more. It loads the plug-in parts the way the host does (each part's
// GH_AssemblyInfo and every component with a public parameterless constructor), and reads, solves and prints a
// plain definition: one statement a line (see README.md).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace GhRun
{
  public static class Program
  {
    public static int Main(string[] args)
    {
      if (args.Length == 0) { Console.Error.WriteLine("usage: GhRun --list | GhRun <definition file>"); return 2; }
      var parts = PluginLoader.Load();
      if (args[0] == "--list") { Console.Write(parts.Describe()); return 0; }
      var definition = new Definition(parts, Path.GetFullPath(args[0]), Console.Out);
      try { definition.Run(File.ReadAllLines(args[0])); }
      catch (DefinitionException e) { Console.Error.WriteLine(e.Message); return 1; }
      finally { definition.Document.Dispose(); }
      return 0;
    }
  }

  public class DefinitionException : Exception { public DefinitionException(string message) : base(message) { } }

  /// <summary>The plug-in parts, loaded from the folder of this program as the host loads its plug-in folder, beside the
  /// host's own components.</summary>
  public class PluginLoader
  {
    public static readonly string[] PartNames = { "SharedResources", "UrbanFabricSynthesis", "Octopus" };
    public List<Assembly> Parts { get; } = new List<Assembly>();
    /// <summary>Component types and the proxy instance the host made of each.</summary>
    public List<KeyValuePair<Type, IGH_DocumentObject>> Components { get; } = new List<KeyValuePair<Type, IGH_DocumentObject>>();
    public List<string> Failures { get; } = new List<string>();

    public static PluginLoader Load()
    {
      var loader = new PluginLoader();
      string folder = AppDomain.CurrentDomain.BaseDirectory;
      // The host's own components come first; then each part's.
      foreach (var assembly in new[] { typeof(GH_Document).Assembly }.Concat(PartNames.Select(name => Assembly.LoadFrom(Path.Combine(folder, name + ".dll")))))
      {
        if (assembly != typeof(GH_Document).Assembly) loader.Parts.Add(assembly);
        foreach (var type in LoadableTypes(assembly).Where(t => typeof(IGH_DocumentObject).IsAssignableFrom(t) && t.IsPublic
                   && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
        {
          try { loader.Components.Add(new KeyValuePair<Type, IGH_DocumentObject>(type, (IGH_DocumentObject)Activator.CreateInstance(type))); }
          catch (TargetInvocationException e) { loader.Failures.Add($"{type.FullName}: {e.InnerException?.Message}"); }
        }
      }
      return loader;
    }

    /// <summary>The types of an assembly that load here; types built on WPF (which Mono lacks) are left out.</summary>
    public static IEnumerable<Type> LoadableTypes(Assembly assembly)
    {
      Type[] types;
      try { types = assembly.GetTypes(); }
      catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
      return types.Where(t =>
      {
        try { return t.IsPublic && !t.IsAbstract && (typeof(IGH_DocumentObject).IsAssignableFrom(t) || typeof(GH_AssemblyInfo).IsAssignableFrom(t)); }
        catch (TypeLoadException) { return false; }
      }).ToList();
    }

    public IGH_DocumentObject Create(string nameOrNickName)
    {
      var match = Components.FirstOrDefault(c => c.Value.Name == nameOrNickName);
      if (match.Key == null) match = Components.FirstOrDefault(c => c.Value.NickName == nameOrNickName);
      if (match.Key == null) throw new DefinitionException($"no component named '{nameOrNickName}'");
      return (IGH_DocumentObject)Activator.CreateInstance(match.Key);
    }

    public string Describe()
    {
      var text = new StringBuilder();
      foreach (var part in Parts)
      {
        text.AppendLine($"part {part.GetName().Name} {part.GetName().Version}");
        var infos = LoadableTypes(part).Where(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t) && !t.IsAbstract).ToList();
        if (infos.Count == 0) text.AppendLine("  (no GH_AssemblyInfo)");
        foreach (var infoType in infos)
        {
          var info = (GH_AssemblyInfo)Activator.CreateInstance(infoType);
          text.AppendLine($"  info {infoType.FullName}: name={info.Name}; version={info.Version}; authors={info.AuthorName}; id={info.Id}");
        }
        foreach (var c in Components.Where(c => c.Key.Assembly == part).Select(c => c.Value))
          text.AppendLine($"  component {c.Name} [{c.NickName}] {c.Category}/{c.SubCategory} {c.Exposure}");
      }
      foreach (var f in Failures) text.AppendLine("failed: " + f);
      return text.ToString();
    }
  }

  /// <summary>Reads a plain definition: place, set, wire, solve and print statements.</summary>
  public class Definition
  {
    readonly PluginLoader parts;
    readonly TextWriter output;
    public GH_Document Document { get; private set; } = new GH_Document();
    public Dictionary<string, IGH_DocumentObject> Objects { get; } = new Dictionary<string, IGH_DocumentObject>();

    public Definition(PluginLoader parts, string filePath, TextWriter output)
    {
      this.parts = parts; this.output = output;
      Document.FilePath = filePath;
    }

    public void Run(IEnumerable<string> lines)
    {
      int number = 0;
      foreach (var raw in lines)
      {
        number++;
        string line = raw.Trim();
        if (line.Length == 0 || line.StartsWith("#")) continue;
        try { Execute(line); }
        catch (DefinitionException e) { throw new DefinitionException($"line {number}: {e.Message}"); }
      }
    }

    void Execute(string line)
    {
      Match m;
      if (line == "solve") { Solve(); return; }
      if ((m = Regex.Match(line, @"^(flatten|graft)\s+(\w+)\.(\S+)$")).Success)
      {
        var input = Input(m.Groups[2].Value, m.Groups[3].Value);
        input.DataMapping = m.Groups[1].Value == "flatten" ? GH_DataMapping.Flatten : GH_DataMapping.Graft;
        input.ExpireSolution(false);
        return;
      }
      if ((m = Regex.Match(line, @"^menu\s+(\w+)\s+""([^""]+)""$")).Success) { Menu(m.Groups[1].Value, m.Groups[2].Value); return; }
      if ((m = Regex.Match(line, @"^dblclick\s+(\w+)$")).Success)
      {
        Document.SolvedObjects.Clear();
        var obj = Objects.TryGetValue(m.Groups[1].Value, out var o) ? o : throw new DefinitionException($"nothing named '{m.Groups[1].Value}'");
        var response = obj.Attributes?.RespondToMouseDoubleClick(new Grasshopper.GUI.Canvas.GH_Canvas { Document = Document },
          new Grasshopper.GUI.GH_CanvasMouseEvent(System.Drawing.PointF.Empty, System.Windows.Forms.MouseButtons.Left));
        output.WriteLine($"dblclick {m.Groups[1].Value}: {response}");
        if (Document.SolvedObjects.Count > 0) Report();
        return;
      }
      if ((m = Regex.Match(line, @"^drag\s+(\w+)\.(\S+)\s*->\s*(\w+)\.(\S+)$")).Success)
      {
        Drag(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value, m.Groups[4].Value);
        return;
      }
      if ((m = Regex.Match(line, @"^add input\s+(\w+)$")).Success) { AddInput(m.Groups[1].Value); return; }
      if ((m = Regex.Match(line, @"^render\s+(.+)$")).Success)
      {
        string file = Path.Combine(Path.GetDirectoryName(Document.FilePath), m.Groups[1].Value.Trim().Trim('"'));
        var canvas = Grasshopper.Instances.ActiveCanvas;
        canvas.Document = Document;
        using (var picture = canvas.Render()) picture.Save(file, System.Drawing.Imaging.ImageFormat.Png);
        output.WriteLine($"render {file}");
        return;
      }
      if ((m = Regex.Match(line, @"^(save|load)\s+(.+)$")).Success)
      {
        string file = Path.Combine(Path.GetDirectoryName(Document.FilePath), m.Groups[2].Value.Trim().Trim('"'));
        if (m.Groups[1].Value == "save") Save(file); else Load(file);
        return;
      }
      if ((m = Regex.Match(line, @"^print\s+(\w+)(?:\.(\S+))?$")).Success) { Print(m.Groups[1].Value, m.Groups[2].Value); return; }
      if ((m = Regex.Match(line, @"^(\w+)\.(""[^""]+""|\S+)\s*<-\s*(\w+)\.(""[^""]+""|\S+)$")).Success)
      {
        Input(m.Groups[1].Value, m.Groups[2].Value.Trim('"')).AddSource(Output(m.Groups[3].Value, m.Groups[4].Value.Trim('"')));
        return;
      }
      if ((m = Regex.Match(line, @"^(\w+)\.(\S+)\s*=\s*(.*)$")).Success)
      {
        // A number slider is set as the user drags it: its value, kept within its range.
        if (Floating(m.Groups[1].Value) is Grasshopper.Kernel.Special.GH_NumberSlider slider)
        {
          slider.Slider.Value = Convert.ToDecimal(Values.Parse(m.Groups[3].Value.Trim()), CultureInfo.InvariantCulture);
          return;
        }
        if (!(Input(m.Groups[1].Value, m.Groups[2].Value) is IGH_PersistentParam param))
          throw new DefinitionException($"input {m.Groups[2].Value} takes no persistent data");
        param.SetPersistentData(Values.ParseTree(m.Groups[3].Value));
        return;
      }
      if ((m = Regex.Match(line, @"^(\w+)\s*=\s*(.+)$")).Success)
      {
        var obj = parts.Create(m.Groups[2].Value.Trim());
        Objects[m.Groups[1].Value] = obj;
        Document.AddObject(obj, false);
        // Placed side by side on the canvas, one column each.
        obj.Attributes.Pivot = new PointF(20 + 250 * (Objects.Count - 1), 20);
        return;
      }
      throw new DefinitionException($"cannot read '{line}'");
    }

    /// <summary>
    /// The user's drag on the canvas: the user finds the slot by hovering (its tooltip names it) and presses there until
    /// a drag starts (from the slot's centre outwards); the mouse moves onto the target parameter and is released there. "D0#2" is the second slot named
    /// D0, counted from the left; "@x,y" presses at that point of the object's box (from its top left corner).
    /// </summary>
    void Drag(string sourceName, string slot, string targetName, string param)
    {
      var at = Regex.Match(slot, @"^@(-?[\d.]+),(-?[\d.]+)$");
      int nth = 1;
      var numbered = Regex.Match(slot, @"^(.+)#(\d+)$");
      if (numbered.Success) { slot = numbered.Groups[1].Value; nth = int.Parse(numbered.Groups[2].Value); }
      var spot = at.Success ? new PointF(float.Parse(at.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(at.Groups[2].Value, CultureInfo.InvariantCulture)) : (PointF?)null;
      var canvas = Grasshopper.Instances.ActiveCanvas;
      canvas.Document = Document;
      canvas.LayoutObjects();
      var source = Objects.TryGetValue(sourceName, out var o) ? o : throw new DefinitionException($"nothing named '{sourceName}'");
      var bounds = source.Attributes.Bounds;
      var hits = new List<KeyValuePair<string, PointF>>();
      for (float x = bounds.Left; x <= bounds.Right; x++)
        for (float y = bounds.Top; y <= bounds.Bottom; y++)
        {
          var tip = new Grasshopper.GUI.GH_TooltipDisplayEventArgs();
          source.Attributes.SetupTooltip(new PointF(x, y), tip);
          if (tip.Title != null && tip.Title.StartsWith(slot + " (")) hits.Add(new KeyValuePair<string, PointF>(tip.Title, new PointF(x, y)));
        }
      if (spot.HasValue) hits = new List<KeyValuePair<string, PointF>> { new KeyValuePair<string, PointF>(slot, new PointF(bounds.Left + spot.Value.X, bounds.Top + spot.Value.Y)) };
      var title = hits.Select(h => h.Key).Distinct().ElementAtOrDefault(nth - 1) ?? throw new DefinitionException($"{sourceName} shows no slot '{slot}' #{nth}");
      var target = Floating(targetName) ?? Component(targetName).Params.Input.Concat(Component(targetName).Params.Output)
        .FirstOrDefault(p => p.NickName == param || p.Name == param) ?? throw new DefinitionException($"no parameter '{param}'");
      var box = target.Attributes.Bounds;
      var end = new PointF(box.Left + box.Width / 2, box.Top + box.Height / 2);
      var left = System.Windows.Forms.MouseButtons.Left;
      // The slot's spots are pressed from its centre outwards, so that the press lands on this slot first.
      var spots = hits.Where(h => h.Key == title).Select(h => h.Value).ToList();
      var centre = new PointF(spots.Average(p => p.X), spots.Average(p => p.Y));
      foreach (var start in spots.OrderBy(p => Grasshopper.GUI.Canvas.GH_GraphicsUtil.Distance(p, centre)))
        if (canvas.MouseDown(new Grasshopper.GUI.GH_CanvasMouseEvent(start, left)) != Grasshopper.GUI.Canvas.GH_ObjectResponse.Ignore
            && canvas.ActiveInteraction != null) break;
      if (canvas.ActiveInteraction == null) { output.WriteLine($"drag {sourceName}.{slot}: no drag started"); return; }
      canvas.MouseMove(new Grasshopper.GUI.GH_CanvasMouseEvent(end, left));
      var up = canvas.MouseUp(new Grasshopper.GUI.GH_CanvasMouseEvent(end, left));
      output.WriteLine($"drag {sourceName}.{slot} -> {targetName}.{param}: {up}");
    }

    /// <summary>The host's "insert parameter" on a component with variable inputs: one more input at the end.</summary>
    void AddInput(string name)
    {
      var component = Component(name);
      int index = component.Params.Input.Count;
      if (!(component is IGH_VariableParameterComponent variable) || !variable.CanInsertParameter(GH_ParameterSide.Input, index))
        throw new DefinitionException($"{name} takes no further input");
      var param = variable.CreateParameter(GH_ParameterSide.Input, index);
      component.Params.RegisterInputParam(param, index);
      variable.VariableParameterMaintenance();
      component.Params.OnParametersChanged();
      component.ExpireSolution(false);
      output.WriteLine($"{name} input {param.NickName} added");
    }

    IGH_Component Component(string name) =>
      Objects.TryGetValue(name, out var o) && o is IGH_Component c ? c : throw new DefinitionException($"no component '{name}' placed");

    /// <summary>A placed parameter that stands alone (not on a component): its input and output are itself.</summary>
    IGH_Param Floating(string name) => Objects.TryGetValue(name, out var o) ? o as IGH_Param : null;

    static IGH_Param Find(IEnumerable<IGH_Param> list, string name, string what) =>
      list.FirstOrDefault(p => p.NickName == name) ?? list.FirstOrDefault(p => p.Name == name)
      ?? throw new DefinitionException($"no {what} '{name}'");

    IGH_Param Input(string component, string name) => Floating(component) ?? Find(Component(component).Params.Input, name, "input");
    IGH_Param Output(string component, string name) => Floating(component) ?? Find(Component(component).Params.Output, name, "output");

    string NameOf(IGH_DocumentObject obj) => Objects.FirstOrDefault(p => p.Value == obj).Key ?? obj.NickName;

    void Solve()
    {
      Document.NewSolution(false);
      Report();
    }

    /// <summary>Prints which objects the last solution computed and their runtime messages.</summary>
    void Report()
    {
      output.WriteLine("solved: " + string.Join(", ", Document.SolvedObjects.Select(NameOf)));
      foreach (var obj in Document.SolvedObjects.OfType<IGH_Component>())
        foreach (var source in new IGH_ActiveObject[] { obj }.Concat(obj.Params.Input).Concat(obj.Params.Output))
          foreach (var level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
            foreach (var text in source.RuntimeMessages(level))
              output.WriteLine($"{NameOf(obj)} {level.ToString().ToLowerInvariant()}: {text}");
    }

    /// <summary>Clicks an item of a component's context menu, as a user of the host does.</summary>
    void Menu(string name, string item)
    {
      IGH_DocumentObject obj = Objects.TryGetValue(name, out var placed) ? placed : throw new DefinitionException($"nothing named '{name}'");
      Document.SolvedObjects.Clear();
      using (var menu = new System.Windows.Forms.ToolStripDropDown())
      {
        obj.AppendMenuItems(menu);
        var entry = menu.Items.OfType<System.Windows.Forms.ToolStripItem>().FirstOrDefault(i => i.Text == item) ?? RightClickMenu(obj, item)
          ?? throw new DefinitionException($"no menu item '{item}' on {name}");
        if (!entry.Enabled) item += " (disabled)";
        entry.PerformClick();
        entry.Owner?.Hide();
      }
      output.WriteLine($"menu {name}: {item}" + (obj is GH_Component c ? "; message: " + c.Message : ""));
      if (Document.SolvedObjects.Count > 0) Report();
    }

    /// <summary>An object that shows a menu of its own: the right click on it on the canvas, and the item in the
    /// pop-up menu that is then open (the window system's list of tool strips).</summary>
    System.Windows.Forms.ToolStripItem RightClickMenu(IGH_DocumentObject obj, string item)
    {
      var canvas = Grasshopper.Instances.ActiveCanvas;
      canvas.Document = Document;
      canvas.LayoutObjects();
      var box = obj.Attributes.Bounds;
      obj.Attributes.RespondToMouseDown(canvas, new Grasshopper.GUI.GH_CanvasMouseEvent(
        new PointF(box.Left + box.Width / 2, box.Top + box.Height / 2), System.Windows.Forms.MouseButtons.Right));
      var strips = typeof(System.Windows.Forms.ToolStripManager).GetField("toolstrips", BindingFlags.NonPublic | BindingFlags.Static)
        ?.GetValue(null) as System.Collections.IEnumerable;
      return strips?.Cast<WeakReference>().Select(r => r.Target).OfType<System.Windows.Forms.ToolStripDropDown>().Where(d => d.Visible)
        .SelectMany(d => d.Items.OfType<System.Windows.Forms.ToolStripItem>()).FirstOrDefault(i => i.Text == item);
    }

    /// <summary>Writes the document into the host's archive file.</summary>
    void Save(string file)
    {
      var archive = new GH_Archive();
      archive.AppendObject(Document, "Definition");
      archive.WriteToFile(file, true, false);
      output.WriteLine($"saved {Document.ObjectCount} objects");
    }

    /// <summary>Replaces the document with the one in an archive file; the objects keep their names by order
    /// (or take their nicknames when the file holds other objects).</summary>
    void Load(string file)
    {
      var archive = new GH_Archive();
      archive.ReadFromFile(file);
      var loaded = new GH_Document { FilePath = Document.FilePath };
      archive.ExtractObject(loaded, "Definition");
      var names = Objects.Keys.ToList();
      bool same = names.Count == loaded.ObjectCount && names.Select((n, i) => Objects[n].GetType() == loaded.Objects[i].GetType()).All(b => b);
      Objects.Clear();
      Document.Dispose();
      for (int i = 0; i < loaded.ObjectCount; i++) Objects[same ? names[i] : loaded.Objects[i].NickName] = loaded.Objects[i];
      Document = loaded;
      output.WriteLine($"loaded {loaded.ObjectCount} objects");
    }

    void Print(string name, string outputName)
    {
      var outputs = outputName.Length > 0 || Floating(name) != null ? new[] { Output(name, outputName) } : Component(name).Params.Output.ToArray();
      foreach (var param in outputs)
      {
        output.WriteLine($"{name}.{param.NickName}:");
        var tree = param.VolatileData;
        foreach (var path in tree.Paths)
          output.WriteLine($"  {path} {string.Join("; ", tree.get_Branch(path).Cast<IGH_Goo>().Select(Values.Format))}");
      }
    }
  }

  /// <summary>The value forms of a definition: numbers, integers, booleans, text, points, vectors, lines,
  /// polylines, intervals, colours and surfaces through rows of points ('/' between rows); ';' between items and '|'
  /// between branches.</summary>
  public static class Values
  {
    static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    public static GH_Structure<IGH_Goo> ParseTree(string text)
    {
      var tree = new GH_Structure<IGH_Goo>();
      var branches = Split(text, '|');
      for (int b = 0; b < branches.Count; b++)
      {
        var path = new GH_Path(b);
        tree.EnsurePath(path);
        foreach (var item in Split(branches[b], ';').Where(i => i.Length > 0))
          tree.Append(GH_Convert.ToGoo(Parse(item)), path);
      }
      return tree;
    }

    /// <summary>Splits on a separator outside quotes, trimming each piece.</summary>
    static List<string> Split(string text, char separator)
    {
      var pieces = new List<string>();
      var current = new StringBuilder();
      bool quoted = false;
      foreach (char c in text)
      {
        if (c == '"') quoted = !quoted;
        if (c == separator && !quoted) { pieces.Add(current.ToString().Trim()); current.Clear(); }
        else current.Append(c);
      }
      pieces.Add(current.ToString().Trim());
      return pieces;
    }

    public static object Parse(string item)
    {
      Match m;
      if (item.Length > 1 && item.StartsWith("\"") && item.EndsWith("\"")) return item.Substring(1, item.Length - 2);
      if (item == "true" || item == "false") return item == "true";
      if (int.TryParse(item, NumberStyles.Integer, Invariant, out int i)) return i;
      if (double.TryParse(item, NumberStyles.Float, Invariant, out double d)) return d;
      if ((m = Regex.Match(item, @"^(\S+)\s+To\s+(\S+)$")).Success) return new Interval(Number(m.Groups[1].Value), Number(m.Groups[2].Value));
      if (Regex.IsMatch(item, "^#[0-9a-fA-F]{6}$")) return ColorTranslator.FromHtml(item);
      if ((m = Regex.Match(item, @"^<([^>]*)>$")).Success) return new Vector3d(Point(m.Groups[1].Value));
      if (item.StartsWith("{") && item.Contains("/"))
        return new Surface(item.Split('/').Select(row => row.Split('>').Select(p => Point(p.Trim().TrimStart('{').TrimEnd('}')))));
      if (item.StartsWith("{"))
      {
        var points = item.Split('>').Select(p => Point(p.Trim().TrimStart('{').TrimEnd('}'))).ToList();
        if (points.Count == 1) return points[0];
        if (points.Count == 2) return new Line(points[0], points[1]);
        return new PolylineCurve(points);
      }
      return item;
    }

    static double Number(string text) =>
      double.TryParse(text, NumberStyles.Float, Invariant, out double d) ? d : throw new DefinitionException($"not a number: '{text}'");

    static Point3d Point(string text)
    {
      var c = text.Split(',').Select(Number).ToArray();
      if (c.Length < 2 || c.Length > 3) throw new DefinitionException($"not a point: '{text}'");
      return new Point3d(c[0], c[1], c.Length > 2 ? c[2] : 0);
    }

    public static string Format(IGH_Goo goo) => goo == null ? "<null>" : goo is GH_String s ? "\"" + s.Value + "\"" : goo.ToString();
  }
}
