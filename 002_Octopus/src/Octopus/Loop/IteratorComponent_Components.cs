/*
 * Three Grasshopper canvas drag interactions let the user pull a temporary wire from an
 * IteratorComponent's controller or parameter wrapper to another document object, then link or
 * unlink that object on mouse release. Each constructor starts auto-pan and hooks the canvas
 * post-paint event. RespondToMouseMove tracks the cursor and the hovered target and forces a
 * repaint, so the hook can redraw the wire. Destroy undoes the constructor's setup. The exact
 * modifier key held on release picks the call made on the owning component, and Escape or Cancel
 * drops both source and target. IteratorBehavior wraps an optional action that is run against an
 * IGH_DataAccess.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Rhino;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Octopus.Loop
{
    /// <summary>
    /// Drag interaction from an IterController grip to a document object that the controller
    /// accepts, ending in a ControllerLink call on the owning IteratorComponent.
    /// </summary>
    public class Iter_Controller_Interaction : GH_AbstractInteraction
    {
        /// <summary>
        /// Last cursor position in canvas coordinates. It stays NaN until the first mouse move, and
        /// the paint handler draws nothing while it is NaN.
        /// </summary>
        private PointF m_point;

        /// <summary>
        /// Component that owns the controller. It is excluded as a target, receives the link call
        /// on release, and is set to null on Escape.
        /// </summary>
        private IteratorComponent m_source;

        /// <summary>
        /// Hovered object that passed the checks in RespondToMouseMove. It is cleared on every
        /// move, so it only ever describes the current cursor position.
        /// </summary>
        private IGH_DocumentObject m_target;

        private IterController controller;

        /// <summary>
        /// Auto-pan and the paint subscription set up here are undone in Destroy. Without that, the
        /// handler would stay attached to the canvas.
        /// </summary>
        public Iter_Controller_Interaction(GH_Canvas canvas, GH_CanvasMouseEvent c_event, IteratorComponent source, IterController controller)
          : base(canvas, c_event, true)
        {
            m_point = new PointF(float.NaN, float.NaN);
            m_source = source;

            canvas.StartAutoPan();
            canvas.CanvasPostPaintObjects += Canvas_PostPaintObjects;

            this.controller = controller;
        }

        /// <summary>
        /// Runs after the canvas paints its objects, so the temporary wire is drawn on top of them.
        /// </summary>
        private void Canvas_PostPaintObjects(GH_Canvas sender)
        {
            if (float.IsNaN(m_point.X) || float.IsNaN(m_point.Y))
                return;

            try
            {
                sender.Graphics.SmoothingMode = SmoothingMode.HighQuality;

                PointF p1 = controller.getGrip();
                // The wire starts 4 units below the controller's grip point.
                p1.Y = p1.Y + 4;

                // With no target, the wire ends at a 2x2 box at the cursor: a cursor at (100,50)
                // gives a box spanning (100,50) to (102,52). A hovered target replaces the box
                // with its full bounds.
                SizeF size = new SizeF(2f, 2f);
                RectangleF box = new RectangleF(m_point, size);
                if (m_target != null)
                {
                    box = m_target.Attributes.Bounds;
                }
                GraphicsPath wire = null;
                if (m_target == null)
                {
                    wire = IteratorComponentAttribute.FloatingTargetWirePath(p1, box);
                }
                else
                {
                    wire = IteratorComponentAttribute.LinkedControllerPath(p1, box);
                }

                if (wire != null)
                {
                    // The colour is built from three RGB arguments, so this controller wire is a
                    // solid green.
                    Canvas.Graphics.DrawPath(IteratorComponentAttribute.SourceWire_Thick(Color.FromArgb(50, 150, 50)), wire);
                }
            }
            catch (Exception)
            {
                // Any drawing exception is caught and reported as a line on the Rhino command
                // line, so a paint failure does not escape the canvas paint.
                RhinoApp.WriteLine("FAIL");
            }
        }

        public override void Destroy()
        {
            m_canvas.StopAutoPan();
            m_canvas.CanvasPostPaintObjects -= Canvas_PostPaintObjects;
            base.Destroy();
        }

        public override GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e)
        {
            Keys key = e.KeyCode;
            // Only Escape and Cancel abort. Other keys return Ignore, which leaves them for the
            // canvas to handle.
            if (key != Keys.Escape && key != Keys.Cancel)
            {
                return GH_ObjectResponse.Ignore;
            }
            else
            {
                // If RespondToMouseUp still runs after this, the null m_target makes it release
                // without linking.
                m_source = null;
                m_target = null;
                return GH_ObjectResponse.Release;
            }
        }

        public override GH_ObjectResponse RespondToKeyUp(GH_Canvas sender, KeyEventArgs e)
        {
            return GH_ObjectResponse.Ignore;
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            base.RespondToMouseMove(sender, e);
            // m_active comes from the base interaction. While it is false, moves are ignored and
            // the wire is not updated.
            if (!m_active)
            {
                return GH_ObjectResponse.Ignore;
            }
            GH_Document doc = sender.Document;
            if (doc == null)
            {
                return GH_ObjectResponse.Ignore;
            }
            m_point = e.CanvasLocation;
            // Resetting the target before the search means moving off an object makes the wire
            // float again.
            m_target = null;

            // Canvas coordinates are truncated to whole numbers for the hit tests, so 10.7 becomes
            // 10.
            Point p = new Point((int)m_point.X, (int)m_point.Y);

            IGH_Param param = doc.FindInputParameter(p);

            IGH_DocumentObject target = doc.FindObject(p, 15f);
            // The owning component is never accepted as its own target, and the controller gets to
            // veto any other object through AcceptesTarget.
            if (target != null && target != m_source && controller.AcceptesTarget(target))
            {
                m_target = target;
            }

            // Invalidate triggers a repaint, which is what calls Canvas_PostPaintObjects with the
            // new cursor position.
            sender.Invalidate();
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (m_active)
            {
                if (m_target == null)
                {
                    return GH_ObjectResponse.Release;
                }
                else
                {
                    // ModifierKeys is compared by exact value, so Shift plus Control matches
                    // neither case and falls through to the default branch.
                    switch (Control.ModifierKeys)
                    {
                        case Keys.Shift:
                            m_source.ControllerLink(controller, m_target, true);
                            break;
                        case Keys.Control:
                            m_source.ControllerLink(controller, m_target, false);
                            break;

                        default:
                            // With no modifier, the controller's existing targets are cleared
                            // before the new link is made.
                            controller.Targets.Clear();
                            m_source.ControllerLink(controller, m_target, true);
                            break;
                    }
                }
            }
            // The interaction ends on every mouse up, whether or not anything was linked.
            return GH_ObjectResponse.Release;
        }
    }

    /// <summary>
    /// Drag interaction from a ParameterWrapper's parameter to an input parameter. It ends in a
    /// ParameterLink call with index 0.
    /// </summary>
    public class Iter_Interaction : GH_AbstractInteraction
    {
        private PointF m_point;

        private IteratorComponent m_source;

        private IGH_DocumentObject m_target;

        /// <summary>
        /// Wrapper whose parameter pivot is the wire origin and whose Targets are checked and
        /// changed on release.
        /// </summary>
        private ParameterWrapper source_param;

        public Iter_Interaction(GH_Canvas canvas, GH_CanvasMouseEvent c_event, IteratorComponent source, ParameterWrapper s)
          : base(canvas, c_event, true)
        {
            m_point = new PointF(float.NaN, float.NaN);
            m_source = source;

            canvas.StartAutoPan();
            canvas.CanvasPostPaintObjects += Canvas_PostPaintObjects;

            source_param = s;
        }

        /// <summary>
        /// Reset on every move. It is set to true only when the target was found through a
        /// component grip rather than as a standalone input parameter.
        /// </summary>
        bool isParam = false;

        private void Canvas_PostPaintObjects(GH_Canvas sender)
        {
            if (float.IsNaN(m_point.X) || float.IsNaN(m_point.Y))
                return;

            try
            {
                sender.Graphics.SmoothingMode = SmoothingMode.HighQuality;

                // The wire starts 4 units below the pivot of the wrapped parameter's attributes.
                PointF p1 = ((IGH_DocumentObject)this.source_param.Parameter).Attributes.Pivot;
                p1.Y = p1.Y + 4;

                SizeF size = new SizeF(2f, 2f);
                RectangleF box = new RectangleF(m_point, size);
                if (m_target != null)
                {
                    box = m_target.Attributes.Bounds;
                }
                GraphicsPath wire = null;
                if (m_target == null)
                {
                    wire = IteratorComponentAttribute.FloatingTargetWirePath(p1, box);
                }
                else
                {
                    // The 0 here matches the index passed to ParameterLink on release.
                    // Iter_Receive_Interaction uses 1 in both places.
                    wire = IteratorComponentAttribute.LinkedTargetWirePath(p1, box, 0);
                }

                if (wire != null)
                {
                    Canvas.Graphics.DrawPath(IteratorComponentAttribute.SourceWire_Thick(Color.FromArgb(150, 0, 50)), wire);
                }
            }
            catch (Exception)
            {
                RhinoApp.WriteLine("FAIL");
            }
        }

        public override void Destroy()
        {
            m_canvas.StopAutoPan();
            m_canvas.CanvasPostPaintObjects -= Canvas_PostPaintObjects;
            base.Destroy();
        }

        public override GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e)
        {
            Keys key = e.KeyCode;
            if (key != Keys.Escape && key != Keys.Cancel)
            {
                return GH_ObjectResponse.Ignore;
            }
            else
            {
                m_source = null;
                m_target = null;
                return GH_ObjectResponse.Release;
            }
        }

        public override GH_ObjectResponse RespondToKeyUp(GH_Canvas sender, KeyEventArgs e)
        {
            return GH_ObjectResponse.Ignore;
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            base.RespondToMouseMove(sender, e);
            if (!m_active)
            {
                return GH_ObjectResponse.Ignore;
            }
            GH_Document doc = sender.Document;
            if (doc == null)
            {
                return GH_ObjectResponse.Ignore;
            }
            m_point = e.CanvasLocation;
            m_target = null;
            isParam = false;

            Point p = new Point((int)m_point.X, (int)m_point.Y);

            // A standalone input parameter under the cursor wins. Otherwise a grip search runs,
            // and a grip hit is kept only when its object is an IGH_Param.
            IGH_Param param = doc.FindInputParameter(p);

            if (param != null)
            {
                m_target = param;
            }
            else
            {
                //This might be a Param on an Component
                IGH_Attributes target = doc.FindAttributeByGrip(p, false, true, false, 12);

                if (target != null)
                {
                    if (target.DocObject is IGH_Param)
                    {
                        m_target = (IGH_Param)target.DocObject;
                        isParam = true;
                    }
                }
                else
                {
                    doc.FindObject(p, 15f);
                }
            }

            sender.Invalidate();
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (m_active)
            {
                if (m_target == null)
                {
                    return GH_ObjectResponse.Release;
                }

                // Every assignment to m_target in this class stores an IGH_Param, which is what
                // lets the casts below hold.
                Keys modifierKeys = Control.ModifierKeys;
                switch (modifierKeys)
                {
                    case Keys.Shift:
                        {
                            //Skip existing
                            if (source_param.Targets.Contains((IGH_Param)m_target))
                            {
                                break;
                            }
                            else
                            {
                                m_source.ParameterLink(source_param, (IGH_Param)m_target, 0, true);
                                break;
                            }
                        }
                    case Keys.Control:
                        {
                            // Control calls ParameterLink with false only for a parameter already
                            // in Targets. Otherwise it does nothing.
                            if (!source_param.Targets.Contains((IGH_Param)m_target))
                            {
                                break;
                            }
                            m_source.ParameterLink(source_param, (IGH_Param)m_target, 0, false);
                            break;
                        }
                    default:
                        {
                            // With no modifier, every existing target is cleared before the
                            // hovered parameter is linked with a true flag.
                            source_param.ClearTargets();
                            m_source.ParameterLink(source_param, (IGH_Param)m_target, 0, true);
                            break;
                        }
                }
            }

            return GH_ObjectResponse.Release;
        }
    }

    /// <summary>
    /// Drag interaction in the opposite direction from Iter_Interaction: it targets output
    /// parameters, draws a black wire, and passes index 1 to the wire path and to ParameterLink.
    /// </summary>
    public class Iter_Receive_Interaction : GH_AbstractInteraction
    {
        private PointF m_point;

        private IteratorComponent m_source;

        private IGH_DocumentObject m_target;

        private ParameterWrapper source_param;

        public Iter_Receive_Interaction(GH_Canvas canvas, GH_CanvasMouseEvent c_event, IteratorComponent source, ParameterWrapper s)
          : base(canvas, c_event, true)
        {
            m_point = new PointF(float.NaN, float.NaN);
            m_source = source;

            canvas.StartAutoPan();
            canvas.CanvasPostPaintObjects += Canvas_PostPaintObjects;

            source_param = s;
        }

        private void Canvas_PostPaintObjects(GH_Canvas sender)
        {
            if (float.IsNaN(m_point.X) || float.IsNaN(m_point.Y))
                return;

            try
            {
                sender.Graphics.SmoothingMode = SmoothingMode.HighQuality;

                PointF p1 = ((IGH_DocumentObject)this.source_param.Parameter).Attributes.Pivot;
                p1.Y = p1.Y + 4;

                SizeF size = new SizeF(2f, 2f);
                RectangleF box = new RectangleF(m_point, size);
                if (m_target != null)
                {
                    box = m_target.Attributes.Bounds;
                }
                GraphicsPath wire = null;
                if (m_target == null)
                {
                    wire = IteratorComponentAttribute.FloatingTargetWirePath(p1, box);
                }
                else
                {
                    wire = IteratorComponentAttribute.LinkedTargetWirePath(p1, box, 1);
                }

                if (wire != null)
                {
                    Canvas.Graphics.DrawPath(IteratorComponentAttribute.SourceWire_Thick(Color.FromArgb(0, 0, 0)), wire);
                }
            }
            catch (Exception)
            {
                RhinoApp.WriteLine("FAIL");
            }
        }

        public override void Destroy()
        {
            m_canvas.StopAutoPan();
            m_canvas.CanvasPostPaintObjects -= Canvas_PostPaintObjects;
            base.Destroy();
        }

        public override GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e)
        {
            Keys key = e.KeyCode;
            if (key != Keys.Escape && key != Keys.Cancel)
            {
                return GH_ObjectResponse.Ignore;
            }
            else
            {
                m_source = null;
                m_target = null;
                return GH_ObjectResponse.Release;
            }
        }

        public override GH_ObjectResponse RespondToKeyUp(GH_Canvas sender, KeyEventArgs e)
        {
            return GH_ObjectResponse.Ignore;
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            base.RespondToMouseMove(sender, e);
            if (!m_active)
            {
                return GH_ObjectResponse.Ignore;
            }
            GH_Document doc = sender.Document;
            if (doc == null)
            {
                return GH_ObjectResponse.Ignore;
            }
            m_point = e.CanvasLocation;
            m_target = null;

            Point p = new Point((int)m_point.X, (int)m_point.Y);

            // Output parameters are searched here, unlike the input search in Iter_Interaction,
            // and the grip search uses a different set of flags.
            IGH_Param param = doc.FindOutputParameter(p);

            if (param != null)
            {
                m_target = param;
            }
            else
            {
                //This might be a Param on an Component
                IGH_Attributes target = doc.FindAttributeByGrip(p, false, false, true, 12);

                // Grip hits whose object is not an IGH_Param are dropped, which leaves the wire
                // floating at the cursor.
                if (target != null && target.DocObject is IGH_Param)
                {
                    m_target = (IGH_Param)target.DocObject;
                }
            }

            sender.Invalidate();
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (m_active)
            {
                if (m_target == null)
                {
                    return GH_ObjectResponse.Release;
                }

                Keys modifierKeys = Control.ModifierKeys;
                switch (modifierKeys)
                {
                    // Shift makes no call on release, so the drag ends without any change.
                    case Keys.Shift:
                        {
                            break;
                        }
                    case Keys.Control:
                        {
                            // Control calls ParameterLink with false only for a parameter already
                            // in Targets.
                            if (source_param.Targets.Contains((IGH_Param)m_target))
                            {
                                m_source.ParameterLink(source_param, (IGH_Param)m_target, 1, false);
                            }
                            break;
                        }
                    default:
                        {
                            // No modifier clears all existing targets, then links the hovered
                            // output parameter with index 1 and a true flag.
                            source_param.ClearTargets();
                            m_source.ParameterLink(source_param, (IGH_Param)m_target, 1, true);
                            break;
                        }
                }
            }

            return GH_ObjectResponse.Release;
        }
    }

    /// <summary>
    /// Experimental IteratorComponent Extensions, will define data based on a predefined
    /// action on IGH_DataAccess to be performed.
    /// </summary>
    public sealed class IteratorBehavior
    {
        /// <summary>
        /// May be null. In that case Act does nothing.
        /// </summary>
        private readonly Action<IGH_DataAccess> action;

        public IteratorBehavior(Action<IGH_DataAccess> action)
        {
            this.action = action;
        }

        /// <summary>
        /// Invokes the stored action with the given data access object. A null action makes this
        /// call a no-op.
        /// </summary>
        public void Act(IGH_DataAccess DA)
        {
            if (action != null)
            {
                action(DA);
            }
        }
    }
}
