/*
 * Holds the canvas's two margin areas, inputs and outputs, and forwards rendering, hit tests,
 * presses and resizes to both. setParameters empties both and refills them from a document, its
 * Propagate list going to the input side and its Receive list to the output side.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Octopus.ghSharpNeatLib.Iterator
{
    public class IteratorCanvasSections
    {
        ParameterArea input_area, output_area;

        public IteratorCanvasSections(IteratorCanvas can)
        {
            this.input_area = new ParameterArea(can, ParameterArea.AREA_SIDE.IN);
            this.output_area = new ParameterArea(can, ParameterArea.AREA_SIDE.OUT);
        }

        public void addInput(ExternalParameter param)
        {
            this.input_area.addParameter(param);
        }

        public void addOutput(ExternalParameter param)
        {
            this.output_area.addParameter(param);
        }

        public void removeParameters()
        {
            this.input_area.removeParameters();
            this.output_area.removeParameters();
        }

        public void setParameters(IteratorDocument doc)
        {
            // Clearing comes before the null check, so a null document leaves both margins empty.
            this.removeParameters();
            if (doc == null) return;

            for (int i = 0; i < doc.Propagate.Count; i++) this.input_area.addParameter(doc.Propagate[i]);
            for (int i = 0; i < doc.Receive.Count; i++) this.output_area.addParameter(doc.Receive[i]);
        }

        public void render(IterCanvasRenderArgs args)
        {
            this.input_area.render(args);
            this.output_area.render(args);
        }

        public bool onMouseDown(IteratorCanvas c, MouseEventArgs args)
        {
            // The input side is tried first; a press counts only if an area contains it and
            // reports it handled, otherwise the canvas carries on with its document hit tests.
            if (this.input_area.inside(args.Location) && this.input_area.onMouseDown(c, args)) return true;
            if (this.output_area.inside(args.Location) && this.output_area.onMouseDown(c, args)) return true;
            return false;
        }

        public bool inside(System.Drawing.Point pt)
        {
            if (input_area.inside(pt)) return true;
            if (output_area.inside(pt)) return true;
            return false;
        }

        public void onResize(IteratorCanvas c)
        {
            this.input_area.onResize(c);
            this.output_area.onResize(c);
        }
    }
}
