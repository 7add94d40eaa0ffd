/*
 * Renders Grasshopper document objects onto any System.Drawing.Graphics by building an off-screen
 * GH_Canvas whose size and viewport copy an IteratorCanvas and its active camera. prepareRender
 * builds that canvas. renderObject and renderObjects build it on first use, then draw each
 * object's attributes on the Grasshopper channel that matches the requested render channel.
 * finishRender drops the canvas so the next render call rebuilds it from fresh args. GHRessources
 * hands out one shared GHRender, so the prepared canvas is state that all its callers share
 * between prepare and finish.
 */
using System;
using System.Linq;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Attributes;

using GalapagosComponents;
using Octopus.Loop.graph;
using Octopus.Loop.canvas;

namespace Octopus.Loop.grasshopper_native
{
    /// <summary>
    /// Holds one prepared dummy canvas at a time. Once it exists, later render calls reuse it and
    /// ignore the canvas and graphics in their args until finishRender clears it.
    /// </summary>
    public class GHRender
    {
        //
        //---------------------------------------
        //
        //                       GHRender ... for rendering GH components
        //                                             without loading setups into GH canvas
        //
        //
        private Grasshopper.GUI.Canvas.GH_Canvas dummy_canvas;

        /// <summary>
        /// Graphics object passed in by the last prepareRender call, exposed through the Graphics
        /// property.
        /// </summary>
        private System.Drawing.Graphics graphics;

        //
        //-------------- prepareGrasshopperRenderPipe  --  prepare a dummy grasshopper vis_canvas from iterator_canvas
        //
        private Grasshopper.GUI.Canvas.GH_Canvas prepareGrasshopperRenderPipe(IteratorCanvas ic, System.Drawing.Graphics g)
        {
            // A new canvas is built for every prepare call; nothing carries over from an earlier
            // one.
            Grasshopper.GUI.Canvas.GH_Canvas gh_canvas = new Grasshopper.GUI.Canvas.GH_Canvas();
            gh_canvas.Width = ic.Width;
            gh_canvas.Height = ic.Height;
            gh_canvas.Viewport.Width = gh_canvas.Width;
            gh_canvas.Viewport.Height = gh_canvas.Height;
            // The camera position is truncated toward zero by the int casts, so a position of
            // (12.7, -3.9) targets the point (12, -3).
            gh_canvas.Viewport.Target = new System.Drawing.Point((int)ic.getActiveCamera().position.X,
                                                    (int)ic.getActiveCamera().position.Y);
            gh_canvas.Viewport.Zoom = ic.getActiveCamera().zoom;
            // Runs only after width, height, target and zoom are all set, so the projection
            // reflects the values just copied from the camera.
            gh_canvas.Viewport.ComputeProjection();

            // Writes the non-public instance field m_graphics of GH_Canvas through reflection so
            // that the canvas draws with the caller's Graphics. If GetField finds no such field it
            // returns null and this call throws.
            gh_canvas.GetType().GetField("m_graphics", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(gh_canvas, g);

            graphics = g;

            return gh_canvas;
        }

        public System.Drawing.Graphics Graphics
        {
            get
            {
                return graphics;
            }
        }

        //
        //-------------- prepare  --  prepare renderer before another iteration
        //
        public void prepareRender(IterCanvasRenderArgs args)
        {
            // Replaces any canvas built earlier with one sized and placed from args.canvas and
            // drawing into args.g.
            this.dummy_canvas = prepareGrasshopperRenderPipe(args.canvas, args.g);

            if (this.dummy_canvas == null)
                throw new Exception("Error: dummy canvas could not be created.");
        }

        //
        //-------------- finishRender  --  call after iteration is finished, so that memory can be deallocated properly
        //
        public void finishRender()
        {
            // Only clears the reference; the next renderObject or renderObjects call rebuilds the
            // canvas through prepareRender.
            this.dummy_canvas = null;
        }

        //
        //-------------- relayoutObject
        //
        public void relayoutObject(IGH_DocumentObject obj)
        {
            // Marks the layout stale first so that PerformLayout recomputes it instead of keeping
            // the cached bounds.
            obj.Attributes.ExpireLayout();
            obj.Attributes.PerformLayout();
        }


        //
        //-------------- renderObject  --  render a single objects
        //
        public void renderObject(IGH_DocumentObject obj, IterCanvasRenderArgs args)
        {
            // Builds the canvas lazily on the first call after construction or after finishRender.
            if (this.dummy_canvas == null)
                prepareRender(args);

            Grasshopper.GUI.Canvas.GH_CanvasChannel chan;

            // BACKGROUND maps to the Groups channel, WIRES to Wires and OBJECTS to Objects; any
            // other channel returns without drawing or logging.
            if (args.channel == IteratorCanvas.Render_Channel.BACKGROUND)
            {
                chan = Grasshopper.GUI.Canvas.GH_CanvasChannel.Groups;
            }
            else if (args.channel == IteratorCanvas.Render_Channel.WIRES)
            {
                chan = Grasshopper.GUI.Canvas.GH_CanvasChannel.Wires;
            }
            else if (args.channel == IteratorCanvas.Render_Channel.OBJECTS)
            {
                chan = Grasshopper.GUI.Canvas.GH_CanvasChannel.Objects;
            }
            else
            {
                return;
            }

            obj.Attributes.RenderToCanvas(this.dummy_canvas, chan);
        }


        //
        //-------------- renderObjects  --  render objects in canvas, all (including hidden and other parameters and connections) will be rendered
        //
        public void renderObjects(IterNode[] nodes, IterCanvasRenderArgs args)
        {
            if (this.dummy_canvas == null)
                prepareRender(args);

            Grasshopper.GUI.Canvas.GH_CanvasChannel chan;

            if (args.channel == IteratorCanvas.Render_Channel.BACKGROUND)
            {
                chan = Grasshopper.GUI.Canvas.GH_CanvasChannel.Groups;
            }
            else if (args.channel == IteratorCanvas.Render_Channel.WIRES)
            {
                chan = Grasshopper.GUI.Canvas.GH_CanvasChannel.Wires;
            }
            else if (args.channel == IteratorCanvas.Render_Channel.OBJECTS)
            {
                chan = Grasshopper.GUI.Canvas.GH_CanvasChannel.Objects;
            }
            else
            {
                // Unlike renderObject, an unsupported channel is reported on the Rhino command
                // line before returning.
                Rhino.RhinoApp.WriteLine("canvas channel [" + args.channel.ToString() + "] not supported.");
                return;
            }

            // Draws every node's Grasshopper object in array order on the same channel; an empty
            // array draws nothing.
            for (int i = 0; i < nodes.Length; i++)
            {
                IGH_DocumentObject obj = nodes[i].GHObject;
                obj.Attributes.RenderToCanvas(this.dummy_canvas, chan);
            }
        }
    }




    /// <summary>
    /// Lazily creates a single GHRender on the first getRenderer call and returns that same
    /// instance on every later call.
    /// </summary>
    public class GHRessources
    {
        //
        //---------------------------------------
        //
        //                       GHRessources ... holds the shared renderer
        //
        //

        private static GHRender sing_renderer = null;



        //
        //-------------- getRenderer
        //
        public static GHRender getRenderer()
        {
            if (sing_renderer == null)
            {
                sing_renderer = new GHRender();
            }

            return sing_renderer;
        }
    }




}
