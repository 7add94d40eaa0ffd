/*
 * Draws and hit-tests one external parameter in a canvas margin; the box is kept in control pixels
 * while the wires it owns are drawn in canvas space. Setting ContentBox derives the circular
 * handle and the larger clickable box, and stores the handle centre, converted through the active
 * camera, as the parameter's grip. The WIRES pass draws a curve to each target node parameter;
 * other passes draw the handle, a rounded label box and the name. A press on the body of a
 * propagating parameter's box starts DragPlugInteraction, while a press on the handle is left to
 * the canvas.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using Octopus.ghSharpNeatLib.Iterator.graph;

namespace Octopus.ghSharpNeatLib.Iterator
{

    public class IteratorParameterBox
    {
        private ParameterArea parent;
        private ExternalParameter param;

        private string name;
        /// <summary>
        /// bounding_box is the hit area: the content box grown by 1 on the top, left and right
        /// sides and by 11 below.
        /// </summary>
        private Rectangle bounding_box, content_box;

        public NodeParameter target;

        /// <summary>
        /// A 10 by 10 circle centred on the content box's right edge for the IN side and on its
        /// left edge for the OUT side.
        /// </summary>
        private Rectangle handle_box;
        private ParameterArea.AREA_SIDE side;

        private bool selected;

        public IteratorParameterBox(ParameterArea parent, ParameterArea.AREA_SIDE s, ExternalParameter param)
        {
            this.parent = parent;
            this.side = s;

            this.bounding_box = new Rectangle();
            this.content_box = new Rectangle();
            this.handle_box = new Rectangle();
            // The name is copied from the parameter once; later renames go through the Name
            // property.
            this.name = param.Name;
            this.param = param;
        }

        public void render(IterCanvasRenderArgs args)
        {
            System.Drawing.Graphics g = args.g;

            if (args.channel == IteratorCanvas.Render_Channel.WIRES)
            {
                // draw maplinks

                List<NodeParameter> targets = this.param.Targets;
                // Target grips are already in canvas coordinates, while this box's grip is
                // converted through the camera, because this pass runs inside the camera
                // transform.
                for (int i = 0; i < targets.Count; i++)
                {
                    PointF pt1 = targets[i].GetGrip();
                    PointF pt2 = args.canvas.getActiveCamera().getPointOnCanvas(this.Grip);
                    Pen p = new Pen(Color.FromArgb(200, 20, 20, 20), 4);
                    // Input-side wires leave the handle to the right, output-side wires to the
                    // left.
                    bool from_out = this.side == ParameterArea.AREA_SIDE.IN ? true : false;
                    g.DrawPath(p, IteratorCanvas.draw_wire(pt2, pt1, from_out));
                }
            }
            else
            {
                g.FillEllipse(new SolidBrush(Color.White), this.handle_box);
                g.DrawEllipse(new Pen(new SolidBrush(Color.Black), 2), this.handle_box);

                Color master = Color.White;
                Color bg_col = Color.Black;

                if (this.selected)
                    master = Color.FromArgb(255, 150, 240, 0);
                else
                    master = Color.FromArgb(255, 140, 140, 140);

                // Inset by 1 pixel so the gradient outline sits just inside the black border.
                Rectangle smaller = new Rectangle(content_box.X + 1, content_box.Y + 1, content_box.Width - 2, content_box.Height - 2);

                // draw the main rectangle
                GraphicsPath main_path = IteratorCanvas.getRoundRectangle(this.content_box, 6);
                GraphicsPath inner_path = IteratorCanvas.getRoundRectangle(smaller, 3);

                LinearGradientBrush lb = new LinearGradientBrush(this.content_box, Color.FromArgb(200, 250, 250, 250), Color.FromArgb(100, 0, 0, 0), LinearGradientMode.Vertical);
                g.FillPath(new SolidBrush(master), main_path);

                g.DrawPath(new Pen(lb, 2), inner_path);


                g.DrawPath(new Pen(new SolidBrush(Color.Black)), main_path);

                StringFormat format = new StringFormat();
                format.FormatFlags = StringFormatFlags.NoWrap;
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;

                g.DrawString(this.name,
                    new Font("Arial", 8), new SolidBrush(bg_col),
                    this.content_box, format);
            }
        }

        public Rectangle ContentBox
        {
            set
            {
                // Example for the IN side with value (10,20,80,20): the handle becomes
                // (85,25,10,10), centred on (90,30), and the bounding box becomes (9,19,82,32).
                this.content_box = value;

                if (this.side == ParameterArea.AREA_SIDE.IN)
                    this.handle_box = new Rectangle(value.X + value.Width - 5, value.Y + value.Height / 2 - 5, 10, 10);
                else
                    this.handle_box = new Rectangle(value.X - 5, value.Y + value.Height / 2 - 5, 10, 10);

                this.bounding_box = new Rectangle(content_box.X - 1, content_box.Y - 1, content_box.Width + 2, content_box.Height + 12);

                // The grip is computed only here, so it reflects the camera as it was when
                // ContentBox was last set.
                PointF center = new PointF(this.handle_box.X + this.handle_box.Width / 2, this.handle_box.Y + this.handle_box.Height / 2);
                PointF onCanvas = this.parent.Canvas.getActiveCamera().getPointOnCanvas(center);

                this.param.setGrip(onCanvas);
            }

            get
            {
                return this.content_box;
            }
        }

        public bool inside(Point pt)
        {
            return this.bounding_box.Contains(pt) ? true : false;
        }

        public bool onMouseDown(IteratorCanvas canvas, MouseEventArgs args)
        {
            // A press on the handle returns false so the canvas goes on to its own parameter hit
            // test; a press elsewhere in the box is consumed even when no drag starts.
            if (this.handle_box.Contains(args.Location))
                return false;
            else
                if (this.bounding_box.Contains(args.Location))
                {
                    if (this.Param.ParameterType == IterParameter.ParamType.Propagate)
                        canvas.ActiveInteraction = new DragPlugInteraction(canvas, this, args);
                    return true;
                }

            return false;
        }

        public Point Grip
        {
            get
            {
                // Handle centre in control pixels, using integer halves of the handle size.
                return new Point(this.handle_box.X + this.handle_box.Width / 2, this.handle_box.Y + this.handle_box.Height / 2);
            }
        }

        public bool Selected
        {
            set
            {
                this.selected = value;
            }
            get
            {
                return this.selected;
            }
        }

        public ExternalParameter Param
        {
            set
            {
                this.param = value;
            }
            get
            {
                return this.param;
            }
        }

        public string Name
        {
            set
            {
                this.name = value;
            }
            get
            {
                return this.name;
            }
        }

    }
}
