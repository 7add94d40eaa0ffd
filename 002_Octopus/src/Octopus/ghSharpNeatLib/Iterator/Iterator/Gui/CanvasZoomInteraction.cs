/*
 * Declares an Interaction subtype whose constructor does nothing and that adds no members.
 */
using Octopus.ghSharpNeatLib.Iterator.graph;

using System.Windows.Forms;

namespace Octopus.ghSharpNeatLib.Iterator.Iterator.Gui
{
    public class CanvasZoomInteraction : Interaction
    {
        public CanvasZoomInteraction()
        {
            
        }
    }
}
