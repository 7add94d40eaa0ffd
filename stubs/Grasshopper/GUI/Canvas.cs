// Stand-in for the host's canvas side (Grasshopper.GUI, .GUI.Canvas, Grasshopper.Kernel.Attributes): the mouse events a
// component's attributes answer. There is no canvas window: the host's part (GhRun) sends the events itself.
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.GUI
{
  public class GH_CanvasMouseEvent
  {
    public GH_CanvasMouseEvent(PointF canvasLocation, MouseButtons button) { CanvasLocation = canvasLocation; Button = button; }
    public PointF CanvasLocation { get; }
    public MouseButtons Button { get; }
  }
}

namespace Grasshopper.GUI.Canvas
{
  public enum GH_ObjectResponse { Ignore, Capture, Release, Handled }

  /// <summary>The canvas that shows a document (here no window).</summary>
  public class GH_Canvas
  {
    public Kernel.GH_Document Document { get; set; }
  }
}

namespace Grasshopper.Kernel.Attributes
{
  public class GH_ComponentAttributes : IGH_Attributes
  {
    public GH_ComponentAttributes(IGH_Component owner) { Owner = owner; }
    public IGH_Component Owner { get; }
    public IGH_DocumentObject DocObject => Owner;
    public virtual GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GUI.GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
  }
}
