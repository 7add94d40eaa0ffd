/*
 * Gives the iterator namespace delegate signatures for timer ticks and for camera, canvas and
 * document changes. It also declares interfaces for layout-building objects, camera listeners,
 * typed nodes and constraint expressions.
 */
using System;
using System.Timers;

namespace iterator
{
    /// <summary>
    /// Takes System.Timers ElapsedEventArgs, so a method with this shape can also handle a
    /// System.Timers.Timer Elapsed event.
    /// </summary>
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

namespace iterator.Iterator.gui.canvas
{
    public interface CameraListener
    {
        void onCameraChanged(Camera cam);
    }
}

namespace iterator.cil.expr
{
    public interface Typeable
    {
        Type getResType();
    }
}

namespace iterator.constraint
{
    public interface Expression
    {
        Expression evaluate(ConstraintContext ctx);
    }
}
