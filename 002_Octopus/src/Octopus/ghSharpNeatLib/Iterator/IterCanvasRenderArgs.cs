/*
 * Bundles what a layout needs to draw one layer: the canvas, the Grasshopper renderer (null
 * outside node drawing), the Graphics target and the render channel.
 */
using Octopus.ghSharpNeatLib.Iterator.grasshopper_native;

namespace Octopus.ghSharpNeatLib.Iterator
{
    public class IterCanvasRenderArgs
    {
        public GHRender ghr;
        public IteratorCanvas canvas;
        public System.Drawing.Graphics g;
        public IteratorCanvas.Render_Channel channel;

        public IterCanvasRenderArgs(IteratorCanvas c, GHRender ghr, System.Drawing.Graphics g, IteratorCanvas.Render_Channel ch)
        {
            this.canvas = c;
            this.ghr = ghr;
            this.g = g;
            this.channel = ch;
        }

    }
}
