// Stand-in for the host's canvas side (Grasshopper.GUI, .GUI.Canvas, .Canvas.Interaction, .Widgets,
// Grasshopper.Kernel.Attributes): object layout on the canvas, mouse events, interactions, widgets, capsules and the
// drawing of a document into a bitmap. There is no canvas window: the host's part (GhRun) sends the events and asks
// for the picture itself.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.GUI.Widgets;
using Grasshopper.Kernel;

namespace Grasshopper.GUI
{
  public class GH_CanvasMouseEvent
  {
    public GH_CanvasMouseEvent(PointF canvasLocation, MouseButtons button) { CanvasLocation = canvasLocation; Button = button; }
    public PointF CanvasLocation { get; }
    public Point ControlLocation => Point.Round(CanvasLocation);
    public MouseButtons Button { get; }
  }

  /// <summary>What a tooltip shows; objects and widgets fill it in SetupTooltip.</summary>
  public class GH_TooltipDisplayEventArgs : EventArgs
  {
    public string Title { get; set; }
    public string Text { get; set; }
    public string Description { get; set; }
    public Bitmap Icon { get; set; }
  }
}

namespace Grasshopper.GUI.Canvas
{
  public enum GH_ObjectResponse { Ignore, Capture, Release, Handled }
  public enum GH_CanvasChannel { First, Background, Groups, Wires, Objects, Overlay, Last }
  public enum GH_Palette { Normal, Hidden, Locked, Warning, Error, Black, White, Grey, Pink, Brown, Blue, Transparent }
  public enum GH_Orientation { horizontal_default, vertical_up, vertical_top, vertical_down }

  /// <summary>The view of the canvas: here unit zoom, canvas and control coordinates are the same.</summary>
  public class GH_Viewport
  {
    public float Zoom { get; set; } = 1f;
    public PointF Target { get; set; }
    public int Width { get; set; } = 800;
    public int Height { get; set; } = 600;
    public void ComputeProjection() { }
    public RectangleF ProjectRectangle(RectangleF rectangle) => rectangle;
    public RectangleF UnprojectRectangle(RectangleF rectangle) => rectangle;
    public bool IsVisible(ref RectangleF rectangle, float padding) => true;
  }

  /// <summary>The canvas control that shows a document: its widgets, its active interaction and the drawing of the
  /// document. It is never shown here.</summary>
  public class GH_Canvas : Control
  {
    public GH_Canvas() { Size = new Size(800, 600); }
    public delegate void CanvasPostPaintObjectsEventHandler(GH_Canvas sender);
    public event CanvasPostPaintObjectsEventHandler CanvasPostPaintObjects;
    public static int ZoomFadeLow => 5;

    List<IGH_Widget> m_widgets = new List<IGH_Widget>();
    Graphics m_graphics;
    public Kernel.GH_Document Document { get; set; }
    public Graphics Graphics => m_graphics;
    public GH_Viewport Viewport { get; } = new GH_Viewport();
    public IGH_MouseInteraction ActiveInteraction { get; set; }
    /// <summary>Scrolling the view while a drag nears its edge; the canvas here is never shown, so there is none.</summary>
    public void StartAutoPan() { }
    public void StopAutoPan() { }

    /// <summary>Lays out every object of the document; the canvas does so before it paints or is clicked.</summary>
    public void LayoutObjects()
    {
      foreach (var obj in Document.Objects) { obj.Attributes.ExpireLayout(); obj.Attributes.PerformLayout(); }
    }

    /// <summary>Draws the document: each channel for every object, then the widgets, then the post-paint handlers.</summary>
    public Bitmap Render()
    {
      LayoutObjects();
      var all = Document.Objects.Select(o => o.Attributes.Bounds).DefaultIfEmpty(RectangleF.Empty).Aggregate(RectangleF.Union);
      Size = new Size(Math.Max(Width, (int)all.Right + 40), Math.Max(Height, (int)all.Bottom + 40));
      var bitmap = new Bitmap(Width, Height);
      using (m_graphics = Graphics.FromImage(bitmap))
      {
        m_graphics.SmoothingMode = SmoothingMode.AntiAlias;
        m_graphics.Clear(Color.FromArgb(212, 208, 200));
        foreach (GH_CanvasChannel channel in new[] { GH_CanvasChannel.Groups, GH_CanvasChannel.Wires, GH_CanvasChannel.Objects, GH_CanvasChannel.Overlay })
          foreach (var obj in Document.Objects) obj.Attributes.RenderToCanvas(this, channel);
        foreach (var widget in m_widgets.ToList()) if (widget.Visible) widget.Render(this);
        CanvasPostPaintObjects?.Invoke(this);
      }
      m_graphics = null;
      return bitmap;
    }

    /// <summary>A mouse press: the topmost object under the point answers; a handled press may start an interaction.</summary>
    public GH_ObjectResponse MouseDown(GH_CanvasMouseEvent e)
    {
      LayoutObjects();
      foreach (var obj in Document.Objects.Reverse())
        if (obj.Attributes.IsPickRegion(e.CanvasLocation))
        {
          var response = obj.Attributes.RespondToMouseDown(this, e);
          if (response != GH_ObjectResponse.Ignore) return response;
        }
      return GH_ObjectResponse.Ignore;
    }
    /// <summary>Mouse moves and the release go to the active interaction; the release ends it.</summary>
    public void MouseMove(GH_CanvasMouseEvent e) => ActiveInteraction?.RespondToMouseMove(this, e);
    public GH_ObjectResponse MouseUp(GH_CanvasMouseEvent e)
    {
      var interaction = ActiveInteraction;
      if (interaction == null) return GH_ObjectResponse.Ignore;
      var response = interaction.RespondToMouseUp(this, e);
      if (response == GH_ObjectResponse.Release) { interaction.Destroy(); ActiveInteraction = null; }
      return response;
    }
  }

  /// <summary>A rounded box with a palette colour, text and grips, as objects draw themselves.</summary>
  public class GH_Capsule : IDisposable
  {
    readonly List<float> inputGrips = new List<float>(), outputGrips = new List<float>();
    GH_Capsule(RectangleF box, GH_Palette palette, int radius) { Box = Rectangle.Round(box); Palette = palette; Radius = radius; }
    public static GH_Capsule CreateCapsule(RectangleF box, GH_Palette palette) => new GH_Capsule(box, palette, 3);
    public static GH_Capsule CreateCapsule(RectangleF box, GH_Palette palette, int radius, int highlight) => new GH_Capsule(box, palette, radius);
    public static GH_Capsule CreateTextCapsule(RectangleF box, RectangleF textBox, GH_Palette palette, string text) =>
      new GH_Capsule(box, palette, 3) { Text = text };
    public static GH_Capsule CreateTextCapsule(RectangleF box, RectangleF textBox, GH_Palette palette, string text, Font font, int radius, int highlight) =>
      new GH_Capsule(box, palette, radius) { Text = text, Font = font };
    public static GH_Capsule CreateTextCapsule(RectangleF box, RectangleF textBox, GH_Palette palette, string text, Font font, GH_Orientation orientation, int radius, int highlight) =>
      new GH_Capsule(box, palette, radius) { Text = text, Font = font, TextOrientation = orientation };
    public Rectangle Box { get; set; }
    public GH_Palette Palette { get; }
    public int Radius { get; }
    public string Text { get; set; }
    public Font Font { get; set; } = GH_FontServer.Standard;
    public GH_Orientation TextOrientation { get; set; }
    public void AddInputGrip(float y) => inputGrips.Add(y);
    public void AddOutputGrip(float y) => outputGrips.Add(y);

    public static Color Fill(GH_Palette palette)
    {
      switch (palette)
      {
        case GH_Palette.Black: return Color.FromArgb(40, 40, 40);
        case GH_Palette.White: return Color.White;
        case GH_Palette.Warning: return Color.FromArgb(255, 140, 20);
        case GH_Palette.Error: return Color.FromArgb(200, 0, 0);
        case GH_Palette.Hidden: case GH_Palette.Grey: return Color.FromArgb(170, 170, 170);
        default: return Color.FromArgb(200, 200, 200);
      }
    }

    public void Render(Graphics graphics, bool selected, bool locked, bool hidden) => Render(graphics, selected ? Color.FromArgb(120, 200, 80) : Fill(Palette));
    public void Render(Graphics graphics, Color colour)
    {
      using (var path = new GraphicsPath())
      {
        path.AddRectangle(Box);
        using (var brush = new SolidBrush(colour)) graphics.FillPath(brush, path);
        graphics.DrawPath(Pens.Black, path);
      }
      foreach (var y in inputGrips) graphics.FillEllipse(Brushes.Black, Box.Left - 3, y - 3, 6, 6);
      foreach (var y in outputGrips) graphics.FillEllipse(Brushes.Black, Box.Right - 3, y - 3, 6, 6);
      if (string.IsNullOrEmpty(Text)) return;
      var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
      var brushText = Palette == GH_Palette.Black ? Brushes.White : Brushes.Black;
      if (TextOrientation == GH_Orientation.horizontal_default) { graphics.DrawString(Text, Font, brushText, Box, format); return; }
      var state = graphics.Save();
      graphics.TranslateTransform(Box.X + Box.Width / 2f, Box.Y + Box.Height / 2f);
      graphics.RotateTransform(TextOrientation == GH_Orientation.vertical_down ? 90 : -90);
      graphics.DrawString(Text, Font, brushText, new RectangleF(-Box.Height / 2f, -Box.Width / 2f, Box.Height, Box.Width), format);
      graphics.Restore(state);
    }
    public void Dispose() { }
  }

  /// <summary>Drawing helpers: closest point of a box, distances, colours that fade with the zoom.</summary>
  public static class GH_GraphicsUtil
  {
    public static PointF BoxClosestPoint(PointF point, RectangleF box) =>
      new PointF(Math.Max(box.Left, Math.Min(box.Right, point.X)), Math.Max(box.Top, Math.Min(box.Bottom, point.Y)));
    public static float Distance(PointF a, PointF b) => (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
    /// <summary>The colour, transparent at zoom low and below, opaque at high and above.</summary>
    public static Color FadeColour(double low, double high, double zoom, Color colour) =>
      Color.FromArgb((int)(colour.A * Math.Max(0, Math.Min(1, (zoom - low) / (high - low)))), colour);
  }

  /// <summary>The colours of a capsule in a palette and state.</summary>
  public static class GH_CapsuleRenderEngine
  {
    public static GH_PaletteStyle GetPaletteStyle(GH_Palette palette, bool selected, bool locked, bool hidden) =>
      new GH_PaletteStyle(selected ? Color.FromArgb(120, 200, 80) : GH_Capsule.Fill(palette), Color.Black, Color.Black);
  }
  public class GH_PaletteStyle
  {
    public GH_PaletteStyle(Color fill, Color edge, Color text) { Fill = fill; Edge = edge; Text = text; }
    public Color Fill { get; }
    public Color Edge { get; }
    public Color Text { get; }
  }
  public static class GH_TextRenderingConstants
  {
    public static System.Drawing.Text.TextRenderingHint GH_SmoothText => System.Drawing.Text.TextRenderingHint.AntiAlias;
  }

  public static class GH_FontServer
  {
    public static Font Standard { get; } = new Font(FontFamily.GenericSansSerif, 8f);
    public static int StringWidth(string text, Font font) => TextRenderer.MeasureText(text ?? "", font).Width;
  }
}

namespace Grasshopper.GUI.Canvas.Interaction
{
  public interface IGH_MouseInteraction
  {
    GH_Canvas Canvas { get; }
    GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e);
    GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e);
    GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e);
    GH_ObjectResponse RespondToKeyUp(GH_Canvas sender, KeyEventArgs e);
    void Destroy();
  }

  /// <summary>A drag on the canvas that started from an object; it answers the mouse until it releases.</summary>
  public abstract class GH_AbstractInteraction : IGH_MouseInteraction
  {
    protected GH_Canvas m_canvas;
    protected bool m_active;
    protected GH_AbstractInteraction(GH_Canvas canvas, GH_CanvasMouseEvent mouseEvent, bool active = true)
    {
      m_canvas = canvas; m_active = active;
    }
    public GH_Canvas Canvas => m_canvas;
    /// <summary>The keyboard's modifier keys while the drag goes on.</summary>
    protected static Keys ModifierKeys => Control.ModifierKeys;
    public virtual GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
    public virtual GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Release;
    public virtual GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e) => GH_ObjectResponse.Ignore;
    public virtual GH_ObjectResponse RespondToKeyUp(GH_Canvas sender, KeyEventArgs e) => GH_ObjectResponse.Ignore;
    public virtual void Destroy() { }
  }
}

namespace Grasshopper.GUI.Widgets
{
  public interface IGH_Widget
  {
    string Name { get; }
    bool Visible { get; set; }
    void Render(GH_Canvas canvas);
  }

  /// <summary>Something the canvas draws above the document and that may answer the mouse.</summary>
  public abstract class GH_Widget : IGH_Widget
  {
    public GH_Canvas Owner { get; set; }
    public abstract string Name { get; }
    public abstract string Description { get; }
    public virtual Bitmap Icon_24x24 => null;
    public virtual bool Visible { get; set; } = true;
    public abstract void Render(GH_Canvas Canvas);
    public abstract bool Contains(Point pt_control, PointF pt_canvas);
    public virtual void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e) { }
    public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
  }
}

namespace Grasshopper.Kernel
{
  /// <summary>Where an object sits on the canvas and how it answers the mouse and draws itself.</summary>
  public abstract class GH_Attributes<T> : IGH_Attributes where T : class, IGH_DocumentObject
  {
    bool layoutValid;
    protected GH_Attributes(T owner) { Owner = owner; }
    public T Owner { get; }
    public IGH_DocumentObject DocObject => Owner;
    public IGH_Attributes Parent { get; set; }
    public bool IsTopLevel => Parent == null;
    public IGH_Attributes GetTopLevel => Parent == null ? this : Parent.GetTopLevel;
    public virtual RectangleF Bounds { get; set; }
    public virtual PointF Pivot { get; set; }
    public bool Selected { get; set; }
    public string PathName => Owner.Name;
    public virtual bool HasInputGrip => false;
    public virtual bool HasOutputGrip => false;
    public virtual PointF InputGrip => new PointF(Bounds.Left, (Bounds.Top + Bounds.Bottom) / 2);
    public virtual PointF OutputGrip => new PointF(Bounds.Right, (Bounds.Top + Bounds.Bottom) / 2);

    public virtual void ExpireLayout() => layoutValid = false;
    public void PerformLayout()
    {
      if (layoutValid) return;
      Layout();
      layoutValid = true;
    }
    protected virtual void Layout() { }
    protected virtual void PrepareForRender(GH_Canvas canvas) { }
    /// <summary>Draws one channel; the first channel drawn (Groups) prepares the drawing.</summary>
    public void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel)
    {
      if (channel == GH_CanvasChannel.Groups) PrepareForRender(canvas);
      Render(canvas, canvas.Graphics, channel);
    }
    protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
    {
      if (channel != GH_CanvasChannel.Objects) return;
      using (var capsule = GH_Capsule.CreateTextCapsule(Bounds, Bounds, GH_Palette.Normal, Owner.NickName)) capsule.Render(graphics, Selected, false, false);
    }
    public virtual bool IsPickRegion(PointF point) => Bounds.Contains(point);
    public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GUI.GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
    public virtual GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GUI.GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
    public virtual GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GUI.GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
    public virtual GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GUI.GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
    public virtual void SetupTooltip(PointF canvasPoint, GUI.GH_TooltipDisplayEventArgs e) { e.Title = Owner.Name; e.Text = Owner.Description; }
  }

}

namespace Grasshopper.Kernel.Attributes
{
  /// <summary>A parameter standing alone on the canvas: a box with a grip on each side.</summary>
  public class GH_FloatingParamAttributes : GH_Attributes<IGH_Param>
  {
    public GH_FloatingParamAttributes(IGH_Param owner) : base(owner) { }
    public override bool HasInputGrip => true;
    public override bool HasOutputGrip => true;
    protected override void Layout() => Bounds = new RectangleF(Pivot.X, Pivot.Y, 60, 20);
  }

  /// <summary>A parameter of a component: its box is placed by the component's layout.</summary>
  public class GH_LinkedParamAttributes : GH_Attributes<IGH_Param>
  {
    public GH_LinkedParamAttributes(IGH_Param owner, IGH_Attributes parent) : base(owner) { Parent = parent; }
    public override bool HasInputGrip => Owner.Kind == GH_ParamKind.input;
    public override bool HasOutputGrip => Owner.Kind == GH_ParamKind.output;
    protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
    {
      if (channel == GH_CanvasChannel.Objects)
        graphics.DrawString(Owner.NickName, GH_FontServer.Standard, Brushes.Black, Bounds, new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center });
      if (channel == GH_CanvasChannel.Wires && HasInputGrip)
        foreach (var source in Owner.Sources) graphics.DrawLine(Pens.Black, source.Attributes.OutputGrip, InputGrip);
    }
  }

  /// <summary>A component: inputs on the left, its name in the middle, outputs on the right, 20 units a row.</summary>
  public class GH_ComponentAttributes : GH_Attributes<IGH_Component>
  {
    const int Row = 20, ParamWidth = 40, BodyWidth = 30;
    protected RectangleF m_innerBounds;
    public GH_ComponentAttributes(IGH_Component owner) : base(owner)
    {
      foreach (var p in owner.Params.Input.Concat(owner.Params.Output)) p.Attributes = new GH_LinkedParamAttributes(p, this);
    }

    protected override void Layout()
    {
      int rows = Math.Max(1, Math.Max(Owner.Params.Input.Count, Owner.Params.Output.Count));
      m_innerBounds = new RectangleF(Pivot.X + ParamWidth, Pivot.Y, BodyWidth, rows * Row);
      LayoutInputParams(Owner, m_innerBounds);
      LayoutOutputParams(Owner, m_innerBounds);
      Bounds = LayoutBounds(Owner, m_innerBounds);
    }
    public static void LayoutInputParams(IGH_Component owner, RectangleF componentBox) => LayoutParams(owner.Params.Input, componentBox.Left - ParamWidth, componentBox);
    public static void LayoutOutputParams(IGH_Component owner, RectangleF componentBox) => LayoutParams(owner.Params.Output, componentBox.Right, componentBox);
    static void LayoutParams(List<IGH_Param> list, float x, RectangleF componentBox)
    {
      if (list.Count == 0) return;
      float row = componentBox.Height / list.Count;
      for (int i = 0; i < list.Count; i++)
      {
        var box = new RectangleF(x, componentBox.Top + i * row, ParamWidth, row);
        list[i].Attributes.Bounds = box;
        list[i].Attributes.Pivot = new PointF(box.Left + box.Width / 2, box.Top + box.Height / 2);
      }
    }
    public static RectangleF LayoutBounds(IGH_Component owner, RectangleF bounds)
    {
      foreach (var p in owner.Params.Input.Concat(owner.Params.Output)) bounds = RectangleF.Union(bounds, p.Attributes.Bounds);
      return bounds;
    }

    protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
    {
      if (channel == GH_CanvasChannel.Objects)
        using (var capsule = GH_Capsule.CreateCapsule(Bounds, GH_Palette.Normal))
        {
          foreach (var p in Owner.Params.Input) capsule.AddInputGrip(p.Attributes.InputGrip.Y);
          foreach (var p in Owner.Params.Output) capsule.AddOutputGrip(p.Attributes.OutputGrip.Y);
          capsule.Render(graphics, Selected, Owner.Locked, false);
          using (var name = GH_Capsule.CreateTextCapsule(m_innerBounds, m_innerBounds, GH_Palette.Black, Owner.NickName, GH_FontServer.Standard, GH_Orientation.vertical_up, 0, 0))
            name.Render(graphics, false, false, false);
        }
      foreach (var p in Owner.Params.Input.Concat(Owner.Params.Output)) p.Attributes.RenderToCanvas(canvas, channel);
    }
  }
}
