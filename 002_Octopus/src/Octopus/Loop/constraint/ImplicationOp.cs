/*
 * Evaluates both operands and, when each gives a boolean Constant, returns their material
 * implication as a new Constant; a non-Constant or non-boolean result from either side yields
 * null.
 */
using Octopus.Loop;

namespace Octopus.Loop.constraint
{
    public class ImplicationOp : BinaryOperator
    {
        public ImplicationOp(Expression op1, Expression op2)
            : base(op1, op2)
        {
        }

        public override Expression evaluate(ConstraintContext ctx)
        {
            Expression lhs = this.operand1.evaluate(ctx);
            Expression rhs = this.operand2.evaluate(ctx);
            if (!(lhs is Constant) || !(rhs is Constant))
            {
                return null;
            }
            Constant lhsValue = (Constant)lhs;
            Constant rhsValue = (Constant)rhs;
            if (!lhsValue.isBoolean() || !rhsValue.isBoolean())
            {
                return null;
            }
            // Computed as not-lhs or rhs, so only true implying false gives false; a false left
            // side makes the result true whatever the right side is.
            return new Constant(!(bool)lhsValue.value || (bool)rhsValue.value);
        }
    }
}
