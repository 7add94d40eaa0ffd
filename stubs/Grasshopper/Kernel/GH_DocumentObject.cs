// Stand-in for the host's document objects (Grasshopper.Kernel): names, expiry, runtime messages and the plug-in
// description. Not the host's code; written from the project's calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;

namespace Grasshopper.Kernel
{
  public enum GH_ParamAccess { item, list, tree }
  public enum GH_RuntimeMessageLevel { Blank, Remark, Warning, Error }
  public enum GH_Exposure { hidden = -1, primary = 2, secondary = 4, tertiary = 8, quarternary = 16, quinary = 32, senary = 64, septenary = 128, obscure = 256 }
  public enum GH_SolutionPhase { Blank, Collecting, Collected, Computing, Computed, Failed }
  public enum GH_DocumentContext { None, Loaded, Unloaded, Open, Close, Lock, Unlock }
  public enum GH_ParamKind { unknown, floating, input, output }
  public enum GH_GetterResult { success, cancel, accept }
  /// <summary>How an input reshapes the data it collects: as is, all in one branch, or each item in a branch of its own.</summary>
  public enum GH_DataMapping { None, Flatten, Graft }

  public interface IGH_InstanceDescription
  {
    string Name { get; set; }
    string NickName { get; set; }
    string Description { get; set; }
    string Category { get; set; }
    string SubCategory { get; set; }
    string InstanceDescription { get; }
  }

  public class GH_InstanceDescription : IGH_InstanceDescription
  {
    public GH_InstanceDescription(string name, string nickname, string description, string category, string subCategory)
    {
      Name = name; NickName = nickname; Description = description; Category = category; SubCategory = subCategory;
    }
    public string Name { get; set; }
    public string NickName { get; set; }
    public string Description { get; set; }
    public string Category { get; set; }
    public string SubCategory { get; set; }
    public string InstanceDescription => $"{Name} ({NickName})\n{Description}";
  }

  public interface IGH_DocumentObject : IGH_InstanceDescription, GH_ISerializable
  {
    Guid ComponentGuid { get; }
    Guid InstanceGuid { get; }
    GH_Exposure Exposure { get; }
    Bitmap Icon_24x24 { get; }
    GH_Document OnPingDocument();
    void ExpireSolution(bool recompute);
    bool AppendMenuItems(ToolStripDropDown menu);
    IGH_Attributes Attributes { get; set; }
    void CreateAttributes();
    event ObjectChangedEventHandler ObjectChanged;
    event SolutionExpiredEventHandler SolutionExpired;
    public delegate void ObjectChangedEventHandler(IGH_DocumentObject sender, GH_ObjectChangedEventArgs e);
    public delegate void SolutionExpiredEventHandler(IGH_DocumentObject sender, GH_SolutionExpiredEventArgs e);
  }

  /// <summary>The canvas side of an object: its place, layout, drawing and answers to the mouse.</summary>
  public interface IGH_Attributes
  {
    IGH_DocumentObject DocObject { get; }
    IGH_Attributes Parent { get; set; }
    IGH_Attributes GetTopLevel { get; }
    bool IsTopLevel { get; }
    RectangleF Bounds { get; set; }
    PointF Pivot { get; set; }
    bool Selected { get; set; }
    bool HasInputGrip { get; }
    bool HasOutputGrip { get; }
    PointF InputGrip { get; }
    PointF OutputGrip { get; }
    void ExpireLayout();
    void PerformLayout();
    void RenderToCanvas(GUI.Canvas.GH_Canvas canvas, GUI.Canvas.GH_CanvasChannel channel);
    bool IsPickRegion(PointF point);
    GUI.Canvas.GH_ObjectResponse RespondToMouseDown(GUI.Canvas.GH_Canvas sender, GUI.GH_CanvasMouseEvent e);
    GUI.Canvas.GH_ObjectResponse RespondToMouseDoubleClick(GUI.Canvas.GH_Canvas sender, GUI.GH_CanvasMouseEvent e);
    void SetupTooltip(PointF canvasPoint, GUI.GH_TooltipDisplayEventArgs e);
  }

  public class GH_ObjectChangedEventArgs : EventArgs { }
  public class GH_SolutionExpiredEventArgs : EventArgs { }

  public interface IGH_ActiveObject : IGH_DocumentObject
  {
    GH_SolutionPhase Phase { get; set; }
    bool Locked { get; set; }
    GH_RuntimeMessageLevel RuntimeMessageLevel { get; }
    IList<string> RuntimeMessages(GH_RuntimeMessageLevel level);
    void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text);
    void ClearData();
    void CollectData();
    void ComputeData();
  }

  public abstract class GH_DocumentObject : GH_InstanceDescription, IGH_DocumentObject
  {
    protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
      : base(name, nickname, description, category, subCategory) { }
    public Guid InstanceGuid { get; internal set; } = Guid.NewGuid();
    public abstract Guid ComponentGuid { get; }
    public virtual GH_Exposure Exposure => GH_Exposure.primary;
    protected virtual Bitmap Icon => null;
    public Bitmap Icon_24x24 => Icon;
    internal GH_Document document;
    public virtual GH_Document OnPingDocument() => document;
    public virtual void ExpireSolution(bool recompute) { }
    /// <summary>Called by the document when this object is added to it or the document changes state.</summary>
    public virtual void DocumentContextChanged(GH_Document document, GH_DocumentContext context) { }
    /// <summary>Asks the canvas to redraw the object; the stand-in has no canvas.</summary>
    public virtual void OnDisplayExpired(bool redraw) { }

    /// <summary>How the object sits on the canvas and answers the mouse; the host makes them when the object is added.</summary>
    protected IGH_Attributes m_attributes;
    public IGH_Attributes Attributes { get => m_attributes; set => m_attributes = value; }
    public virtual void CreateAttributes() { }
    public event IGH_DocumentObject.ObjectChangedEventHandler ObjectChanged;
    public event IGH_DocumentObject.SolutionExpiredEventHandler SolutionExpired;
    /// <summary>Called by the document once the object is in it.</summary>
    public virtual void AddedToDocument(GH_Document document) { }
    /// <summary>Called by the document when the object is taken out of it.</summary>
    public virtual void RemovedFromDocument(GH_Document document) { }

    /// <summary>Fills the object's context menu (the host's right click).</summary>
    public virtual bool AppendMenuItems(ToolStripDropDown menu)
    {
      AppendAdditionalMenuItems(menu);
      return true;
    }
    protected virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }
    public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked)
    {
      var item = new ToolStripMenuItem(text, null, click) { Enabled = enabled, Checked = @checked };
      menu.Items.Add(item);
      return item;
    }
    public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click) => Menu_AppendItem(menu, text, click, true, false);
    public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled) => Menu_AppendItem(menu, text, click, enabled, false);
    public static void Menu_AppendSeparator(ToolStrip menu) => menu.Items.Add(new ToolStripSeparator());

    /// <summary>Writes the object into its chunk of the document's archive.</summary>
    public virtual bool Write(GH_IWriter writer)
    {
      writer.SetString("Name", Name);
      writer.SetString("NickName", NickName);
      writer.SetString("InstanceGuid", InstanceGuid.ToString());
      if (m_attributes != null && m_attributes.IsTopLevel)
      {
        writer.SetDouble("PivotX", m_attributes.Pivot.X);
        writer.SetDouble("PivotY", m_attributes.Pivot.Y);
      }
      return true;
    }
    /// <summary>Where the object stood on the canvas when it was saved; the document puts it there again.</summary>
    internal PointF? SavedPivot;
    public virtual bool Read(GH_IReader reader)
    {
      string text = null;
      if (reader.TryGetString("NickName", ref text)) NickName = text;
      if (reader.TryGetString("InstanceGuid", ref text)) InstanceGuid = new Guid(text);
      double x = 0, y = 0;
      if (reader.TryGetDouble("PivotX", ref x) && reader.TryGetDouble("PivotY", ref y)) SavedPivot = new PointF((float)x, (float)y);
      return true;
    }
    public override string ToString() => NickName;
  }

  public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
  {
    readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();
    protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
      : base(name, nickname, description, category, subCategory) { }
    public GH_SolutionPhase Phase { get; set; } = GH_SolutionPhase.Blank;
    public bool Locked { get; set; }
    public GH_RuntimeMessageLevel RuntimeMessageLevel =>
      messages.Count == 0 ? GH_RuntimeMessageLevel.Blank : messages.Max(m => m.Key);
    public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) =>
      messages.Where(m => m.Key == level).Select(m => m.Value).ToList();
    public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) =>
      messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));
    public void ClearRuntimeMessages() => messages.Clear();
    public virtual void ClearData() => ClearRuntimeMessages();
    /// <summary>Gathers the data the object computes from (a component: its inputs; a parameter: its sources).</summary>
    public virtual void CollectData() { }
    public virtual void ComputeData() { Phase = GH_SolutionPhase.Computed; Expired = false; }

    /// <summary>True until the document has solved the object again.</summary>
    internal bool Expired = true;

    /// <summary>
    /// Clears the data and expires what depends on it. While the object is itself computing, its data stays and
    /// only the objects downstream are expired; recompute then asks the document for another pass.
    /// </summary>
    public override void ExpireSolution(bool recompute)
    {
      if (Phase == GH_SolutionPhase.Computing)
        ExpireDownStreamObjects();
      else if (!Expired)
      {
        ClearData();
        Expired = true;
        Phase = GH_SolutionPhase.Blank;
        ExpireDownStreamObjects();
      }
      if (recompute) OnPingDocument()?.NewSolution(false);
    }
    protected virtual void ExpireDownStreamObjects() { }
    internal void ExpireDownStream() => ExpireDownStreamObjects();
  }

  public abstract class GH_AssemblyInfo
  {
    public virtual string Name => GetType().Assembly.GetName().Name;
    public virtual Bitmap Icon => null;
    public virtual string Description => "";
    public virtual Guid Id => Guid.Empty;
    public virtual string AuthorName => "";
    public virtual string AuthorContact => "";
    public virtual string Version => GetType().Assembly.GetName().Version.ToString();
  }
}
