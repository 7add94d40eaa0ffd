// Stand-in for the host's component base (Grasshopper.Kernel.GH_Component): input and output parameter managers and
// the host's iteration (item inputs solve once per item, list and tree inputs come whole). Written from the
// project's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
  public interface IGH_Component : IGH_ActiveObject
  {
    GH_ComponentParamServer Params { get; }
    bool Hidden { get; set; }
  }

  public enum GH_ParameterSide { Input, Output }

  /// <summary>A component whose inputs or outputs the user adds and removes (the host's zoomable +/- buttons).</summary>
  public interface IGH_VariableParameterComponent
  {
    bool CanInsertParameter(GH_ParameterSide side, int index);
    bool CanRemoveParameter(GH_ParameterSide side, int index);
    IGH_Param CreateParameter(GH_ParameterSide side, int index);
    bool DestroyParameter(GH_ParameterSide side, int index);
    void VariableParameterMaintenance();
  }

  public class GH_ComponentParamServer
  {
    readonly GH_Component owner;
    internal GH_ComponentParamServer(GH_Component owner) { this.owner = owner; }
    public List<IGH_Param> Input { get; } = new List<IGH_Param>();
    public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    public bool RegisterInputParam(IGH_Param param) => RegisterInputParam(param, Input.Count);
    public bool RegisterInputParam(IGH_Param param, int index) => Register(param, index, Input, false);
    public bool RegisterOutputParam(IGH_Param param) => RegisterOutputParam(param, Output.Count);
    public bool RegisterOutputParam(IGH_Param param, int index) => Register(param, index, Output, true);
    bool Register(IGH_Param param, int index, List<IGH_Param> list, bool output)
    {
      GH_Component.Attach(param, owner, output);
      list.Insert(Math.Min(index, list.Count), param);
      if (owner.Attributes != null) param.Attributes = new Attributes.GH_LinkedParamAttributes(param, owner.Attributes);
      return true;
    }
    public bool UnregisterInputParameter(IGH_Param param) => Unregister(param, Input);
    public bool UnregisterOutputParameter(IGH_Param param) => Unregister(param, Output);
    bool Unregister(IGH_Param param, List<IGH_Param> list)
    {
      param.RemoveAllSources();
      foreach (var r in param.Recipients.ToList()) r.RemoveSource(param);
      return list.Remove(param);
    }
    public void OnParametersChanged() => owner.Attributes?.ExpireLayout();
  }

  public interface IGH_DataAccess
  {
    int Iteration { get; }
    GH_Path ParameterTargetPath(int index);
    bool GetData<T>(int index, ref T destination);
    bool GetData<T>(string name, ref T destination);
    bool GetDataList<T>(int index, List<T> list);
    bool GetDataList<T>(string name, List<T> list);
    bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
    bool SetData(int index, object data);
    bool SetDataList(int index, IEnumerable data);
    bool SetDataTree(int index, IGH_Structure tree);
  }

  public abstract class GH_Component : GH_ActiveObject, IGH_Component
  {
    protected GH_Component(string name, string nickname, string description, string category, string subCategory)
      : base(name, nickname, description, category, subCategory)
    {
      Params = new GH_ComponentParamServer(this);
      PostConstructor();
    }
    /// <summary>Runs while the base constructor runs: registers the inputs and outputs.</summary>
    protected virtual void PostConstructor()
    {
      RegisterInputParams(new GH_InputParamManager(this));
      RegisterOutputParams(new GH_OutputParamManager(this));
    }

    public GH_ComponentParamServer Params { get; }
    public bool Hidden { get; set; }
    public string Message { get; set; }
    /// <summary>How often SolveInstance has run in the current solution (1 during the first call).</summary>
    public int RunCount { get; private set; }

    protected abstract void RegisterInputParams(GH_InputParamManager pManager);
    protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
    protected abstract void SolveInstance(IGH_DataAccess DA);
    protected virtual void BeforeSolveInstance() { }
    protected virtual void AfterSolveInstance() { }

    public override void CreateAttributes() => m_attributes = new Attributes.GH_ComponentAttributes(this);
    protected override void AppendAdditionalMenuItems(ToolStripDropDown menu) => AppendAdditionalComponentMenuItems(menu);
    protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) { }

    /// <summary>Writes the component with its input and output parameters, each with its type.</summary>
    public override bool Write(GH_IWriter writer)
    {
      base.Write(writer);
      for (int i = 0; i < Params.Input.Count; i++) WriteParam(Params.Input[i], writer.CreateChunk("param_input", i));
      for (int i = 0; i < Params.Output.Count; i++) WriteParam(Params.Output[i], writer.CreateChunk("param_output", i));
      return true;
    }
    static void WriteParam(IGH_Param param, GH_IWriter chunk)
    {
      chunk.SetString("TypeName", param.GetType().FullName);
      param.Write(chunk);
    }
    /// <summary>Reads the parameters; a variable-parameter component first makes again those it lacks.</summary>
    public override bool Read(GH_IReader reader)
    {
      base.Read(reader);
      if (this is IGH_VariableParameterComponent variable)
      {
        for (int i = Params.Input.Count; reader.ChunkExists("param_input", i); i++)
          Params.RegisterInputParam(variable.CreateParameter(GH_ParameterSide.Input, i) ?? NewParam(reader.FindChunk("param_input", i)), i);
        for (int i = Params.Output.Count; reader.ChunkExists("param_output", i); i++)
          Params.RegisterOutputParam(variable.CreateParameter(GH_ParameterSide.Output, i) ?? NewParam(reader.FindChunk("param_output", i)), i);
        variable.VariableParameterMaintenance();
      }
      for (int i = 0; i < Params.Input.Count; i++)
        if (reader.ChunkExists("param_input", i)) Params.Input[i].Read(reader.FindChunk("param_input", i));
      for (int i = 0; i < Params.Output.Count; i++)
        if (reader.ChunkExists("param_output", i)) Params.Output[i].Read(reader.FindChunk("param_output", i));
      return true;
    }
    static IGH_Param NewParam(GH_IReader chunk) => (IGH_Param)Activator.CreateInstance(GH_Document.FindType(chunk.GetString("TypeName")));

    public override void ClearData()
    {
      base.ClearData();
      foreach (var p in Params.Input.Concat(Params.Output)) p.ClearData();
    }
    protected override void ExpireDownStreamObjects()
    {
      foreach (var output in Params.Output)
        if (output is GH_ActiveObject o) o.ExpireDownStream();
    }

    public override void CollectData()
    {
      foreach (var input in Params.Input) input.CollectData();
    }

    /// <summary>Solves the component on the data its inputs collected, iterating as the host does.</summary>
    public override void ComputeData()
    {
      Phase = GH_SolutionPhase.Computing;
      RunCount = 0;
      try
      {
        foreach (var input in Params.Input.Where(p => !p.Optional && p.VolatileDataCount == 0))
        {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {input.NickName} failed to collect data");
          return;
        }
        BeforeSolveInstance();
        var nonTree = Params.Input.Where(p => p.Access != GH_ParamAccess.tree).ToList();
        int branches = Math.Max(1, nonTree.Select(p => p.VolatileData.PathCount).DefaultIfEmpty(1).Max());
        int iteration = 0;
        for (int b = 0; b < branches; b++)
        {
          var lead = nonTree.Where(p => p.VolatileData.PathCount > 0).OrderByDescending(p => p.VolatileData.PathCount).FirstOrDefault();
          GH_Path path = lead == null ? new GH_Path(0) : lead.VolatileData.Paths[Math.Min(b, lead.VolatileData.PathCount - 1)];
          int items = Math.Max(1, Params.Input.Where(p => p.Access == GH_ParamAccess.item)
            .Select(p => BranchOf(p, b)?.Count ?? 0).DefaultIfEmpty(1).Max());
          for (int i = 0; i < items; i++)
          {
            RunCount++;
            var access = new GH_DataAccess(this, b, i, iteration++, items > 1, path);
            try { SolveInstance(access); }
            catch (Exception e) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + (e.InnerException ?? e).Message); }
          }
        }
        AfterSolveInstance();
      }
      finally { Phase = GH_SolutionPhase.Computed; Expired = false; }
    }

    internal static IList BranchOf(IGH_Param p, int branch)
    {
      var tree = p.VolatileData;
      if (tree.PathCount == 0) return null;
      return tree.get_Branch(tree.Paths[Math.Min(branch, tree.PathCount - 1)]);
    }

    public class GH_InputParamManager
    {
      readonly GH_Component owner;
      internal GH_InputParamManager(GH_Component owner) { this.owner = owner; }
      public IGH_Param this[int index] => owner.Params.Input[index];
      public int ParamCount => owner.Params.Input.Count;
      public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
      {
        param.Name = name; param.NickName = nickname; param.Description = description; param.Access = access;
        Attach(param, owner, false);
        owner.Params.Input.Add(param);
        return owner.Params.Input.Count - 1;
      }
      int Add<P>(P param, string name, string nickname, string description, GH_ParamAccess access, object[] defaults) where P : IGH_PersistentParam
      {
        int index = AddParameter(param, name, nickname, description, access);
        if (defaults != null)
        {
          var tree = new GH_Structure<IGH_Goo>();
          foreach (var d in defaults) tree.Append(GH_Convert.ToGoo(d), new GH_Path(0));
          param.SetPersistentData(tree);
        }
        return index;
      }
      public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        Add(new Param_GenericObject(), name, nickname, description, access, null);
      public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        Add(new Param_Number(), name, nickname, description, access, null);
      public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) =>
        Add(new Param_Number(), name, nickname, description, access, new object[] { @default });
      public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        Add(new Param_Integer(), name, nickname, description, access, null);
      public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) =>
        Add(new Param_Integer(), name, nickname, description, access, new object[] { @default });
      public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        Add(new Param_Boolean(), name, nickname, description, access, null);
      public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) =>
        Add(new Param_Boolean(), name, nickname, description, access, new object[] { @default });
      public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        Add(new Param_String(), name, nickname, description, access, null);
      public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default) =>
        Add(new Param_String(), name, nickname, description, access, new object[] { @default });
      public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, IEnumerable<string> @default) =>
        Add(new Param_String(), name, nickname, description, access, @default.Cast<object>().ToArray());
      public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        Add(new Param_Point(), name, nickname, description, access, null);
      public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        Add(new Param_Vector(), name, nickname, description, access, null);
      public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access, Vector3d @default) =>
        Add(new Param_Vector(), name, nickname, description, access, new object[] { @default });
      public int AddLineParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        Add(new Param_Line(), name, nickname, description, access, null);
      public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        Add(new Param_Curve(), name, nickname, description, access, null);
      public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        Add(new Param_Interval(), name, nickname, description, access, null);
      public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access, Interval @default) =>
        Add(new Param_Interval(), name, nickname, description, access, new object[] { @default });
      public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        Add(new Param_Colour(), name, nickname, description, access, null);
      public int AddSurfaceParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        Add(new Param_Surface(), name, nickname, description, access, null);
    }

    public class GH_OutputParamManager
    {
      readonly GH_Component owner;
      internal GH_OutputParamManager(GH_Component owner) { this.owner = owner; }
      public IGH_Param this[int index] => owner.Params.Output[index];
      public int ParamCount => owner.Params.Output.Count;
      public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
      {
        param.Name = name; param.NickName = nickname; param.Description = description; param.Access = access;
        Attach(param, owner, true);
        owner.Params.Output.Add(param);
        return owner.Params.Output.Count - 1;
      }
      public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        AddParameter(new Param_GenericObject(), name, nickname, description, access);
      public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        AddParameter(new Param_Number(), name, nickname, description, access);
      public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        AddParameter(new Param_Integer(), name, nickname, description, access);
      public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        AddParameter(new Param_Boolean(), name, nickname, description, access);
      public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        AddParameter(new Param_String(), name, nickname, description, access);
      public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        AddParameter(new Param_Point(), name, nickname, description, access);
      public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        AddParameter(new Param_Vector(), name, nickname, description, access);
      public int AddLineParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        AddParameter(new Param_Line(), name, nickname, description, access);
      public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        AddParameter(new Param_Curve(), name, nickname, description, access);
      public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        AddParameter(new Param_Interval(), name, nickname, description, access);
      public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        AddParameter(new Param_Colour(), name, nickname, description, access);
      public int AddSurfaceParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        AddParameter(new Param_Surface(), name, nickname, description, access);
      public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        AddParameter(new Param_Brep(), name, nickname, description, access);
      public void RegisterParam(IGH_Param param, string name, string nickname, string description) =>
        AddParameter(param, name, nickname, description, GH_ParamAccess.item);
      public void Register_GenericParam(string name, string nickname, string description) =>
        AddGenericParameter(name, nickname, description, GH_ParamAccess.item);
      public void Register_GenericParam(string name, string nickname, string description, GH_ParamAccess access) =>
        AddGenericParameter(name, nickname, description, access);
      public void Register_CurveParam(string name, string nickname, string description) =>
        AddCurveParameter(name, nickname, description, GH_ParamAccess.item);
      public void Register_CurveParam(string name, string nickname, string description, GH_ParamAccess access) =>
        AddCurveParameter(name, nickname, description, access);
      public void Register_GeometryParam(string name, string nickname, string description) =>
        AddParameter(new Param_Geometry(), name, nickname, description, GH_ParamAccess.item);
      public void Register_GeometryParam(string name, string nickname, string description, GH_ParamAccess access) =>
        AddParameter(new Param_Geometry(), name, nickname, description, access);
      public void Register_DoubleParam(string name, string nickname, string description) =>
        AddNumberParameter(name, nickname, description, GH_ParamAccess.item);
      public void Register_IntegerParam(string name, string nickname, string description) =>
        AddIntegerParameter(name, nickname, description, GH_ParamAccess.item);
      public void Register_IntegerParam(string name, string nickname, string description, GH_ParamAccess access) =>
        AddIntegerParameter(name, nickname, description, access);
      public void Register_BooleanParam(string name, string nickname, string description) =>
        AddBooleanParameter(name, nickname, description, GH_ParamAccess.item);
      public void Register_StringParam(string name, string nickname, string description) =>
        AddTextParameter(name, nickname, description, GH_ParamAccess.item);
    }

    internal static void Attach(IGH_Param param, GH_Component owner, bool output)
    {
      var p = (IGH_ParamInternal)param;
      p.Owner = owner;
      p.IsOutput = output;
      ((GH_DocumentObject)param).document = owner.document;
    }
  }

  /// <summary>One iteration's view of the inputs and outputs.</summary>
  internal class GH_DataAccess : IGH_DataAccess
  {
    readonly GH_Component component;
    readonly int branch, item;
    readonly bool multipleItems;
    readonly GH_Path path;
    public GH_DataAccess(GH_Component component, int branch, int item, int iteration, bool multipleItems, GH_Path path)
    {
      this.component = component; this.branch = branch; this.item = item; this.multipleItems = multipleItems; this.path = path;
      Iteration = iteration;
    }
    public int Iteration { get; }
    public GH_Path ParameterTargetPath(int index) => path;

    public bool GetData<T>(int index, ref T destination)
    {
      var data = GH_Component.BranchOf(component.Params.Input[index], branch);
      if (data == null || data.Count == 0) return false;
      var value = data[Math.Min(item, data.Count - 1)];
      if (!GH_Cast.To(value, out T result))
      {
        if (value != null)
          component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {GH_Cast.TypeNameOf(value)} to {typeof(T).Name}");
        return false;
      }
      destination = result;
      return true;
    }

    /// <summary>The input of that name (the host reads inputs by name too).</summary>
    int IndexOf(string name)
    {
      int index = component.Params.Input.FindIndex(p => p.Name == name);
      if (index < 0) throw new ArgumentException("no input named " + name);
      return index;
    }
    public bool GetData<T>(string name, ref T destination) => GetData(IndexOf(name), ref destination);
    public bool GetDataList<T>(string name, List<T> list) => GetDataList(IndexOf(name), list);

    public bool GetDataList<T>(int index, List<T> list)
    {
      var data = GH_Component.BranchOf(component.Params.Input[index], branch);
      if (data == null || data.Count == 0) return false;
      foreach (var value in data)
      {
        if (GH_Cast.To(value, out T result)) list.Add(result);
        else if (value != null)
          component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {GH_Cast.TypeNameOf(value)} to {typeof(T).Name}");
      }
      return true;
    }

    public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
    {
      var source = component.Params.Input[index].VolatileData;
      if (source is GH_Structure<T> same) { tree = same; return true; }
      tree = new GH_Structure<T>();
      foreach (var p in source.Paths)
      {
        var target = tree.EnsurePath(p);
        foreach (var value in source.get_Branch(p))
          target.Add(GH_Cast.To(value, out T result) ? result : default(T));
      }
      return true;
    }

    IGH_ParamInternal Output(int index) => (IGH_ParamInternal)component.Params.Output[index];

    public bool SetData(int index, object data)
    {
      Output(index).AppendOutput(path, new[] { data });
      return true;
    }
    public bool SetDataList(int index, IEnumerable data)
    {
      var target = multipleItems ? path.AppendElement(item) : path;
      Output(index).AppendOutput(target, data == null ? new object[0] : data.Cast<object>());
      return true;
    }
    public bool SetDataTree(int index, IGH_Structure tree)
    {
      var output = Output(index);
      foreach (var p in tree.Paths) output.AppendOutput(p, tree.get_Branch(p).Cast<object>());
      return true;
    }
  }
}
