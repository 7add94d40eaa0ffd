// Stand-in for the host's document (Grasshopper.Kernel.GH_Document): holds objects and wires and solves the expired
// ones in order, each after the objects it draws data from. Written from the project's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using GH_IO.Serialization;

namespace Grasshopper.Kernel
{
  public enum GH_ProcessStep { PreProcess, Process, PostProcess }

  public class GH_Document : GH_ISerializable, IDisposable
  {
    readonly List<IGH_DocumentObject> objects = new List<IGH_DocumentObject>();
    bool solving, again;

    public IList<IGH_DocumentObject> Objects => objects;
    public int ObjectCount => objects.Count;
    public string FilePath { get; set; }
    public bool Enabled { get; set; } = true;
    public GH_ProcessStep SolutionState { get; private set; } = GH_ProcessStep.PostProcess;
    /// <summary>The objects the last solution computed, in order (the host shows them as freshly solved).</summary>
    public List<IGH_DocumentObject> SolvedObjects { get; } = new List<IGH_DocumentObject>();

    public bool AddObject(IGH_DocumentObject obj, bool update)
    {
      if (objects.Contains(obj)) return false;
      objects.Add(obj);
      if (obj.Attributes == null) obj.CreateAttributes();
      if (obj is GH_DocumentObject d)
      {
        d.document = this;
        if (d is GH_Component c)
          foreach (var p in c.Params.Input.Concat(c.Params.Output)) ((GH_DocumentObject)p).document = this;
        d.DocumentContextChanged(this, GH_DocumentContext.Loaded);
      }
      if (update) NewSolution(false);
      return true;
    }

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
    public bool Write(GH_IWriter writer)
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
        AddObject(obj, false);
      }
      var parameters = objects.SelectMany(o => o is IGH_Component c ? c.Params.Input.Concat(c.Params.Output) : new[] { o as IGH_Param })
        .Where(p => p != null).ToList();
      foreach (var p in parameters)
        if (p is IGH_ParamInternal target)
          foreach (var id in target.SourceIds)
            p.AddSource(parameters.First(s => s.InstanceGuid == id));
      return true;
    }

    public IGH_DocumentObject FindObject(Guid instanceGuid, bool topLevelOnly) =>
      objects.FirstOrDefault(o => o.InstanceGuid == instanceGuid);

    /// <summary>Solves every expired object; when an object asks for a new solution while one runs, another pass follows.</summary>
    public void NewSolution(bool expireAllObjects)
    {
      if (!Enabled) return;
      if (solving) { again = true; return; }
      if (expireAllObjects)
        foreach (var o in objects.OfType<IGH_ActiveObject>()) o.ExpireSolution(false);
      solving = true;
      SolvedObjects.Clear();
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
