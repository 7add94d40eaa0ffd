/*
 * Lets the user drag a wire from an Iterator_Component's parameter onto number sliders or objects
 * named "Gene Pool" on the Grasshopper canvas, and link or unlink them. The constructor sets the
 * cursor, starts auto-pan and hooks the post-paint event. Destroy removes that hook and stops
 * auto-pan. Each mouse move records the cursor point and hit-tests for a valid target, and the
 * post-paint handler draws the wire from the parameter's pivot to that point or to the target. On
 * mouse up, the held modifier keys decide whether the target is added, removed or becomes the only
 * link. The change is applied both to source_param.Recipients and to the component's Inputs list
 * of instance GUIDs.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Undo.Actions;
using Grasshopper.GUI.HTML;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Parameters.Hints;

namespace Octopus.OctopusOriginal
{
    public class IteratorGenomeLinker : GH_AbstractInteraction
    {
        private LinkMode m_mode;
        private PointF m_point;
        private Iterator_Component m_source;
        private IGH_DocumentObject m_target;

        private IGH_Param source_param;

        public IteratorGenomeLinker(GH_Canvas canvas, GH_CanvasMouseEvent c_event, Iterator_Component source, IGH_Param s) : base(canvas, c_event, true)
        {
            // A NaN point means no mouse move has happened yet, and the paint handler draws
            // nothing until one does.
            m_point = new PointF(float.NaN, float.NaN);
            m_mode = LinkMode.Replace;
            m_source = source;
            // Starts in Replace with the plain genome cursor; FixCursor then switches mode at once
            // if Shift or Control is already held.
            Instances.CursorServer.AttachCursor(base.Canvas, "GH_Genome");
            FixCursor();
            canvas.StartAutoPan();
            // This handler must be unsubscribed in Destroy, or the canvas keeps calling it after
            // the interaction ends.
            canvas.CanvasPostPaintObjects += new GH_Canvas.CanvasPostPaintObjectsEventHandler(Canvas_PostPaintObjects);
            source_param = s;
        }

        private void Canvas_PostPaintObjects(GH_Canvas sender)
        {
            // Any exception while painting the wire is swallowed, so the rest of the canvas paint
            // is not interrupted.
            try
            {
                if (!(float.IsNaN(m_point.X) || float.IsNaN(m_point.Y)))
                {
                    sender.Graphics.SmoothingMode = SmoothingMode.HighQuality;
                    PointF pivot =source_param.Attributes.Pivot;
                    // Moves the wire's start point 4 units below the parameter's pivot.
                    pivot.Y += 4f;
                    SizeF size = new SizeF(2f, 2f);
                    RectangleF w = new RectangleF(m_point, size);
                    // With a target the wire ends at the target's bounds; otherwise it ends at a
                    // 2x2 rectangle at the cursor.
                    if (m_target != null)
                    {
                        w = m_target.Attributes.Bounds;
                        w.Inflate(0f, 0f);
                    }

                    // A null path is skipped rather than drawn.
                    GraphicsPath path = Iterator_Component_Attribute.SourceWirePath(pivot,w);
                    if (path != null)
                    {
                        base.Canvas.Graphics.DrawPath(Iterator_Component_Attribute.SourceWire_Thick, path);
                        
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public override void Destroy()
        {
            // Detaches the same handler that the constructor attached.
            m_canvas.CanvasPostPaintObjects -= new GH_Canvas.CanvasPostPaintObjectsEventHandler(Canvas_PostPaintObjects);
            m_canvas.StopAutoPan();
            base.Destroy();
        }

        private void FixCursor()
        {
            // ModifierKeys must match exactly, so Shift and Control held together match neither
            // case and fall through to Replace.
            switch (Control.ModifierKeys)
            {
                case Keys.Shift:
                    // Returning when the mode is unchanged avoids attaching the cursor again on
                    // every event.
                    if (m_mode == LinkMode.Add)
                    {
                        return;
                    }
                    Instances.CursorServer.AttachCursor(base.Canvas, "GH_AddGenome");
                    m_mode = LinkMode.Add;
                    return;

                case Keys.Control:
                    if (m_mode == LinkMode.Remove)
                    {
                        return;
                    }
                    Instances.CursorServer.AttachCursor(base.Canvas, "GH_RemoveGenome");
                    m_mode = LinkMode.Remove;
                    return;
            }
            if (m_mode != LinkMode.Replace)
            {
                Instances.CursorServer.AttachCursor(base.Canvas, "GH_Genome");
                m_mode = LinkMode.Replace;
            }
        }

        public override GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                // Cancelling clears source and target, so the later mouse up takes the null branch
                // and changes no links.
                case Keys.Cancel:
                case Keys.Escape:
                    m_source = null;
                    m_target = null;
                    Instances.CursorServer.ResetCursor(sender);
                    return GH_ObjectResponse.Handled;
            }
            // Any other key may have changed the modifiers, so the cursor and mode are
            // re-evaluated.
            FixCursor();
            return GH_ObjectResponse.Ignore;
        }

        public override GH_ObjectResponse RespondToKeyUp(GH_Canvas sender, KeyEventArgs e)
        {
            FixCursor();
            return GH_ObjectResponse.Ignore;
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            base.RespondToMouseMove(sender, e);
            FixCursor();
            // Once the interaction is inactive, moves no longer update the point or target.
            if (!m_active)
            {
                return GH_ObjectResponse.Ignore;
            }
            GH_Document document = sender.Document;
            if (document == null)
            {
                return GH_ObjectResponse.Ignore;
            }
            m_point = e.CanvasLocation;
            // The target is cleared on every move and set again only when the hit-test, with a
            // radius of 3, finds an accepted object.
            m_target = null;
            IGH_DocumentObject obj2 = document.FindObject(m_point, 3f);
            if (obj2 != null)
            {


                if (obj2 is GH_NumberSlider)
                {
                    m_target = obj2;
                }

                // A non-slider object counts only if its Name is exactly "Gene Pool".
                if (obj2.Name == "Gene Pool")
                {
                    m_target = obj2;
                }
            }
            // Refresh triggers a repaint, so Canvas_PostPaintObjects draws the wire at the new
            // position.
            sender.Refresh();
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // The cursor is reset on every release, whether or not links change.
            Instances.CursorServer.ResetCursor(sender);
            if (m_active)
            {
                if (m_target == null || m_source == null)
                {
                    return GH_ObjectResponse.Release;
                }

                // The keys are read again here rather than taken from m_mode, and the target is
                // cast to IGH_Param in every branch.
                switch (Control.ModifierKeys)
                {
                    case Keys.Shift:
                        // The Contains checks keep both lists free of duplicates when the same
                        // target is dropped again.
                        if (!source_param.Recipients.Contains((IGH_Param)m_target))
                        {
                            source_param.Recipients.Add((IGH_Param)m_target);
                        }

                        if (!m_source.Inputs.Contains(m_target.InstanceGuid))
                        {
                            m_source.Inputs.Add(m_target.InstanceGuid);
                        }
                        break;

                    case Keys.Control:
                        if (source_param.Recipients.Contains((IGH_Param)m_target))
                        {
                            source_param.Recipients.Remove((IGH_Param)m_target);
                        }

                        if (m_source.Inputs.Contains(m_target.InstanceGuid))
                        {
                            m_source.Inputs.Remove(m_target.InstanceGuid);
                        }

                        break;
                    default:
                        // If the target is already the only input, nothing changes. For example,
                        // with Inputs = [g], dropping on g releases at once, while dropping on h
                        // clears the list to [h] and makes h the sole recipient.
                        if ((m_source.Inputs.Count == 1) && m_source.IsInput(m_target.InstanceGuid))
                        {
                            return GH_ObjectResponse.Release;
                        }

                        m_source.Inputs.Clear();
              
                        m_source.Inputs.Add(m_target.InstanceGuid);

                        source_param.Recipients.Clear();
                        source_param.Recipients.Add((IGH_Param)m_target);
           
                        break; ;
                }
            }
      
            // Every path returns Release, which ends this interaction.
            return GH_ObjectResponse.Release;
        }

        /// <summary>
        /// The mode only selects the cursor shown during the drag.
        /// </summary>
        private enum LinkMode
        {
            Replace,
            Add,
            Remove
        }
    }
}
