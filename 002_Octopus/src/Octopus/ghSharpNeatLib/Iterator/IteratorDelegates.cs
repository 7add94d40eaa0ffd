using System;
using System.Timers;

namespace Octopus.ghSharpNeatLib.Iterator
{
    /// <summary>
    /// These delegates are distinct types from the identically shaped ones in Octopus.Loop. A
    /// handler of one cannot be assigned to the other.
    /// </summary>
    public delegate void CMTimerElapsedEventHandler(object sender, ElapsedEventArgs e);
    public delegate void CameraChangedEventHandler(object sender, EventArgs e);
    public delegate void CanvasRenderHandler(object sender, EventArgs e);
    public delegate void DocumentChangedEventHandler(object sender, EventArgs e);

    /// <summary>
    /// Implementations must target this interface; implementing the Octopus.Loop version does not
    /// satisfy it.
    /// </summary>
    public interface IteratorObject
    {
        void createLayout();
        IteratorObjectLayout Layout { get; set; }
    }
}

namespace Octopus.ghSharpNeatLib.Iterator.Iterator.gui.canvas
{
    public interface CameraListener
    {
        void onCameraChanged(Camera cam);
    }
}

namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    public interface Typeable
    {
        Type getResType();
    }

    /// <summary>
    /// A node of a decompiled method body: its value has a result type.
    /// </summary>
    public interface Expression : Typeable
    {
    }

    /// <summary>
    /// An expression that can stand on the left side of an Assignment.
    /// </summary>
    public interface Assignable : Expression
    {
    }
}

namespace Octopus.ghSharpNeatLib.Iterator.constraint
{
    public interface Expression
    {
        Expression evaluate(ConstraintContext ctx);
    }
}
