/*
 * Draws and hit-tests one external parameter as a plug inside a ParameterArea: a rounded, labelled
 * box with a round handle on one edge. The area assigns ContentBox during layout. That setter
 * derives the handle and click boxes and pushes the handle centre, mapped through the active
 * camera, to the parameter as its grip. Rendering depends on the channel: WIRES draws one wire
 * from the handle to each of the parameter's targets, and any other channel draws the box itself.
 * A press on the box, but not on its handle, is consumed and, for Propagate parameters, starts a
 * DragPlugInteraction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using iterator.grasshopper_native;
using iterator.graph;

using Rhino.Geometry;

namespace iterator
{
    public class IteratorParameterBox
    {        
        ParameterArea parent;
        ExternalParameter param;

        string name;
        Rectangle bounding_box;
        /// <summary>
        /// Set only through ContentBox, which also recomputes handle_box and bounding_box;
        /// assigning the field directly would leave those two out of step.
        /// </summary>
        Rectangle content_box; // inside the bounding box
        public NodeParameter target;

        Rectangle handle_box;
        ParameterArea.AREA_SIDE side;

        bool selected;

        public IteratorParameterBox(ParameterArea parent, ParameterArea.AREA_SIDE s, ExternalParameter param)
        {
            this.parent = parent;
            this.side = s;

            this.bounding_box = new Rectangle();
            this.content_box = new Rectangle();
            this.handle_box = new Rectangle();

            this.name = param.Name;
            this.param = param;
        }

        public void render(IterCanvasRenderArgs args)
        {            
            Graphics g = args.g;            

            if (args.channel == IteratorCanvas.Render_Channel.WIRES)
            {                
                List<NodeParameter> targets = this.param.Targets;
                for (int i = 0; i < targets.Count; i++)
                {
                    PointF targetGripCanvas = targets[i].GetGrip();
                    // The handle centre is in area coordinates and is mapped through the camera on
                    // every frame, while target grips are used as GetGrip returns them.
                    PointF grip = args.canvas.getActiveCamera().getPointOnCanvas(this.Grip);
                    Pen connection_pen = new Pen(Color.FromArgb(200, 20, 20, 20), 4);
                    // IN plugs pass true for left_to_right, OUT plugs pass false.
                    bool left_to_right = this.side == ParameterArea.AREA_SIDE.IN ? true : false;
                    g.DrawPath(connection_pen, IteratorCanvas.draw_wire(grip, targetGripCanvas, left_to_right));                    
                }
            }
            else
            {                
                // Any channel other than WIRES draws the plug body, handle first, so the content
                // box is painted over the part of the handle it overlaps.
                g.FillEllipse(new SolidBrush(Color.White), this.handle_box);
                g.DrawEllipse(new Pen(new SolidBrush(Color.Black), 2f), this.handle_box);

                HatchBrush hatchBrush2 = new HatchBrush(HatchStyle.BackwardDiagonal, Color.FromArgb(100, 150, 150, 150), Color.Gray);
                Color fillColor = Color.White;
                Color fontColor = Color.Black;
                // Selected plugs fill green, others grey; the label colour stays black.
                if (this.selected)
                    fillColor = Color.FromArgb(255, 150, 240, 000);
                else
                {
                    fillColor = Color.FromArgb(255, 140, 140, 140);
                }


                // Inset by 1 on each side, e.g. content 10,40,50,20 gives 11,41,48,18, so the
                // gradient edge sits just inside the outline.
                Rectangle inner_rect = new Rectangle(content_box.X+1, content_box.Y+1, content_box.Width-2, content_box.Height-2);
                GraphicsPath content_path = IteratorCanvas.getRoundRectangle(this.content_box, 6);
                GraphicsPath inner_path = IteratorCanvas.getRoundRectangle(inner_rect, 3);

                LinearGradientBrush lg = new LinearGradientBrush(this.content_box, Color.FromArgb(200, 250, 250, 250), Color.FromArgb(100, 0, 0, 0), LinearGradientMode.Vertical);
                g.FillPath(new SolidBrush(fillColor), content_path);
                // Drawn in order: fill, gradient inner edge, then the black outline on top.
                g.DrawPath(new Pen(lg, 2), inner_path);
                g.DrawPath(new Pen(new SolidBrush(Color.Black), 1), content_path);


                StringFormat sf = new StringFormat();
                sf.FormatFlags = StringFormatFlags.NoWrap;
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                // The label is centred, not wrapped, and clipped to the content box.
                g.DrawString(this.name, new Font("Arial", 8), new SolidBrush(fontColor), this.content_box, sf);
            }
        }

        public Rectangle ContentBox
        {
            get
            {
                return this.content_box;
            }
            set
            {
                this.content_box = value;
                // IN handles are centred on the right edge, OUT handles on the left; e.g. value
                // 10,40,50,20 on IN gives handle 55,45,10,10 with centre 60,50.
                if (this.side == ParameterArea.AREA_SIDE.IN)
                    this.handle_box = new Rectangle(value.X + value.Width - 5, value.Y + value.Height / 2 - 5, 10, 10);
                else
                    this.handle_box = new Rectangle(value.X - 5, value.Y + value.Height / 2 - 5, 10, 10);

                // One pixel larger on three sides and 11 pixels further below, e.g. 10,40,50,20
                // gives 9,39,52,32; inside and onMouseDown test against this box.
                this.bounding_box = new Rectangle(this.content_box.X - 1, this.content_box.Y - 1, this.content_box.Width + 2, this.content_box.Height + 12);

                // Uses integer division on the handle size; with a 10 by 10 handle the centre is
                // exactly 5 in from each side.
                PointF canvasPointGrip = new PointF(this.handle_box.X+this.handle_box.Width/2, this.handle_box.Y+this.handle_box.Height/2);
                PointF camPointGrip = this.parent.Canvas.getActiveCamera().getPointOnCanvas(canvasPointGrip);
                // The parameter receives the grip already mapped through the camera.
                this.param.setGrip(camPointGrip);
            }
        }

        /// <summary>
        /// Tests the bounding box, which includes the strip below the content box.
        /// </summary>
        public bool inside(Point pt)
        {
            if (this.bounding_box.Contains(pt))
                return true;
            return false;
        }

        public bool onMouseDown(IteratorCanvas canvas, MouseEventArgs args)
        {
            // The handle is checked first, so a press there returns false even where it overlaps
            // the bounding box.
            if (this.handle_box.Contains(args.Location))
            {
                return false;
            }

            if (this.bounding_box.Contains(args.Location))
            {
                // Only Propagate parameters start a drag; others still return true, so the press
                // counts as handled.
                if (this.Param.ParameterType == IterParameter.ParamType.Propagate)
                {
                    canvas.ActiveInteraction = new DragPlugInteraction(canvas, this, args);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The handle centre in area coordinates, before camera mapping.
        /// </summary>
        public Point Grip
        {
            get
            {
                return new Point(this.handle_box.X + this.handle_box.Width / 2, this.handle_box.Y + this.handle_box.Height / 2);
            }           
        }

        public bool Selected
        {
            get
            {
                return this.selected;
            }
            set
            {
                this.selected = value;
            }
        }

        public ExternalParameter Param
        {
            get
            {
                return this.param;
            }
            set
            {
                this.param = value;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }
    }
}
