/*
 * Keeps a 60-unit-wide column of parameter plugs along the left (IN) or right (OUT) edge of an
 * IteratorCanvas. onResize sizes the column from the canvas and relays the plugs, stacking one
 * 20-high box every 30 units. render paints the column background and then passes each channel to
 * every plug. Mouse presses go to the first plug under the point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters.Hints;
using Grasshopper.Kernel.Types;

using iterator.graph;

namespace iterator
{
    public class ParameterArea
    {
        public enum AREA_SIDE { IN, OUT };
        /// <summary>
        /// Empty until onResize sizes it from the canvas.
        /// </summary>
        Rectangle bouding_box;
        IteratorCanvas canvas;
        List<IteratorParameterBox> plugs;
        AREA_SIDE side;

        public ParameterArea(IteratorCanvas can, AREA_SIDE side)
        {
            this.canvas = can;            
            this.bouding_box = new Rectangle(0, 0, 0, 0);
            this.plugs = new List<IteratorParameterBox>();
            this.side = side;            
        }

        /// <summary>
        /// Plugs read the camera through this canvas when their ContentBox is set.
        /// </summary>
        public IteratorCanvas Canvas
        {
            get
            {
                return this.canvas;
            }
            set
            {
                this.canvas = value;
            }
        }

        private void canvas_CameraChanged(object sender, EventArgs e)
        {
            Rhino.RhinoApp.WriteLine("The camera changed.");
        }



        public void render(IterCanvasRenderArgs args)
        {
            Graphics g = args.g;

            if (args.channel == IteratorCanvas.Render_Channel.BACKGROUND)
            {
                Pen pen = new Pen(new SolidBrush(Color.Black), 3);
                // Only the BACKGROUND channel gets the translucent black column fill.
                g.FillRectangle(new SolidBrush(Color.FromArgb(150, 0, 0, 0)), this.bouding_box);
            }           
            // Every plug is rendered on every channel, and each plug decides what to draw for it.
            for (int i = 0; i < plugs.Count; i++)
            {
                plugs[i].render(args);
            }
        }

        public void layoutParameters()
        {
            int offsetY = 10;
            int verticalPadding = 10;

            if (this.side == AREA_SIDE.IN)
            {
                for (int i = 0; i < plugs.Count; i++)
                {
                    // Plug i sits at Y + 10 + i*30 with height 20, e.g. the third plug (i = 2) at
                    // 70; IN plugs start 10 in, so their right edge meets the column edge.
                    plugs[i].ContentBox = new Rectangle(bouding_box.X + 10, bouding_box.Y + offsetY + i * (20 + verticalPadding), bouding_box.Width - 10, 20);
                }
            }
            else
            {
                for (int i = 0; i < plugs.Count; i++)
                {
                    // OUT plugs start at the column's left edge and are 10 narrower; on an
                    // 800-wide canvas they span 740 to 790.
                    plugs[i].ContentBox = new Rectangle(bouding_box.X, bouding_box.Y + offsetY + i * (20 + verticalPadding), bouding_box.Width - 10, 20);
                }
            }
        }

        public void addParameter(ExternalParameter param)
        {
            IteratorParameterBox ipb = new IteratorParameterBox(this, this.side, param);            
            this.plugs.Add(ipb);
            // Each addition re-lays out all plugs, so positions follow list order.
            this.layoutParameters();
        }

        public void removeParameters()
        {
            // Plugs are removed without a relayout.
            this.plugs.Clear();
        }        

        public void onResize(IteratorCanvas canvas)
        {            
            if (this.side == AREA_SIDE.IN)
            {
                this.bouding_box = new Rectangle(0, 0, 60, canvas.Height);
                
            }
            else
            {
                // The OUT column hugs the right edge, e.g. x 740 on an 800-wide canvas.
                this.bouding_box = new Rectangle(canvas.Width - 60, 0, 60, canvas.Height);
            }
            this.layoutParameters();
        }

        public bool inside(Point pt)
        {            
            if (this.bouding_box.Contains(pt))
                return true;
            return false;
        }

        public bool onMouseDown(IteratorCanvas canvas, MouseEventArgs args)
        {            
            for (int i = 0; i < this.plugs.Count; i++)
            {
                if (this.plugs[i].inside(args.Location))
                {                    
                    return plugs[i].onMouseDown(canvas, args);
                }
            }
            // A press inside the area but on no plug still returns true.
            return true;
        }
    }
}
