using System.Windows;

namespace Octopus.Loop.Iterator.Gui
{
    /// <summary>
    /// Implements the canvas zoom and pan interactions
    /// </summary>
    public class CanvasZoomInteraction : Interaction
    {
        /// <summary>
        /// The constructor does nothing.
        /// </summary>
        public CanvasZoomInteraction()
        {
            
        }
    }
}
