/*
 * Base type for one input gesture on the iterator canvas: while the canvas holds an instance as
 * its active interaction, it forwards mouse, wheel, key and paint calls to it, and each handler
 * here does nothing.
 */
using System.Windows.Forms;

namespace Octopus.ghSharpNeatLib.Iterator
{
    public abstract class Interaction
    {
        public Interaction() { }

        public virtual void dispose() { }

        public virtual void onRender(IteratorCanvas c, System.Drawing.Graphics g) { }

        public virtual void onMouseDown(IteratorCanvas c, MouseEventArgs e) { }
        public virtual void onMouseUp(IteratorCanvas c, MouseEventArgs e) { }
        public virtual void onMouseMove(IteratorCanvas c, MouseEventArgs e) { }
        public virtual void onMouseWheel(IteratorCanvas c, MouseEventArgs e) { }
        public virtual void onKeyDown(IteratorCanvas c, KeyEventArgs e) { }
        public virtual void onKeyUp(IteratorCanvas c, KeyEventArgs e) { }

    }
}
