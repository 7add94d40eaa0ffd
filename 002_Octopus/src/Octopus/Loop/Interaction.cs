/*
 * Abstract base for canvas interactions. Every input and render hook is a virtual no-op that
 * receives the canvas, so a subclass overrides only the events it handles and ignores the rest;
 * dispose is likewise empty unless overridden.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Octopus.Loop
{
    // An interaction defines what happens when the user does something

    public abstract class Interaction
    {
        public Interaction()
        {
        }


        public virtual void dispose()
        {
        }

        /// <summary>
        /// Lets an interaction draw its own transient feedback, such as the wires and selection box
        /// drawn by the subclasses.
        /// </summary>
        public virtual void onRender(IteratorCanvas c, Graphics g)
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
