// Stand-in for the host's document (Grasshopper.Kernel.GH_Document): holds objects and wires and solves the expired
// ones in order, each after the objects it draws data from. Written from the project's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using GH_IO.Serialization;

namespace Grasshopper.Kernel
{
  public enum GH_ProcessStep { PreProcess, Process, PostProcess }

  public class GH_DocObjectEventArgs : EventArgs
  {
    public GH_DocObjectEventArgs(GH_Document document, IList<IGH_DocumentObject> objects) { Document = document; Objects = objects; }
    public GH_Document Document { get; }
    public IList<IGH_DocumentObject> Objects { get; }
    public int ObjectCount => Objects.Count;
  }
  public class GH_SolutionEventArgs : EventArgs
  {
    public GH_SolutionEventArgs(GH_Document document) { Document = document; }
    public GH_Document Document { get; }
  }

  /// <summary>Saves a document into its file (the host's archive, under the name "Definition").</summary>
  public class GH_DocumentIO
  {
    public GH_DocumentIO(GH_Document document) { Document = document; }
    public GH_Document Document { get; }
    public bool Save()
    {
      if (string.IsNullOrEmpty(Document.FilePath)) return false;
      var archive = new GH_Archive();
      archive.AppendObject(Document, "Definition");
      return archive.WriteToFile(Document.FilePath, true, false);
    }
  }

  public class GH_Document : GH_ISerializable, IDisposable
  {
    public delegate void ObjectsAddedEventHandler(object sender, GH_DocObjectEventArgs e);
    public delegate void ObjectsDeletedEventHandler(object sender, GH_DocObjectEventArgs e);
    public delegate void SolutionStartEventHandler(object sender, GH_SolutionEventArgs e);
    public delegate void SolutionEndEventHandler(object sender, GH_SolutionEventArgs e);
    public delegate void GH_ScheduleDelegate(GH_Document document);
    public event ObjectsAddedEventHandler ObjectsAdded;
    public event ObjectsDeletedEventHandler ObjectsDeleted;
    public event SolutionStartEventHandler SolutionStart;
    public event SolutionEndEventHandler SolutionEnd;

    readonly List<IGH_DocumentObject> objects = new List<IGH_DocumentObject>();
    bool solving, again;
    readonly List<GH_ScheduleDelegate> scheduled = new List<GH_ScheduleDelegate>();

    public IList<IGH_DocumentObject> Objects => objects;
    public int ObjectCount => objects.Count;
    public string FilePath { get; set; }
    public bool Enabled { get; set; } = true;
    public GH_ProcessStep SolutionState { get; private set; } = GH_ProcessStep.PostProcess;
    /// <summary>The objects the last solution computed, in order (the host shows them as freshly solved).</summary>
    public List<IGH_DocumentObject> SolvedObjects { get; } = new List<IGH_DocumentObject>();

    public bool AddObject(IGH_DocumentObject obj, bool update) => AddObject(obj, update, objects.Count);
    public bool AddObject(IGH_DocumentObject obj, bool update, int index)
    {
      if (!Insert(obj, index)) return false;
      Added(obj);
      if (update) NewSolution(false);
      return true;
    }
    bool Insert(IGH_DocumentObject obj, int index)
    {
      if (objects.Contains(obj)) return false;
      objects.Insert(Math.Min(index, objects.Count), obj);
      if (obj.Attributes == null) obj.CreateAttributes();
      if (obj is GH_DocumentObject d)
      {
        d.document = this;
        if (d is GH_Component c)
          foreach (var p in c.Params.Input.Concat(c.Params.Output)) ((GH_DocumentObject)p).document = this;
        if (d.SavedPivot.HasValue) d.Attributes.Pivot = d.SavedPivot.Value;
      }
      return true;
    }
    /// <summary>Tells the object and who listens that it is in the document.</summary>
    void Added(IGH_DocumentObject obj)
    {
      if (obj is GH_DocumentObject d)
      {
        d.AddedToDocument(this);
        d.DocumentContextChanged(this, GH_DocumentContext.Loaded);
      }
      ObjectsAdded?.Invoke(this, new GH_DocObjectEventArgs(this, new[] { obj }));
    }

    /// <summary>Takes objects out of the document: their wires are cut and the document tells who listens.</summary>
    public void RemoveObjects(IList<IGH_DocumentObject> removed, bool update)
    {
      foreach (var obj in removed)
      {
        foreach (var p in ParamsOf(obj)) { p.RemoveAllSources(); foreach (var r in p.Recipients.ToList()) r.RemoveSource(p); }
        objects.Remove(obj);
        (obj as GH_DocumentObject)?.RemovedFromDocument(this);
      }
      ObjectsDeleted?.Invoke(this, new GH_DocObjectEventArgs(this, removed));
      if (update) NewSolution(false);
    }
    public bool RemoveObject(IGH_DocumentObject obj, bool update)
    {
      if (!objects.Contains(obj)) return false;
      RemoveObjects(new[] { obj }, update);
      return true;
    }

    static IEnumerable<IGH_Param> ParamsOf(IGH_DocumentObject o) =>
      o is IGH_Component c ? c.Params.Input.Concat(c.Params.Output) : o is IGH_Param p ? new[] { p } : new IGH_Param[0];
    IEnumerable<IGH_Param> AllParams => objects.SelectMany(ParamsOf);

    public IGH_Param FindParameter(Guid instanceGuid) => AllParams.FirstOrDefault(p => p.InstanceGuid == instanceGuid);
    /// <summary>The topmost object whose box holds the point (within the radius).</summary>
    public IGH_DocumentObject FindObject(System.Drawing.PointF point, float radius) =>
      objects.LastOrDefault(o => o.Attributes != null && Inflated(o.Attributes.Bounds, radius).Contains(point));
    public IGH_Param FindInputParameter(System.Drawing.PointF point) =>
      AllParams.LastOrDefault(p => p.Kind != GH_ParamKind.output && p.Attributes != null && p.Attributes.Bounds.Contains(point));
    public IGH_Param FindOutputParameter(System.Drawing.PointF point) =>
      AllParams.LastOrDefault(p => p.Kind != GH_ParamKind.input && p.Attributes != null && p.Attributes.Bounds.Contains(point));
    /// <summary>The attributes of the parameter whose input or output grip lies within the radius of the point.</summary>
    public IGH_Attributes FindAttributeByGrip(System.Drawing.PointF point, bool snap, bool inputs, bool outputs, int radius) =>
      AllParams.Select(p => p.Attributes).LastOrDefault(a => a != null &&
        (inputs && a.HasInputGrip && GUI.Canvas.GH_GraphicsUtil.Distance(a.InputGrip, point) <= radius || outputs && a.HasOutputGrip && GUI.Canvas.GH_GraphicsUtil.Distance(a.OutputGrip, point) <= radius));
    public IGH_Attributes FindAttributeByGrip(System.Drawing.PointF point, bool snap, int radius) => FindAttributeByGrip(point, snap, true, true, radius);
    /// <summary>The attributes of the topmost parameter or object whose box holds the point.</summary>
    public IGH_Attributes FindAttribute(System.Drawing.PointF point, bool topLevelOnly) =>
      (topLevelOnly ? null : AllParams.Select(p => p.Attributes).LastOrDefault(a => a != null && a.Bounds.Contains(point)))
      ?? objects.Select(o => o.Attributes).LastOrDefault(a => a != null && a.Bounds.Contains(point));
    static System.Drawing.RectangleF Inflated(System.Drawing.RectangleF r, float by) { r.Inflate(by, by); return r; }

    /// <summary>Closes the document: every object is told that it is unloaded.</summary>
    public void Dispose()
    {
      foreach (var d in objects.OfType<GH_DocumentObject>()) d.DocumentContextChanged(this, GH_DocumentContext.Unloaded);
    }

    /// <summary>A type of any loaded assembly by its full name (the plug-ins are loaded from files).</summary>
    public static Type FindType(string fullName) =>
      AppDomain.CurrentDomain.GetAssemblies().Select(a => { try { return a.GetType(fullName, false); } catch (Exception) { return null; } })
        .FirstOrDefault(t => t != null);

    /// <summary>Writes every object (its type and its own chunk); the parameters write their sources.</summary>
    public bool Write(GH_IWriter writer) => Write(writer, objects);
    public bool Write(GH_IWriter writer, IList<IGH_DocumentObject> objects)
    {
      writer.SetInt32("ObjectCount", objects.Count);
      for (int i = 0; i < objects.Count; i++)
      {
        var chunk = writer.CreateChunk("Object", i);
        chunk.SetString("TypeName", objects[i].GetType().FullName);
        objects[i].Write(chunk.CreateChunk("Container"));
      }
      return true;
    }

    /// <summary>Creates the objects of an archive, lets each read its chunk, then wires the sources.</summary>
    public bool Read(GH_IReader reader)
    {
      for (int i = 0; i < reader.GetInt32("ObjectCount"); i++)
      {
        var chunk = reader.FindChunk("Object", i);
        var type = FindType(chunk.GetString("TypeName")) ?? throw new InvalidOperationException("unknown object type " + chunk.GetString("TypeName"));
        var obj = (IGH_DocumentObject)Activator.CreateInstance(type);
        obj.Read(chunk.FindChunk("Container"));
        Insert(obj, objects.Count);
      }
      var parameters = objects.SelectMany(o => o is IGH_Component c ? c.Params.Input.Concat(c.Params.Output) : new[] { o as IGH_Param })
        .Where(p => p != null).ToList();
      foreach (var p in parameters)
        if (p is IGH_ParamInternal target)
          foreach (var id in target.SourceIds)
          {
            var source = parameters.FirstOrDefault(s => s.InstanceGuid == id);
            if (source != null) p.AddSource(source);
          }
      // Once every object is in and wired, each is told it is loaded.
      foreach (var obj in objects.ToList()) Added(obj);
      return true;
    }

    /// <summary>The object of that id; unless topLevelOnly, also the parameters of components.</summary>
    public IGH_DocumentObject FindObject(Guid instanceGuid, bool topLevelOnly) =>
      objects.FirstOrDefault(o => o.InstanceGuid == instanceGuid) ?? (topLevelOnly ? null : FindParameter(instanceGuid));

    /// <summary>Solves every expired object; when an object asks for a new solution while one runs, another pass follows.</summary>
    public void NewSolution(bool expireAllObjects)
    {
      if (!Enabled) return;
      if (solving) { again = true; return; }
      if (expireAllObjects)
        foreach (var o in objects.OfType<IGH_ActiveObject>()) o.ExpireSolution(false);
      solving = true;
      SolvedObjects.Clear();
      SolutionStart?.Invoke(this, new GH_SolutionEventArgs(this));
      SolutionState = GH_ProcessStep.Process;
      try
      {
        int passes = 0;
        do
        {
          again = false;
          foreach (var o in objects.OfType<GH_ActiveObject>().ToList()) Solve(o);
        } while (again && ++passes < 16);
      }
      finally { solving = false; SolutionState = GH_ProcessStep.PostProcess; }
      SolutionEnd?.Invoke(this, new GH_SolutionEventArgs(this));
      if (scheduled.Count > 0) RunScheduled();
    }

    /// <summary>Calls back once no solution runs (at once when none does; the delay is not waited), then solves.</summary>
    public void ScheduleSolution(int delay, GH_ScheduleDelegate callback)
    {
      scheduled.Add(callback);
      if (!solving) RunScheduled();
    }
    void RunScheduled()
    {
      var callbacks = scheduled.ToList();
      scheduled.Clear();
      foreach (var callback in callbacks) callback?.Invoke(this);
      NewSolution(false);
    }

    void Solve(GH_ActiveObject obj)
    {
      if (!obj.Expired || obj.Phase == GH_SolutionPhase.Collecting || obj.Locked) return;
      obj.Phase = GH_SolutionPhase.Collecting;
      var inputs = obj is GH_Component c ? c.Params.Input : new List<IGH_Param> { (IGH_Param)obj };
      foreach (var input in inputs)
      {
        foreach (var source in input.Sources)
          Solve(source is IGH_ParamInternal sp && sp.Owner != null ? sp.Owner : (GH_ActiveObject)source);
        input.CollectData();
      }
      obj.Phase = GH_SolutionPhase.Collected;
      if (obj is GH_Component component) { component.ComputeData(); SolvedObjects.Add(obj); }
      else { obj.Phase = GH_SolutionPhase.Computed; obj.Expired = false; }
    }
  }
}
