/*
 * Combines two constraint expressions with logical AND: both operands are evaluated against the
 * same ConstraintContext, and a boolean Constant comes back only when both results are boolean
 * constants.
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

        public class AndOp : BinaryOperator
        {

            public AndOp(Expression op1, Expression op2) : base(op1, op2)
            {
            }

            override public Expression evaluate(ConstraintContext ctx)
            {
                // Both operands are evaluated before either is checked, so the second runs even
                // when the first is already false.
                Expression e1 = operand1.evaluate(ctx);
                Expression e2 = operand2.evaluate(ctx);
                // A null result from an operand also fails this test, so it yields null too.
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
                if (!c1.isBoolean() || !c2.isBoolean())
                {
                    return null;
                }
                return new Constant((bool)c1.value && (bool)c2.value);
            }


        }

    }
}
