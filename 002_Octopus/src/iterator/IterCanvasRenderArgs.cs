/*
 * Bundles what a render call hands to each drawable: the canvas, a GHRender, the GDI+ Graphics to
 * draw on, and the render channel being drawn.
 */
using System.Drawing;

using iterator.grasshopper_native;

namespace iterator
{
    public class IterCanvasRenderArgs
    {
        public GHRender ghr;
        public IteratorCanvas canvas;
        public Graphics g;
        public IteratorCanvas.Render_Channel channel;

        public IterCanvasRenderArgs(IteratorCanvas c, GHRender ghr, Graphics g, IteratorCanvas.Render_Channel ch)
        {
            this.canvas = c;
            this.ghr = ghr;
            this.g = g;
            this.channel = ch;
        }
    }
}
