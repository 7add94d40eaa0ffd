/*
 * Runs a canvas drag that links a component's Output list to number, text or boolean parameters.
 * The constructor hooks a post-paint handler and starts auto-pan, and Destroy undoes both. Each
 * mouse move stores the mouse position, looks for a suitable parameter under it and refreshes the
 * canvas, so the handler draws a wire from the source parameter to that spot. Key events keep the
 * cursor in step with the held modifier. Mouse up adds, removes or replaces the target's GUID in
 * the component's Output, then releases the interaction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel.Parameters;

using System.Drawing.Drawing2D;


namespace Octopus
{
    namespace OctopusOriginal
    {
        public class IteratorFitnessLinker : GH_AbstractInteraction
        {
            /// <summary>
            /// The mode follows the modifier keys during the drag but only sets the cursor, because
            /// mouse up reads the keys again.
            /// </summary>
            private enum LinkMode { Replace, Add, Remove }
            private LinkMode m_mode;
            /// <summary>
            /// Last mouse position on the canvas. It stays NaN until the first move, so no wire is
            /// painted before then.
            /// </summary>
            private PointF m_point;
            /// <summary>
            /// Component whose Output set of instance GUIDs is edited on release. Escape sets it to
            /// null, and then release changes nothing.
            /// </summary>
            private Iterator_Component m_source;
            /// <summary>
            /// Parameter under the mouse that can take the link, or null.
            /// </summary>
            private IGH_Param m_target;
            /// <summary>
            /// Parameter whose pivot is the start of the wire.
            /// </summary>
            private IGH_Param source_param;

            public IteratorFitnessLinker(GH_Canvas canvas, GH_CanvasMouseEvent c_event, Iterator_Component source, Grasshopper.Kernel.IGH_Param s)
                : base(canvas, c_event, true)
            {
                m_point = new PointF(float.NaN, float.NaN);
                m_mode = LinkMode.Replace;
                m_source = source;
                // The Replace cursor is attached first, and FixCursor switches it at once if Shift
                // or Control is already held.
                Grasshopper.Instances.CursorServer.AttachCursor(Canvas, "GH_NewWire");
                FixCursor();
                canvas.StartAutoPan();
                // Drawing here puts the wire on top of the canvas objects. Destroy removes this
                // handler again.
                canvas.CanvasPostPaintObjects += new GH_Canvas.CanvasPostPaintObjectsEventHandler(Canvas_PostPaintObjects);
                source_param = s;
            }

            private void Canvas_PostPaintObjects(GH_Canvas sender)
            {
                // Exceptions while painting are caught and dropped, so a failed draw only leaves
                // that frame without the wire.
                try
                {


                    if (!float.IsNaN(m_point.X) && !float.IsNaN(m_point.Y))
                    {
                        sender.Graphics.SmoothingMode = SmoothingMode.HighQuality;
                        PointF sourcepoint = source_param.Attributes.Pivot;
                        // Moves the wire start 4 units below the pivot.
                        sourcepoint.Y += 4;

                        SizeF S = new SizeF(2, 2);

                        // With no target the wire ends at a 2 by 2 box at the mouse. With a target
                        // it ends on the target's bounds.
                        RectangleF receiver = new RectangleF(m_point, S);

                        if (m_target != null)
                        {
                            receiver = m_target.Attributes.Bounds;
                        }
                        System.Drawing.Drawing2D.GraphicsPath graphicsPath = null;
                        // A top-level target or the loose mouse end gets the floating shape. A
                        // parameter inside a component gets the linked shape.
                        if (m_target == null || m_target.Attributes.IsTopLevel)
                        {
                            // Slider to freeform drag
                            graphicsPath = Iterator_Component_Attribute.FloatingTargetWirePath(sourcepoint, receiver);
                        }
                        else
                        {
                            // Slider to parameter drag
                            graphicsPath = Iterator_Component_Attribute.LinkedTargetWirePath(sourcepoint, receiver);
                        }

                        if (graphicsPath != null)
                        {
                            Canvas.Graphics.DrawPath(Iterator_Component_Attribute.TargetWire_Thick, graphicsPath);
                        }
                    }
                }
                catch (Exception)
                {

                }
            }

            public override void Destroy()
            {
                // Without this the canvas would keep calling the paint handler after the
                // interaction ends.
                m_canvas.CanvasPostPaintObjects -= new GH_Canvas.CanvasPostPaintObjectsEventHandler(Canvas_PostPaintObjects);
                m_canvas.StopAutoPan();
                base.Destroy();
            }

            private void FixCursor()
            {
                // Only exact modifier states match, so Shift plus Control falls to the Replace
                // case. Each branch returns early when the mode is unchanged, so the cursor is
                // reattached only on a change.
                switch (ModifierKeys)
                {
                    case Keys.Shift:
                        if (m_mode == LinkMode.Add)
                            return;
                        Grasshopper.Instances.CursorServer.AttachCursor(Canvas, "GH_AddWire");
                        m_mode = LinkMode.Add;
                        return;
                    case Keys.Control:
                        if (m_mode == LinkMode.Remove)
                            return;
                        Grasshopper.Instances.CursorServer.AttachCursor(Canvas, "GH_RemoveWire");
                        m_mode = LinkMode.Remove;
                        return;
                    default:
                        if (m_mode == LinkMode.Replace)
                            return;
                        Grasshopper.Instances.CursorServer.AttachCursor(Canvas, "GH_NewWire");
                        m_mode = LinkMode.Replace;
                        return;
                }
            }

            public override GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e)
            {
                var eventkeycode = e.KeyCode;
                // Cancel or Escape drops the source and target. The drag stays open, but the later
                // mouse up finds a null and releases without touching Output.
                if (eventkeycode == Keys.Cancel || eventkeycode == Keys.Escape)
                {
                    m_source = null;
                    m_target = null;
                    Grasshopper.Instances.CursorServer.ResetCursor(sender);
                    return GH_ObjectResponse.Handled;
                }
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
                // The cursor is updated on every move, so pressing or letting go of a modifier
                // mid-drag changes it.
                FixCursor();

                // if we're not actually dragging a line
                if (!m_active) { return GH_ObjectResponse.Ignore; }
                GH_Document doc = sender.Document;
                if (doc == null) { return GH_ObjectResponse.Ignore; }

                // store mouse position for wire drawing
                m_point = e.CanvasLocation;
                // The target is cleared on each move and set again only if a suitable parameter is
                // under the mouse now.
                m_target = null;

                // check what's under the mouse and see if it's a number, text or boolean parameter we can attach to.
                IGH_Attributes attribute = doc.FindAttribute(m_point, false);
                if (attribute == null)
                {
                    // Falls back to a grip search within 12 units, so dropping near a parameter's
                    // grip also finds it.
                    attribute = doc.FindAttributeByGrip(m_point, false, 12);
                    if (attribute == null)
                    {
                        // The canvas still refreshes so the wire follows the mouse into empty
                        // space.
                        sender.Refresh();
                        return GH_ObjectResponse.Handled;
                    }
                }

                IGH_DocumentObject obj = attribute.DocObject;

                // Number, text and boolean parameters are accepted, but one whose Kind is floating
                // is rejected and leaves the target null.
                if (obj is Grasshopper.Kernel.Parameters.Param_Number)
                {
                    m_target = (IGH_Param)obj;
                    if (m_target.Kind == GH_ParamKind.floating) { m_target = null; }
                }

                if (obj is Param_String)
                {
                    m_target = (IGH_Param)obj;
                    if (m_target.Kind == GH_ParamKind.floating) { m_target = null; }
                }

                if (obj is Param_Boolean)
                {
                    m_target = (IGH_Param)obj;
                    if (m_target.Kind == GH_ParamKind.floating) { m_target = null; }
                }

                sender.Refresh();
                return GH_ObjectResponse.Handled;
            }

            public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
            {
                Grasshopper.Instances.CursorServer.ResetCursor(sender);
                if (m_active)
                {
                    // A release with no target, or after Escape, ends the drag and leaves Output
                    // as it was.
                    if (m_target == null || m_source == null)
                    {
                        return GH_ObjectResponse.Release;
                    }
                    // The mode comes from the keys held at release and is matched as in FixCursor.
                    switch (ModifierKeys)
                    {
                        // Add avoids duplicates: Output {A} with Shift on B gives {A, B}, and
                        // Shift on A again leaves {A}.
                        case Keys.Shift:
                            // Add more to set
                            if (!m_source.Output.Contains(m_target.InstanceGuid))
                                m_source.Output.Add(m_target.InstanceGuid);
                            break;
                        // Remove with a GUID that is not in Output changes nothing.
                        case Keys.Control:
                            // Remove from set
                            if (m_source.Output.Contains(m_target.InstanceGuid))
                                m_source.Output.Remove(m_target.InstanceGuid);
                            break;
                        // Replace makes no change when Output has one entry and IsOutput accepts
                        // the target. Otherwise Output becomes just the target, so {A, B} dropped
                        // on C gives {C}.
                        default:
                            // Replace from set
                            if (m_source.Output.Count == 1 && m_source.IsOutput(m_target.InstanceGuid))
                                return GH_ObjectResponse.Release;
                            m_source.Output.Clear();
                            m_source.Output.Add(m_target.InstanceGuid);
                            break;
                    }
                }
                // Every path returns Release, so one mouse up always ends the interaction.
                return GH_ObjectResponse.Release;
            }
        }
    }
}
