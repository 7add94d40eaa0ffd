/*
 * A hidden Grasshopper canvas object that can open a TCP listening socket, with attributes that
 * draw it as a plain capsule and offer a right-click menu. The menu's Listen item calls listen on
 * the owner, which binds a socket on the local host and starts one asynchronous accept. The item
 * is enabled only while the owner is not yet listening.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel.Undo.Actions;
using GH_IO.Serialization;

using Octopus.ghSharpNeatLib.Iterator;

namespace Octopus.Loop
{
    /// <summary>
    /// Canvas object without parameters of its own; its attributes still report both an input and
    /// an output grip.
    /// </summary>
    public class IteratorReceiver_Component : GH_DocumentObject
    {
        protected GH_Solve _solver;
        protected IteratorDocument document;

        /// <summary>
        /// Set once listen has bound the socket and never reset, so later listen calls return at
        /// once.
        /// </summary>
        private bool listening = false;

        /// <summary>
        /// Hidden exposure keeps the object off the component toolbar.
        /// </summary>
        public override Grasshopper.Kernel.GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }

        public IteratorReceiver_Component()
          : base("Iterator Receiver", "IterRec", "Remote stuff", "Awesome", "test")
        {
        }

        public override void CreateAttributes()
        {
            m_attributes = new IteratorReceiver_Component_Attribute(this);
        }

        /// <summary>
        /// Fixed id that Grasshopper uses to recognise this object type when files are saved and
        /// loaded; changing it breaks existing files.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{6CF9F526-20DB-40B0-8AB9-094DA4544DDA}"); }
        }

        /// <summary>
        /// Resolves the local host, takes the first address reported, binds a stream socket on a
        /// fixed port and queues up to 10 pending connections before one asynchronous accept. The
        /// flag is set only after Bind succeeds, so a failed Bind lets listen be tried again.
        /// </summary>
        public void listen()
        {
            if (listening)
                return;

            var s_perm = new SocketPermission(System.Net.NetworkAccess.Accept,
                                              System.Net.TransportType.Tcp,
                                              "",
                                              System.Net.SocketPermission.AllPorts);

            IPHostEntry ipHostInfo = Dns.GetHostEntry("");
            IPAddress ipAddress = ipHostInfo.AddressList[0];
            IPEndPoint localEndPoint = new IPEndPoint(ipAddress, 4510);

            Socket listener = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            listener.Bind(localEndPoint);

            // Start listening
            listening = true;
            listener.Listen(10);

            AsyncCallback aCB = new AsyncCallback(this.AccpetCallback);
            listener.BeginAccept(aCB, (object)listener);
        }

        /// <summary>
        /// Completes the accept started in listen; the returned socket is not stored and no new
        /// accept is begun.
        /// </summary>
        void AccpetCallback(IAsyncResult ar)
        {
            Socket listener = (Socket)ar.AsyncState;

            listener.EndAccept(ar);
        }

        public bool Listening
        {
            get { return listening; }
        }

        public IteratorDocument Document
        {
            get { return document; }
        }
    }

    public class IteratorReceiver_Component_Attribute : GH_Attributes<IteratorReceiver_Component>
    {
        /// <summary>
        /// Built in PrepareForRender and drawn in Render, so PrepareForRender must run before the
        /// first Render.
        /// </summary>
        private GH_Capsule unit_box;

        public IteratorReceiver_Component_Attribute(IteratorReceiver_Component comp)
          : base(comp)
        {
        }

        protected override void Layout()
        {
            base.Layout();

            // Size is fixed at 100 by 60 canvas units from the pivot, replacing whatever
            // base.Layout computed.
            Bounds = new RectangleF(this.Pivot.X, this.Pivot.Y, 100, 60);
        }

        protected override void PrepareForRender(GH_Canvas canvas)
        {
            var owner = Owner;

            // Rebuilt on each render pass so the capsule follows Bounds after a move.
            unit_box = GH_Capsule.CreateCapsule(Bounds, GH_Palette.Normal, 5, 15);
        }

        protected override void Render(GH_Canvas iCanvas, Graphics graph, GH_CanvasChannel iChannel)
        {
            switch (iChannel)
            {
                case GH_CanvasChannel.Wires:
                    break;

                case GH_CanvasChannel.Objects:
                    unit_box.Render(graph, Selected, false, false);
                    break;
                case GH_CanvasChannel.Overlay:
                    break;
            }
        }

        /// <summary>
        /// Shows the menu at the given point on the active canvas; each call also adds another
        /// CanvasPostPaintObjects handler to that canvas.
        /// </summary>
        protected void showContextMenu(System.Drawing.Point pt)
        {
            ToolStripDropDownMenu menu = new ToolStripDropDownMenu();
            menu.ShowItemToolTips = true;
            menu.ShowImageMargin = true;

            menu.Closing += new ToolStripDropDownClosingEventHandler(menu_Closing);

            // Enabled only while not listening, matching the early return in listen.
            ToolStripMenuItem MenuItem_listen = GH_DocumentObject.Menu_AppendItem(menu, "Listen", menu_listen_button, !Owner.Listening);
            MenuItem_listen.ToolTipText = "Start listening";

            GH_DocumentObject.Menu_AppendSeparator(menu);

            menu.Show(Instances.ActiveCanvas, pt);

            Instances.ActiveCanvas.CanvasPostPaintObjects += new GH_Canvas.CanvasPostPaintObjectsEventHandler(ActiveCanvas_CanvasPostPaintObjects);
        }

        void ActiveCanvas_CanvasPostPaintObjects(GH_Canvas sender)
        {
        }

        protected void menu_listen_button(object sender, EventArgs args)
        {
            Owner.listen();
        }

        protected void menu_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            return base.RespondToMouseDoubleClick(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Right clicks open the menu and return Ignore so the canvas takes no further action;
            // other buttons keep the default behaviour.
            if (e.Button == MouseButtons.Right)
            {
                this.showContextMenu(e.ControlLocation);

                return GH_ObjectResponse.Ignore;
            }

            return base.RespondToMouseDown(sender, e);
        }

        /// <summary>
        /// Euclidean distance, e.g. (0,0) to (3,4) gives 5.
        /// </summary>
        private double distanceTo(System.Drawing.PointF p1, System.Drawing.PointF p2)
        {
            double dx = (double)p1.X - (double)p2.X;
            double dy = (double)p1.Y - (double)p2.Y;

            return Math.Sqrt(dx * dx + dy * dy);
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            return base.RespondToMouseMove(sender, e);
        }

        public override void SetupTooltip(System.Drawing.PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            e.Icon = Owner.Icon_24x24;
            e.Title = this.PathName;
            e.Text = Owner.Description;
            e.Description = Owner.InstanceDescription;
        }

        public override bool IsPickRegion(System.Drawing.PointF pt)
        {
            // The whole bounding box is pickable.
            return Bounds.Contains(pt);
        }

        public override bool HasInputGrip
        {
            get
            {
                return true;
            }
        }

        public override bool HasOutputGrip
        {
            get
            {
                return true;
            }
        }
    }
}
