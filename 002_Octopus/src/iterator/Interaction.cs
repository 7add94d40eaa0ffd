/*
 * Base for modal canvas gestures: while one is active, the canvas routes mouse, wheel, key and
 * paint calls to it instead of its own handling. Every hook here does nothing, so a subclass
 * overrides only the events it uses.
 */
#region

using System.Windows.Forms;

#endregion

namespace iterator
{
    public abstract class Interaction
    {
        public virtual void dispose()
        {
        }

        public virtual void onRender(IteratorCanvas c, System.Drawing.Graphics g)
        {
        }

        public virtual void onMouseDown(IteratorCanvas c, MouseEventArgs e)
        {
        }

        public virtual void onMouseUp(IteratorCanvas c, MouseEventArgs e)
        {
        }

        public virtual void onMouseMove(IteratorCanvas c, MouseEventArgs e)
        {
        }

        public virtual void onMouseWheel(IteratorCanvas c, MouseEventArgs e)
        {
        }

        public virtual void onKeyDown(IteratorCanvas c, KeyEventArgs e)
        {
        }

        public virtual void onKeyUp(IteratorCanvas c, KeyEventArgs e)
        {
        }
    }
}
