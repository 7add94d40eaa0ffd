/*
 * Holds one public Rectangle field named bounds and no other logic.
 */
using System.Drawing;

namespace Octopus.Loop
{
    class EvaluationUnitLayout
    {
        public Rectangle bounds;
        public EvaluationUnitLayout() { }
    }
}
