/*
 * Draws Grasshopper document objects onto an outside Graphics surface by building an off-screen
 * GH_Canvas whose size and viewport copy an IteratorCanvas and its active camera. The Graphics is
 * placed into the canvas's private field by reflection. prepareRender builds this canvas.
 * renderObject and renderObjects build it lazily when none is held, map the iterator render
 * channel to a Grasshopper channel, and render the objects' attributes. finishRender drops the
 * canvas so that the next render builds it again from fresh arguments.
 */
using System;


using Grasshopper.Kernel;
using System.Windows.Forms;

using Grasshopper.GUI.Canvas;

using System.Drawing;

using Rhino;

using iterator.graph;

using System.Reflection;

namespace iterator.grasshopper_native
{
    public class GHRender
    {
         /// <summary>
         /// Reused across render calls until finishRender clears it.
         /// </summary>
         GH_Canvas dummy_canvas;

        GH_Canvas prepareGrasshopperRenderPipe(IteratorCanvas ic, Graphics g)
        {
            GH_Canvas dummyCanvas = new GH_Canvas();
            dummyCanvas.Width = ic.Width;
            dummyCanvas.Height = ic.Height;
            dummyCanvas.Viewport.Width = dummyCanvas.Width;
            dummyCanvas.Viewport.Height = dummyCanvas.Height;
            // The camera position is truncated to whole pixels, so 12.9 becomes 12.
            dummyCanvas.Viewport.Target = new Point((int)ic.getActiveCamera().position.X, (int)ic.getActiveCamera().position.Y);
            dummyCanvas.Viewport.Zoom = ic.getActiveCamera().zoom;
            // Runs after size, target and zoom are set so that the projection reflects them.
            dummyCanvas.Viewport.ComputeProjection();

            //private Graphics m_graphics at this time of coding GH
            dummyCanvas.GetType().GetField("m_graphics", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dummyCanvas, g);
            // Kept so callers can reach the surface through the Graphics property.
            graphics = g;

            return dummyCanvas;
        }

        Graphics graphics;
        public Graphics Graphics { get { return graphics; } }

        public void prepareRender(IterCanvasRenderArgs args)
        {
            dummy_canvas = prepareGrasshopperRenderPipe(args.canvas, args.g);
            if (dummy_canvas == null) throw new Exception("Error: dummy canvas could not be created.");
        }

        /// <summary>
        /// Only the canvas is released; the Graphics belongs to the caller.
        /// </summary>
        public void finishRender()
        {
            //do not dispose graphics context
            dummy_canvas = null; 
        }

        /// <summary>
        /// Expiring first forces PerformLayout to recompute the bounds instead of keeping the
        /// cached layout.
        /// </summary>
        public void relayoutObject(IGH_DocumentObject obj)
        {
            obj.Attributes.ExpireLayout();
            obj.Attributes.PerformLayout();
        }

        public void renderObject(IGH_DocumentObject obj, IterCanvasRenderArgs args)
        {
            // While a canvas is held, the size, camera and Graphics in these args are not applied;
            // only a previous finishRender makes this call rebuild from them.
            if (dummy_canvas == null) prepareRender(args);

            // Channels other than background, wires and objects draw nothing.
            GH_CanvasChannel ghc = GH_CanvasChannel.Background;
            if (args.channel == IteratorCanvas.Render_Channel.BACKGROUND)
                ghc = GH_CanvasChannel.Background;
            else if (args.channel == IteratorCanvas.Render_Channel.WIRES)
                ghc = GH_CanvasChannel.Wires;
            else if (args.channel == IteratorCanvas.Render_Channel.OBJECTS)
                ghc = GH_CanvasChannel.Objects;
            else
                return;

            obj.Attributes.RenderToCanvas(dummy_canvas, ghc);
        }

        public void renderObjects(IterNode[] nodes, IterCanvasRenderArgs args)
        {
            if (dummy_canvas == null) prepareRender(args);

            GH_CanvasChannel ghc = GH_CanvasChannel.Background;
            if (args.channel == IteratorCanvas.Render_Channel.BACKGROUND)
                ghc = GH_CanvasChannel.Background;
            else if (args.channel == IteratorCanvas.Render_Channel.WIRES)
                ghc = GH_CanvasChannel.Wires;
            else if (args.channel == IteratorCanvas.Render_Channel.OBJECTS)
                ghc = GH_CanvasChannel.Objects;
            else
            {
                RhinoApp.WriteLine("canvas channel [" + args.channel.ToString() + "] not supported.");
                return;
            }

            foreach (var n in nodes)
            {
                // Nodes are drawn in array order, so later nodes paint over earlier ones on the
                // same channel.
                n.GHObject.Attributes.RenderToCanvas(dummy_canvas, ghc);
            }
        }
    }
}
