/*
 * Declares delegate signatures for timer, camera, canvas and document events, and four small
 * interfaces: an object that builds a layout, a camera-change listener, a node that reports its
 * result type, and a constraint expression.
 */
using System;
using System.Timers;

namespace Octopus.Loop
{
    public delegate void CMTimerElapsedEventHandler(object sender, ElapsedEventArgs e);
    public delegate void CameraChangedEventHandler(object sender, EventArgs e);
    public delegate void CanvasRenderHandler(object sender, EventArgs e);
    public delegate void DocumentChangedEventHandler(object sender, EventArgs e);

    public interface IteratorObject
    {
        void createLayout();
        IteratorObjectLayout Layout { get; set; }
    }
}

namespace Octopus.Loop.Iterator.gui.canvas
{
    public interface CameraListener
    {
        void onCameraChanged(Camera cam);
    }
}

namespace Octopus.Loop.cil.expr
{
    public interface Typeable
    {
        Type getResType();
    }
}

namespace Octopus.Loop.constraint
{
    public interface Expression
    {
        /// <summary>
        /// Evaluation yields another Expression rather than a plain value, using the context the
        /// caller supplies.
        /// </summary>
        Expression evaluate(ConstraintContext ctx);
    }
}
