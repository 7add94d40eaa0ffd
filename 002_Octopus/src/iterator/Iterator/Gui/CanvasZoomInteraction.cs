/*
 * Declares an interaction subclass whose parameterless constructor adds no state or behavior.
 */
namespace iterator.Iterator.Gui
{
    public class CanvasZoomInteraction : Interaction
    {
        public CanvasZoomInteraction()
        {
        }
    }
}
