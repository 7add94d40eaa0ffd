/*
 * Combines two constraint expressions with logical OR, evaluating both against the same context
 * and returning a boolean Constant only when both results are boolean constants, else null.
 */
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Octopus.ghSharpNeatLib.Iterator
{
    namespace constraint
    {

        public class OrOp : BinaryOperator
        {

            public OrOp(Expression op1, Expression op2) : base(op1, op2)
            {
            }

            override public Expression evaluate(ConstraintContext ctx)
            {
                // Both operands are evaluated up front, so the second is evaluated even when the
                // first is already true.
                Expression e1 = operand1.evaluate(ctx);
                Expression e2 = operand2.evaluate(ctx);
                if (!(e1 is Constant))
                {
                    return null;
                }
                if (!(e2 is Constant))
                {
                    return null;
                }
                Constant c1 = (Constant)e1;
                Constant c2 = (Constant)e2;
                // A non-boolean constant on either side gives null, not false.
                if (!c1.isBoolean() || !c2.isBoolean())
                {
                    return null;
                }
                return new Constant((bool)c1.value || (bool)c2.value);
            }

        }

    }
}
