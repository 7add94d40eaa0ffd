/*
 * Groups a canvas's input and output ParameterArea panels and passes each call on to both.
 * setParameters rebuilds them from a document, putting Propagate parameters in the input panel and
 * Receive parameters in the output panel. The canvas calls render, inside and onMouseDown with
 * screen coordinates, and onResize on resize and on camera change.
 */
using System.Drawing;
using System.Windows.Forms;
using iterator.graph;

namespace iterator
{
    public class IteratorCanvasSections
    {
        private ParameterArea input_area;
        private ParameterArea output_area;

        public IteratorCanvasSections(IteratorCanvas can)
        {
            input_area = new ParameterArea(can, ParameterArea.AREA_SIDE.IN);
            output_area = new ParameterArea(can, ParameterArea.AREA_SIDE.OUT);
        }

        public void addInput(ExternalParameter param)
        {
            input_area.addParameter(param);
        }
        public void addOutput(ExternalParameter param)
        {
            output_area.addParameter(param);
        }

        public void removeParameters()
        {
            input_area.removeParameters();
            output_area.removeParameters();
        }

        /// <summary>
        /// Always clears both panels first, so a null document leaves them empty and repeated calls
        /// never duplicate entries.
        /// </summary>
        public void setParameters(IteratorDocument doc)
        {
            removeParameters();
            if (doc == null) return;
            for (int i = 0; i < doc.Propagate.Count; i++)
            {
                input_area.addParameter(doc.Propagate[i]);
              
            }
            for (int i = 0; i < doc.Receive.Count; i++)
            {
                output_area.addParameter(doc.Receive[i]);

            }
        }

        /// <summary>
        /// Both panels draw with the same args, so the channel the caller chose applies to both.
        /// </summary>
        public void render(IterCanvasRenderArgs args)
        {

            input_area.render(args);
            output_area.render(args);
        }

        /// <summary>
        /// A panel is asked only when the point is inside it, the input panel first. False means
        /// neither consumed the press, and the canvas goes on to hit-test the document.
        /// </summary>
        public bool onMouseDown(IteratorCanvas c, MouseEventArgs args)
        {
            
            if (input_area.inside(args.Location))
            {
                if (input_area.onMouseDown(c, args))
                {
                    return true;
                }
            }
            if (output_area.inside(args.Location))
            {
                if (output_area.onMouseDown(c, args))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// True when the point lies in either panel; the canvas checks this before calling
        /// onMouseDown.
        /// </summary>
        public bool inside(Point pt)
        {
            if (input_area.inside(pt))
            {
                return true;
            }
            if (output_area.inside(pt))
            {
                return true;
            }
            return false;
        }
        public void onResize(IteratorCanvas c)
        {
            input_area.onResize(c);
            output_area.onResize(c);
        }
    }
}
