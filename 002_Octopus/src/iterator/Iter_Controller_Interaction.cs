/*
 * Runs a canvas drag that links a controller of an IteratorComponent to another document object.
 * On each mouse move the hovered object is hit-tested and kept as the target only if it is not the
 * source and the controller accepts it. A post-paint handler draws a green wire from the
 * controller grip to either the cursor or that target. On mouse-up the modifier keys decide how
 * the source records the link, and Destroy undoes the auto-pan and paint subscription taken in the
 * constructor.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;

namespace iterator
{
    public class Iter_Controller_Interaction : GH_AbstractInteraction
    {
        /// <summary>
        /// NaN means the cursor has no position yet, so nothing is painted until the first mouse
        /// move sets it.
        /// </summary>
        private PointF m_point = new PointF(float.NaN, float.NaN);
        private IteratorComponent m_source;
        private IGH_DocumentObject m_target;
        IterController controller;

        public Iter_Controller_Interaction(GH_Canvas canvas, GH_CanvasMouseEvent c_event, IteratorComponent source, IterController controller)
      : base(canvas, c_event, true)
        {          
            this.m_source = source;
            canvas.StartAutoPan();
            // The handler stays attached for the life of the interaction; Destroy must detach it,
            // otherwise the wire would keep being drawn on later paints.
            canvas.CanvasPostPaintObjects += this.Canvas_PostPaintObjects;
            this.controller = controller;
        }

        private void Canvas_PostPaintObjects(GH_Canvas sender)
        {
            if (!float.IsNaN(this.m_point.X) && !float.IsNaN(this.m_point.Y))
            {
                try
                {
                    sender.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    PointF pivot = controller.getGrip();
                    // The wire starts 4 units below the controller grip.
                    pivot.Y += 4f;
                    SizeF size = new SizeF(2f, 2f);
                    // With no target, a 2 by 2 rectangle at the cursor is the wire end; over a
                    // target, the target's full bounds are used instead.
                    RectangleF bounds = new RectangleF(this.m_point, size);
                    if (this.m_target != null)
                        bounds = this.m_target.Attributes.Bounds;

                    System.Drawing.Drawing2D.GraphicsPath spline = null;
                    if (this.m_target == null)
                        spline = IteratorComponentAttribute.FloatingTargetWirePath(pivot, bounds);
                    else
                    {
                        spline = IteratorComponentAttribute.LinkedControllerPath(pivot, bounds);
                    }
                    
                    
                    if (spline != null)
                        this.Canvas.Graphics.DrawPath(IteratorComponentAttribute.SourceWire_Thick(Color.FromArgb(50, 150, 50)), spline);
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
                    // Escape or Cancel drops both ends and releases the interaction without
                    // calling ControllerLink.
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
            // The target is cleared on every move and found afresh, so moving off an object
            // removes it.
            this.m_target = null;

            // Canvas coordinates are truncated to integers for hit-testing; for example, 120.8,
            // 45.3 is tested as 120, 45.
            Point p = new Point((int)m_point.X, (int)m_point.Y);            

            gh_document.FindInputParameter(p);

            IGH_DocumentObject pr = gh_document.FindObject(p, 15f);
            // The search radius is 15 units, and the source component itself is never taken as a
            // target.
            if (pr != null && pr != this.m_source && controller.AcceptesTarget(pr))
                this.m_target = pr;

            // Invalidate forces a repaint so Canvas_PostPaintObjects redraws the wire at the new
            // position.
            sender.Invalidate();
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (this.m_active)
            {
                if (this.m_target == null)
                    return GH_ObjectResponse.Release;

                Keys modifierKeys = Control.ModifierKeys;
                // Keys are compared for equality, so combinations take the default branch; Shift
                // plus Control, for instance, clears the targets and relinks.
                if (modifierKeys != Keys.Shift)
                {
                    if (modifierKeys == Keys.Control)
                    {                        
                        // Control alone calls ControllerLink with false and leaves the existing
                        // targets untouched.
                        this.m_source.ControllerLink(this.controller, (IGH_DocumentObject)this.m_target, false);
                    }
                    else
                    {
                        // A plain drop replaces: the controller's target list is emptied before
                        // the new link is made.
                        this.controller.Targets.Clear();
                        this.m_source.ControllerLink(this.controller, (IGH_DocumentObject)this.m_target, true);
                    }
                }
                else
                {
                    // Shift alone passes true without clearing, so existing targets are kept.
                    this.m_source.ControllerLink(this.controller, (IGH_DocumentObject)this.m_target, true);                    
                }
            }
            return GH_ObjectResponse.Release;
        }
    }
}
