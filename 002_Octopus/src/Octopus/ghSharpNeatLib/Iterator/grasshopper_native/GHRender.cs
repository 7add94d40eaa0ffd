using System;
using Grasshopper.GUI.Canvas;
using System.Reflection;
using System.Drawing;
using Grasshopper.Kernel;

using Octopus.ghSharpNeatLib.Iterator.graph;


namespace Octopus.ghSharpNeatLib.Iterator.grasshopper_native
{
    // this class takes the information about what shall be rendered (metaphorically called 'args' below) and does it!
    // this is the nexus between iteratorCanvas and Grasshopper local canvas rendering, the functionality is all in grasshopper, apart from the prepareRender - phase
    public class GHRender
    {

        // the dummy canvas of grasshopper that we use to do the rendering
        GH_Canvas dummy_canvas;

        // the graphics instance is stored here
        Graphics graphics;



        // this method prepares the GH Canvas class for rendering on the singular thread
        // takes arguments from the wanted canvas and the graphics instance from the render thread
        // returns the resultant GH Canvas for use locally
        private GH_Canvas prepareGrasshopperRenderPipe(IteratorCanvas ic, Graphics g)
        {

            // prepares similarly to how it is in the rendering pipeline of grasshopper, so just mimiking that process here so we can render to that thread

            GH_Canvas theCanvas_dummy = new GH_Canvas();
            // The viewport copies the iterator canvas size, camera position and zoom so
            // Grasshopper's own drawing code lands in the iterator canvas view. ComputeProjection
            // must run after all of these are set, otherwise the projection is built from stale
            // values.
            theCanvas_dummy.Width = ic.Width;
            theCanvas_dummy.Height = ic.Height;

            theCanvas_dummy.Viewport.Width = theCanvas_dummy.Width;
            theCanvas_dummy.Viewport.Height = theCanvas_dummy.Height;
            // The camera position is truncated to whole pixels, so fractional camera offsets are
            // lost when rendering.
            theCanvas_dummy.Viewport.Target = new Point((int)ic.getActiveCamera().position.X, (int)ic.getActiveCamera().position.Y);
            theCanvas_dummy.Viewport.Zoom = ic.getActiveCamera().zoom;
            theCanvas_dummy.Viewport.ComputeProjection();

            // sets the graphics instance in the isntance of GH_Canvas (there is no accessor method for this one so I needed to use reflection for this!
            theCanvas_dummy.GetType().GetField("m_graphics", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(theCanvas_dummy, g);

            // The Graphics is also kept on this instance so callers can reach it through the
            // Graphics property during the same render session.
            graphics = g;

            return theCanvas_dummy;
        }


        /// <summary>
        /// This returns the Graphics of the last prepared session and is null before the first
        /// prepareRender.
        /// </summary>
        public Graphics Graphics {  get { return graphics; } }





        // prepares the dummy canvas for a render session
        public void prepareRender(IterCanvasRenderArgs args)
        {
            // A fresh dummy canvas is built for each session, so the size and camera follow the
            // args current at that moment.
            dummy_canvas = prepareGrasshopperRenderPipe(args.canvas, args.g);
            // Any failure here aborts the render call with an exception instead of drawing to a
            // half-built canvas.
            if (dummy_canvas == null) throw new Exception("Error: dummy canvas could not be created.");
        }

        //finishes off the current render session
        public void finishRender()
        {
            // Clearing the canvas makes the next render call rebuild it from its own args, so a
            // Graphics from an earlier paint is not reused.
            dummy_canvas = null;
        }




        //relayout the object (e.g. if text has changed)
        public void relayoutObject(IGH_DocumentObject obj)
        {
            // The layout is expired first so PerformLayout recomputes the bounds, for example
            // after a text change, instead of keeping the cached ones.
            obj.Attributes.ExpireLayout();
            obj.Attributes.PerformLayout();
        }
        //render any object (given arguments) with the gh canvas - given by arguments
        public void renderObject(IGH_DocumentObject obj, IterCanvasRenderArgs args)
        {

            // if there is no existing canvas yet, important for seperate runs, call prepareRender
            if (dummy_canvas == null)
            {
                // The canvas is built lazily from the args of the first object rendered in a
                // session.
                prepareRender(args);
            }


            // depending on the channels requested use the correct grasshopper method
            // these are the only channels currently supported, more can be added relatively easily by adding the appropriate switch cases here
            GH_CanvasChannel channel = GH_CanvasChannel.Background; ;

            // Only three iterator channels are mapped to Grasshopper channels. Any other value
            // returns without drawing anything.
            switch (args.channel)
            {
                case IteratorCanvas.Render_Channel.FIRST:
                    channel = GH_CanvasChannel.Background;
                    break;
                case IteratorCanvas.Render_Channel.WIRES:
                    channel = GH_CanvasChannel.Wires;
                    break;
                case IteratorCanvas.Render_Channel.OBJECTS:
                    channel = GH_CanvasChannel.Objects;
                    break;
                default:
                    return;
            }


            // The object draws itself through its attributes onto the dummy canvas, which writes
            // into the Graphics set by reflection.
            obj.Attributes.RenderToCanvas(dummy_canvas, channel);
        }

        //render a box of objects (given arguments) with the gh canvas - given by arguments
        public void renderObjects(IterNode[] nodes, IterCanvasRenderArgs args)
        {

            // if there is no existing canvas yet, important for seperate runs, call prepareRender
            if (dummy_canvas == null)
            {
                prepareRender(args);
            }

            // depending on the channels requested use the correct grasshopper method
            GH_CanvasChannel channel = GH_CanvasChannel.Background; ;

            switch (args.channel)
            {
                case IteratorCanvas.Render_Channel.FIRST:
                    channel = GH_CanvasChannel.Background;
                    break;
                case IteratorCanvas.Render_Channel.WIRES:
                    channel = GH_CanvasChannel.Wires;
                    break;
                case IteratorCanvas.Render_Channel.OBJECTS:
                    channel = GH_CanvasChannel.Objects;
                    break;
                default:

                    // Unlike renderObject, an unsupported channel is reported on the Rhino command
                    // line before returning.
                    Rhino.RhinoApp.WriteLine("canvas channel [" + args.channel.ToString() + "] not supported.");
                    return;
            }







            // Every node and its GHObject must be non-null, or this throws partway through the
            // batch with earlier nodes already drawn.
            for (int nc = 0; nc < nodes.Length; nc++)
            {
                nodes[nc].GHObject.Attributes.RenderToCanvas(dummy_canvas, channel);
            }



        }




    }
}
