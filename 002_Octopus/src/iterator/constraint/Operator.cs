/*
 * Binary operators for a constraint expression tree, each reducing two operands to a boolean
 * Constant under a ConstraintContext. The logical operators evaluate both operands first and
 * return null unless both results are boolean Constants, so null marks an expression that could
 * not be decided. EquiConnectOp does not evaluate its operands. It checks whether two parameters
 * of opposite direction are wired exclusively to each other through the context's EvalContext.
 */
namespace iterator.constraint
{
    public class AndOp : BinaryOperator
    {
        public AndOp(Expression op1, Expression op2) 
            : base(op1, op2)
        {
        }

        public override Expression evaluate(ConstraintContext ctx)
        {
            // Both operands are always evaluated, even when the first already decides the result,
            // so any work done inside operand evaluation happens for both.
            Expression e1 = this.operand1.evaluate(ctx);
            Expression e2 = this.operand2.evaluate(ctx);

            if (!(e1 is Constant)) return null;
            if (!(e2 is Constant)) return null;

            Constant c1 = e1 as Constant;
            Constant c2 = e2 as Constant;

            if (!c1.isBoolean() || !c2.isBoolean()) return null;

            return new Constant((bool)c1.value && (bool)c2.value);
        }   
    }

    public class OrOp : BinaryOperator
    {
        public OrOp(Expression op1, Expression op2)
            : base(op1, op2)
        {
        }

        public override Expression evaluate(ConstraintContext ctx)
        {
            Expression e1 = this.operand1.evaluate(ctx);
            Expression e2 = this.operand2.evaluate(ctx);

            if (!(e1 is Constant)) return null;
            if (!(e2 is Constant)) return null;

            Constant c1 = e1 as Constant;
            Constant c2 = e2 as Constant;

            if (!c1.isBoolean() || !c2.isBoolean()) return null;

            return new Constant((bool)c1.value || (bool)c2.value);
        }   

    }

    public class ImplicationOp : BinaryOperator
    {
        public ImplicationOp(Expression op1, Expression op2)
            : base(op1, op2)
        {
        }

        public override Expression evaluate(ConstraintContext ctx)
        {
            Expression e1 = this.operand1.evaluate(ctx);
            Expression e2 = this.operand2.evaluate(ctx);

            if (!(e1 is Constant)) return null;
            if (!(e2 is Constant)) return null;

            Constant c1 = e1 as Constant;
            Constant c2 = e2 as Constant;

            if (!c1.isBoolean() || !c2.isBoolean()) return null;

            // Material implication: true→false gives false, and false→anything gives true.
            return new Constant(!(bool)c1.value || (bool)c2.value);
        }   
    }

    public class EquiConnectOp : BinaryOperator
    {
        public EquiConnectOp(ParameterVar p1, ParameterVar p2)
            : base(p1, p2)
        {
        }

        public override Expression evaluate(ConstraintContext ctx)
        {
            if (!(this.operand1 is ParameterVar)) return null;
            if (!(this.operand2 is ParameterVar)) return null;

            ParameterVar param1 = this.operand1 as ParameterVar;
            ParameterVar param2 = this.operand2 as ParameterVar;

            // Two inputs or two outputs cannot be connected, so the result is undecided (null)
            // rather than false.
            if (param1.output == param2.output) return null;

            // After the swap, param1 is always the non-output parameter and param2 the output one,
            // so the lookups below need not depend on argument order.
            if (param1.output)
            {
                ParameterVar p = param1;
                param1 = param2;
                param2 = p;
            }

            ExternalSourceData plugGroup1 = ctx.EvalContext.GetPropagate(param1.paramId);
            ExternalSourceData plugGroup2 = ctx.EvalContext.GetReceiver(param2.paramId);

            // A group with zero plugs or several plugs fails here, so only a one-to-one link can
            // yield true.
            if (plugGroup1.Plugs.Count != 1 || plugGroup2.Plugs.Count != 1)
                return new Constant(false);

            // Each side's single plug must name the other parameter; a link to any third parameter
            // gives false.
            if (plugGroup1.Plugs[0].Id != param2.paramId || 
                plugGroup2.Plugs[0].Id != param1.paramId)
                return new Constant(false);

            return new Constant(true);
        }
    }

}
