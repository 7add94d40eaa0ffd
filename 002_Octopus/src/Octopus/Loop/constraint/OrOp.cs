/*
 * Evaluates both operands against the constraint context and returns a boolean Constant with their
 * logical OR when both are boolean Constants, or null otherwise.
 */
using Octopus.Loop;

namespace Octopus.Loop.constraint
{
    public class OrOp : BinaryOperator
    {
        public OrOp(Expression op1, Expression op2)
            : base(op1, op2)
        {
        }

        public override Expression evaluate(ConstraintContext ctx)
        {
            // Both operands are evaluated before checking, so a true left side does not skip
            // evaluating the right.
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
            return new Constant((bool)lhsValue.value || (bool)rhsValue.value);
        }
    }
}
