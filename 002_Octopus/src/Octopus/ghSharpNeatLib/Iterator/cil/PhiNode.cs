/*
 * Declares PhiNode, which holds no data and whose constructor does nothing.
 */
namespace Octopus.ghSharpNeatLib.Iterator.cil
{
    public class PhiNode
    {
        public PhiNode()
        {

        }
    }
}
