// Stand-in for the host's application objects (Grasshopper.Instances): the document editor, the window that owns the
// plug-ins' dialogs. Written from the project's calls.
using System;
using System.Windows.Forms;

namespace Grasshopper
{
  public static class Instances
  {
    /// <summary>The editor window (made when first asked for: it is a form).</summary>
    public static GUI.GH_DocumentEditor DocumentEditor => documentEditor ?? (documentEditor = new GUI.GH_DocumentEditor());
    static GUI.GH_DocumentEditor documentEditor;
    /// <summary>The canvas of the editor; the host's part sets its document.</summary>
    public static GUI.Canvas.GH_Canvas ActiveCanvas => activeCanvas ?? (activeCanvas = new GUI.Canvas.GH_Canvas());
    static GUI.Canvas.GH_Canvas activeCanvas;
    public static GUI.GH_CursorServer CursorServer { get; } = new GUI.GH_CursorServer();
  }
}

namespace Grasshopper.GUI
{
  /// <summary>The host's cursors by name, shown over a control; the canvas here is never shown, so none is.</summary>
  public class GH_CursorServer
  {
    public void AttachCursor(Control control, string name) { }
    public void ResetCursor(Control control) { }
  }

  /// <summary>The editor window: here a form never shown, the owner of the plug-ins' dialogs, that can be locked and freed.</summary>
  public class GH_DocumentEditor : Form
  {
    public bool UIEnabled { get; private set; } = true;
    public void EnableUI() => UIEnabled = true;
    public void DisableUI() => UIEnabled = false;
  }
}
