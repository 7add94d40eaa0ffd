/*
 * Runs a canvas drag from a ParameterWrapper of an IteratorComponent to a Grasshopper output
 * parameter. Each mouse move looks for an output parameter under the cursor, then for a parameter
 * found by grip, and stores it as the target. A post-paint handler draws a black wire from the
 * wrapped parameter's pivot to the cursor or the target. On mouse-up the modifier keys decide
 * whether ParameterLink is called, always with 1 as its third argument. Destroy releases the
 * auto-pan and paint hook taken in the constructor.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;

namespace iterator
{
    public class Iter_Receive_Interaction : GH_AbstractInteraction
    {
        /// <summary>
        /// NaN until the first move, so no wire is painted before the cursor has a position.
        /// </summary>
        private PointF m_point = new PointF(float.NaN, float.NaN);
        private IteratorComponent m_source;
        private IGH_DocumentObject m_target;
        private ParameterWrapper source_param;

        public Iter_Receive_Interaction(GH_Canvas canvas, GH_CanvasMouseEvent c_event, IteratorComponent source, ParameterWrapper s)      
      : base(canvas, c_event, true)
        {          
            this.m_source = source;
            canvas.StartAutoPan();
            // Must be matched by the removal in Destroy, or the wire would still be painted after
            // the drag.
            canvas.CanvasPostPaintObjects += this.Canvas_PostPaintObjects;
            this.source_param = s;
        }

        private void Canvas_PostPaintObjects(GH_Canvas sender)
        {
            if (!float.IsNaN(this.m_point.X) && !float.IsNaN(this.m_point.Y))
            {
                try
                {
                    sender.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    PointF pivot = ((IGH_DocumentObject)source_param.Parameter).Attributes.Pivot;
                    // The wire starts 4 units below the wrapped parameter's pivot.
                    pivot.Y += 4f;
                    SizeF size = new SizeF(2f, 2f);
                    // A 2 by 2 rectangle at the cursor is used while untargeted, and is replaced
                    // by the target's bounds once one is found.
                    RectangleF bounds = new RectangleF(this.m_point, size);
                    if (this.m_target != null)
                        bounds = this.m_target.Attributes.Bounds;

                    System.Drawing.Drawing2D.GraphicsPath spline = null;
                    if (this.m_target == null)
                        spline = IteratorComponentAttribute.FloatingTargetWirePath(pivot, bounds);
                    else
                        spline = IteratorComponentAttribute.LinkedTargetWirePath(pivot, bounds, 1);
                    
                    if (spline != null)
                        this.Canvas.Graphics.DrawPath(IteratorComponentAttribute.SourceWire_Thick(Color.FromArgb(0, 0, 000)), spline);
                }
                catch (Exception ex)
                {
                    Rhino.RhinoApp.WriteLine("FAIL");
                }
            }
        }

        public override void Destroy()
        {
            this.m_canvas.StopAutoPan();
            this.m_canvas.CanvasPostPaintObjects -= this.Canvas_PostPaintObjects;
            base.Destroy();
        }

        public override GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Escape:
                case Keys.Cancel:
                    // Escape or Cancel drops both ends and releases without linking.
                    this.m_source = null;
                    this.m_target = null;
                    return GH_ObjectResponse.Release;
                default:
                    return GH_ObjectResponse.Ignore;
            }
        }

        public override GH_ObjectResponse RespondToKeyUp(GH_Canvas sender, KeyEventArgs e)
        {
            return GH_ObjectResponse.Ignore;
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {            
            base.RespondToMouseMove(sender, e);
            if (!this.m_active)
                return GH_ObjectResponse.Ignore;
            GH_Document gh_document = sender.Document;
            if (gh_document == null)
                return GH_ObjectResponse.Ignore;
            
            this.m_point = e.CanvasLocation;
            // The target is recomputed on each move, so moving off a parameter clears it.
            this.m_target = null;

            // Output parameters take priority; the cursor is truncated to integers, so 50.9, 10.1
            // is tested as 50, 10.
            IGH_Param p = gh_document.FindOutputParameter(new Point((int)m_point.X, (int)m_point.Y));
            if (p != null)
            {
                this.m_target = p;
            }
            else
            {
                // Fallback grip search; only a parameter object is kept, and any other hit leaves
                // the target null.
                IGH_Attributes ig = gh_document.FindAttributeByGrip(new Point((int)m_point.X, (int)m_point.Y), false, false, true, 12);
                if (ig != null)
                {
                    if (ig.DocObject is IGH_Param)
                        this.m_target = (IGH_Param)ig.DocObject;
                }
            }

            // Repaint so the wire tracks the cursor.
            sender.Invalidate();
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (this.m_active)
            {
                // No target means the drag ends with no link change.
                if (this.m_target == null)
                    return GH_ObjectResponse.Release;

                Keys modifierKeys = Control.ModifierKeys;
                // Shift alone skips both branches and releases with no link change; modifiers are
                // compared for equality, so combinations count as a plain drop.
                if (modifierKeys != Keys.Shift)
                {
                    if (modifierKeys == Keys.Control)
                    {
                        // Control alone calls ParameterLink with false only when the parameter is
                        // already a target, and releases either way.
                        if (this.source_param.Targets.Contains((IGH_Param)this.m_target))
                        {
                            this.m_source.ParameterLink(this.source_param, (IGH_Param)this.m_target, 1, false);
                        }
                        return GH_ObjectResponse.Release;
                    }
                    // A plain drop replaces: existing targets are cleared before linking with
                    // true.
                    this.source_param.ClearTargets();
                    this.m_source.ParameterLink(this.source_param, (IGH_Param)this.m_target, 1, true);
                }
            }
            return GH_ObjectResponse.Release;
        }
    }
}
