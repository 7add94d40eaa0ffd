// Stand-in for the host's parameters (Grasshopper.Kernel and Grasshopper.Kernel.Parameters): sources and recipients,
// volatile and persistent data, and the cast of incoming data to the parameter's type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
  public interface IGH_Param : IGH_ActiveObject
  {
    GH_ParamAccess Access { get; set; }
    bool Optional { get; set; }
    GH_DataMapping DataMapping { get; set; }
    GH_ParamKind Kind { get; }
    Type Type { get; }
    string TypeName { get; }
    IList<IGH_Param> Sources { get; }
    IList<IGH_Param> Recipients { get; }
    int SourceCount { get; }
    IGH_Structure VolatileData { get; }
    int VolatileDataCount { get; }
    void AddSource(IGH_Param source);
    void RemoveSource(IGH_Param source);
    void RemoveAllSources();
    void IsolateObject();
    void AddVolatileData(GH_Path path, int index, object data);
    void AddVolatileDataList(GH_Path path, System.Collections.IEnumerable list);
    void AddVolatileDataTree(IGH_Structure tree);
  }

  /// <summary>A parameter whose data can be set by hand (persistent data), as the host's editor does.</summary>
  public interface IGH_PersistentParam : IGH_Param
  {
    void SetPersistentData(IGH_Structure data);
  }

  /// <summary>What the stand-in's component needs of a parameter without knowing its goo type.</summary>
  internal interface IGH_ParamInternal
  {
    GH_Component Owner { get; set; }
    bool IsOutput { get; set; }
    List<Guid> SourceIds { get; }
    void AppendOutput(GH_Path path, IEnumerable<object> values);
  }

  /// <summary>Casts between goo, plain values and a parameter's type, as the host does when data flows.</summary>
  internal static class GH_Cast
  {
    /// <summary>Reads an item of incoming data as T (a goo type or a plain value type).</summary>
    public static bool To<T>(object item, out T result)
    {
      result = default(T);
      if (item == null) return false;
      if (item is T direct) { result = direct; return true; }
      if (item is IGH_Goo goo)
      {
        if (goo.CastTo(out T cast)) { result = cast; return true; }
        if (goo.ScriptVariable() is T plain) { result = plain; return true; }
      }
      if (typeof(IGH_Goo).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract && !typeof(T).IsInterface)
      {
        var target = (IGH_Goo)Activator.CreateInstance(typeof(T));
        if (target.CastFrom(item)) { result = (T)target; return true; }
        return false;
      }
      if (typeof(T) == typeof(IGH_Goo) || typeof(T) == typeof(IGH_GeometricGoo))
      {
        var wrapped = GH_Convert.ToGoo(item);
        if (wrapped is T w) { result = w; return true; }
      }
      return false;
    }

    /// <summary>Wraps a value in the goo type T of a parameter.</summary>
    public static T ToGoo<T>(object value) where T : IGH_Goo
    {
      if (value == null) return default(T);
      if (value is T t) return t;
      if (typeof(T).IsInterface || typeof(T).IsAbstract)
        return GH_Convert.ToGoo(value) is T g ? g : default(T);
      if (To(value, out T cast)) return cast;
      throw new InvalidCastException($"Data conversion failed from {TypeNameOf(value)} to {typeof(T).Name}");
    }

    public static string TypeNameOf(object value) => value is IGH_Goo g ? g.TypeName : value.GetType().Name;
  }

  public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param, IGH_ParamInternal where T : class, IGH_Goo
  {
    readonly List<IGH_Param> sources = new List<IGH_Param>();
    readonly List<IGH_Param> recipients = new List<IGH_Param>();
    protected GH_Structure<T> m_data = new GH_Structure<T>();

    protected GH_Param(string name, string nickname, string description, string category, string subCategory, GH_ParamAccess access)
      : base(name, nickname, description, category, subCategory) { Access = access; }
    protected GH_Param(GH_InstanceDescription tag, GH_ParamAccess access)
      : this(tag.Name, tag.NickName, tag.Description, tag.Category, tag.SubCategory, access) { }

    /// <summary>The ids of the sources, read from an archive; the document wires them once all objects exist.</summary>
    internal List<Guid> SourceIds = new List<Guid>();

    public override bool Write(GH_IWriter writer)
    {
      base.Write(writer);
      writer.SetBoolean("Optional", Optional);
      writer.SetInt32("Mapping", (int)DataMapping);
      writer.SetInt32("SourceCount", sources.Count);
      for (int i = 0; i < sources.Count; i++) writer.SetString("Source", i, sources[i].InstanceGuid.ToString());
      return true;
    }
    public override bool Read(GH_IReader reader)
    {
      base.Read(reader);
      bool optional = Optional;
      if (reader.TryGetBoolean("Optional", ref optional)) Optional = optional;
      int mapping = 0;
      if (reader.TryGetInt32("Mapping", ref mapping)) DataMapping = (GH_DataMapping)mapping;
      int count = 0;
      reader.TryGetInt32("SourceCount", ref count);
      SourceIds = Enumerable.Range(0, count).Select(i => new Guid(reader.GetString("Source", i))).ToList();
      return true;
    }

    public GH_ParamAccess Access { get; set; }
    public bool Optional { get; set; }
    public GH_DataMapping DataMapping { get; set; }
    internal GH_Component Owner;
    internal bool IsOutput;
    GH_Component IGH_ParamInternal.Owner { get => Owner; set => Owner = value; }
    bool IGH_ParamInternal.IsOutput { get => IsOutput; set => IsOutput = value; }
    List<Guid> IGH_ParamInternal.SourceIds => SourceIds;
    void IGH_ParamInternal.AppendOutput(GH_Path path, IEnumerable<object> values)
    {
      var branch = m_data.EnsurePath(path);
      foreach (var v in values) branch.Add(Convert(v));
    }
    public GH_ParamKind Kind => Owner == null ? GH_ParamKind.floating : IsOutput ? GH_ParamKind.output : GH_ParamKind.input;
    public Type Type => typeof(T);
    public virtual string TypeName => typeof(T).Name.Replace("GH_", "");
    public IList<IGH_Param> Sources => sources;
    public IList<IGH_Param> Recipients => recipients;
    public int SourceCount => sources.Count;
    public GH_Structure<T> VolatileData => m_data;
    IGH_Structure IGH_Param.VolatileData => m_data;
    public int VolatileDataCount => m_data.DataCount;

    public void AddSource(IGH_Param source)
    {
      if (sources.Contains(source)) return;
      sources.Add(source);
      source.Recipients.Add(this);
      ExpireSolution(false);
    }
    public void RemoveSource(IGH_Param source)
    {
      if (!sources.Remove(source)) return;
      source.Recipients.Remove(this);
      ExpireSolution(false);
    }
    public void RemoveAllSources() { foreach (var s in sources.ToList()) RemoveSource(s); }
    /// <summary>Cuts every wire of the parameter, to its sources and to its recipients.</summary>
    public void IsolateObject()
    {
      RemoveAllSources();
      foreach (var r in recipients.ToList()) r.RemoveSource(this);
    }
    public void AddVolatileData(GH_Path path, int index, object data) => m_data.Insert(Convert(data), path, index);
    public void AddVolatileDataList(GH_Path path, System.Collections.IEnumerable list) => m_data.AppendRange(list.Cast<object>().Select(Convert), path);
    public void AddVolatileDataTree(IGH_Structure tree)
    {
      foreach (var path in tree.Paths) AddVolatileDataList(path, tree.get_Branch(path));
    }

    public override void ClearData() { base.ClearData(); m_data = new GH_Structure<T>(); }
    public override void CreateAttributes() => m_attributes = new Attributes.GH_FloatingParamAttributes(this);

    /// <summary>An input parameter expires its component; any other expires itself and its recipients.</summary>
    public override void ExpireSolution(bool recompute)
    {
      if (Kind == GH_ParamKind.input) { Expired = true; Owner.ExpireSolution(recompute); }
      else base.ExpireSolution(recompute);
    }
    protected override void ExpireDownStreamObjects() { foreach (var r in recipients) r.ExpireSolution(false); }

    /// <summary>Data from the sources, each item cast to T; without sources, the persistent data.</summary>
    public override void CollectData()
    {
      ClearData();
      if (sources.Count == 0) CollectPersistentData();
      foreach (var source in sources)
      {
        var tree = source.VolatileData;
        foreach (var path in tree.Paths.ToList())
        {
          var target = m_data.EnsurePath(path);
          foreach (var item in tree.get_Branch(path))
            target.Add(Convert(item));
        }
      }
      if (DataMapping == GH_DataMapping.None) return;
      var collected = m_data;
      m_data = new GH_Structure<T>();
      foreach (var path in collected.Paths)
      {
        var items = collected.get_Branch(path);
        if (DataMapping == GH_DataMapping.Flatten) m_data.AppendRange(items, new GH_Path(0));
        else for (int i = 0; i < items.Count; i++) m_data.Append(items[i], path.AppendElement(i));
      }
    }
    protected virtual void CollectPersistentData() { }

    /// <summary>A cast the parameter prefers for incoming data; null lets the usual casts run.</summary>
    protected virtual T PreferredCast(object data) => null;

    protected T Convert(object item)
    {
      if (item == null) return null;
      var preferred = PreferredCast(item is IGH_Goo g && !(item is T) ? g.ScriptVariable() : item);
      if (preferred != null) return preferred;
      try { return GH_Cast.ToGoo<T>(item); }
      catch (InvalidCastException e) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message); return null; }
    }
  }

  public abstract class GH_PersistentParam<T> : GH_Param<T>, IGH_PersistentParam where T : class, IGH_Goo
  {
    protected GH_PersistentParam(string name, string nickname, string description, string category, string subCategory)
      : base(name, nickname, description, category, subCategory, GH_ParamAccess.item) { }
    protected GH_PersistentParam(GH_InstanceDescription tag) : base(tag, GH_ParamAccess.item) { }

    /// <summary>Help page, a blank instance of T, and the prompts the host shows to set persistent data by hand.</summary>
    protected virtual string HtmlHelp_Source() => Description;
    protected virtual T InstantiateT() => (T)Activator.CreateInstance(typeof(T));
    protected virtual GH_GetterResult Prompt_Singular(ref T value) => GH_GetterResult.cancel;
    protected virtual GH_GetterResult Prompt_Plural(ref List<T> values) => GH_GetterResult.cancel;

    /// <summary>Writes the persistent (internalised) data: per branch its path and each item's type and content.</summary>
    public override bool Write(GH_IWriter writer)
    {
      base.Write(writer);
      var data = writer.CreateChunk("PersistentData");
      data.SetInt32("BranchCount", PersistentData.PathCount);
      for (int b = 0; b < PersistentData.PathCount; b++)
      {
        var branch = data.CreateChunk("Branch", b);
        branch.SetString("Path", string.Join(";", PersistentData.get_Path(b).Indices));
        var items = PersistentData.get_Branch(b);
        branch.SetInt32("ItemCount", items.Count);
        for (int i = 0; i < items.Count; i++)
        {
          var item = branch.CreateChunk("Item", i);
          if (items[i] == null) continue;
          item.SetString("TypeName", items[i].GetType().FullName);
          items[i].Write(item);
        }
      }
      return true;
    }
    public override bool Read(GH_IReader reader)
    {
      base.Read(reader);
      var data = reader.FindChunk("PersistentData");
      if (data == null) return true;
      var tree = new GH_Structure<T>();
      for (int b = 0; b < data.GetInt32("BranchCount"); b++)
      {
        var branch = data.FindChunk("Branch", b);
        var items = tree.EnsurePath(new GH_Path(branch.GetString("Path").Split(';').Select(int.Parse).ToArray()));
        for (int i = 0; i < branch.GetInt32("ItemCount"); i++)
        {
          var item = branch.FindChunk("Item", i);
          string typeName = null;
          if (!item.TryGetString("TypeName", ref typeName)) { items.Add(null); continue; }
          var type = GH_Document.FindType(typeName);
          var goo = type != null && typeof(T).IsAssignableFrom(type) ? (T)Activator.CreateInstance(type) : InstantiateT();
          goo.Read(item);
          items.Add(goo);
        }
      }
      PersistentData = tree;
      return true;
    }
    GH_Structure<T> m_dataPersistent = new GH_Structure<T>();
    public GH_Structure<T> PersistentData { get => m_dataPersistent; private set => m_dataPersistent = value; }
    public void SetPersistentData(params object[] values)
    {
      PersistentData = new GH_Structure<T>();
      foreach (var v in values) PersistentData.Append(Convert(v), new GH_Path(0));
      ExpireSolution(false);
    }
    public void SetPersistentData(IGH_Structure data)
    {
      PersistentData = new GH_Structure<T>();
      foreach (var path in data.Paths)
      {
        var branch = PersistentData.EnsurePath(path);
        foreach (var item in data.get_Branch(path)) branch.Add(Convert(item));
      }
      ExpireSolution(false);
    }
    /// <summary>The host's parameter menu: "Internalise data" copies the collected data into the persistent data and
    /// drops the sources.</summary>
    protected override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
    {
      Menu_AppendItem(menu, "Internalise data", (s, e) =>
      {
        var data = VolatileData.Duplicate();
        RemoveAllSources();
        PersistentData = data;
        ExpireSolution(true);
      }, SourceCount > 0, false);
    }

    protected override void CollectPersistentData()
    {
      foreach (var path in PersistentData.Paths)
        m_data.AppendRange(PersistentData.get_Branch(path).Select(g => g == null ? null : (T)g.Duplicate()), path);
    }
  }
}

namespace Grasshopper.Kernel.Parameters
{
  using System.Collections.Generic;
  using Grasshopper.Kernel.Types;

  public class Param_GenericObject : GH_PersistentParam<IGH_Goo>
  {
    public Param_GenericObject() : base("Generic Data", "Data", "Contains a collection of generic data", "Params", "Primitive") { }
    public override Guid ComponentGuid => new Guid("27608fc6-2c59-4547-92d0-4a7b96eae913");
    public override string TypeName => "Generic Data";
  }
  public class Param_Number : GH_PersistentParam<GH_Number>
  {
    public Param_Number() : base("Number", "Num", "Contains a collection of floating point numbers", "Params", "Primitive") { }
    public override Guid ComponentGuid => new Guid("b3c4cc1f-54d2-452b-9656-c866215f8ee3");
  }
  public class Param_Integer : GH_PersistentParam<GH_Integer>
  {
    public Param_Integer() : base("Integer", "Int", "Contains a collection of integer numbers", "Params", "Primitive") { }
    /// <summary>Values the host offers by name in the parameter's menu.</summary>
    public List<KeyValuePair<string, int>> NamedValues { get; } = new List<KeyValuePair<string, int>>();
    public void AddNamedValue(string name, int value) => NamedValues.Add(new KeyValuePair<string, int>(name, value));
    public override Guid ComponentGuid => new Guid("84cdf400-cb97-4b2c-b67f-c7cd8cbc56ca");
  }
  public class Param_Boolean : GH_PersistentParam<GH_Boolean>
  {
    public Param_Boolean() : base("Boolean", "Bool", "Contains a collection of boolean values", "Params", "Primitive") { }
    public override Guid ComponentGuid => new Guid("f8e4585f-2c7c-452d-9847-5b06c04ec85e");
  }
  public class Param_String : GH_PersistentParam<GH_String>
  {
    public Param_String() : base("Text", "Txt", "Contains a collection of text fragments", "Params", "Primitive") { }
    public override Guid ComponentGuid => new Guid("af21f169-c246-40ee-8aa6-1a0c50fd1ab5");
  }
  public class Param_Colour : GH_PersistentParam<GH_Colour>
  {
    public Param_Colour() : base("Colour", "Col", "Contains a collection of colours", "Params", "Primitive") { }
    public override Guid ComponentGuid => new Guid("07bb2a52-f757-4ddf-879e-e80b31b41c7a");
  }
  public class Param_Interval : GH_PersistentParam<GH_Interval>
  {
    public Param_Interval() : base("Domain", "Dom", "Contains a collection of numeric domains", "Params", "Primitive") { }
    public override Guid ComponentGuid => new Guid("ab1ad3ad-ebc8-49ea-b512-10b1c25bc19b");
  }
  public class Param_Point : GH_PersistentParam<GH_Point>
  {
    public Param_Point() : base("Point", "Pt", "Contains a collection of three-dimensional points", "Params", "Geometry") { }
    public override Guid ComponentGuid => new Guid("56babce2-cd82-4733-ac3d-7a1ff7763fd1");
  }
  public class Param_Vector : GH_PersistentParam<GH_Vector>
  {
    public Param_Vector() : base("Vector", "Vec", "Contains a collection of three-dimensional vectors", "Params", "Geometry") { }
    public override Guid ComponentGuid => new Guid("001ed889-ef0e-44ff-9709-78aa3eaef56e");
  }
  public class Param_Line : GH_PersistentParam<GH_Line>
  {
    public Param_Line() : base("Line", "Ln", "Contains a collection of line segments", "Params", "Geometry") { }
    public override Guid ComponentGuid => new Guid("e9517d1b-5225-46b6-9e9e-07d0638b2a0d");
  }
  /// <summary>Any geometry (its goo kept as it comes, plain geometry wrapped in its goo).</summary>
  public class Param_Geometry : GH_PersistentParam<IGH_GeometricGoo>
  {
    public Param_Geometry() : base("Geometry", "Geo", "Contains a collection of generic geometry", "Params", "Geometry") { }
    public override Guid ComponentGuid => new Guid("a4c1d2e7-5b3f-4e9a-8c61-0d2f7b9e3a15");
  }
  public class Param_Surface : GH_PersistentParam<GH_Surface>
  {
    public Param_Surface() : base("Surface", "Srf", "Contains a collection of generic surfaces", "Params", "Geometry") { }
    public override Guid ComponentGuid => new Guid("5b6f3c2e-8d41-4a7e-9f0a-2c9e6d1b7a43");
  }
  public class Param_Brep : GH_PersistentParam<GH_Brep>
  {
    public Param_Brep() : base("Brep", "Brep", "Contains a collection of breps", "Params", "Geometry") { }
    public override Guid ComponentGuid => new Guid("c3a0e7d5-1f6b-4b82-a4d9-7e2f05b8c916");
  }
  public class Param_Curve : GH_PersistentParam<GH_Curve>
  {
    public Param_Curve() : base("Curve", "Crv", "Contains a collection of generic curves", "Params", "Geometry") { }
    public override Guid ComponentGuid => new Guid("52a4958b-da4f-473e-9a8c-f3b49124c032");
  }
}
