/*
 * Declares an empty class with only a no-argument constructor.
 */
using Octopus.Loop.cil.expr;

namespace Octopus.Loop.cil
{
    public class PhiNode
    {

        public PhiNode()
        {

        }


    }
}
