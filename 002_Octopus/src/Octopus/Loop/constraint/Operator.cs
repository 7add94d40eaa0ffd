/*
 * Defines operator expressions for constraints: each evaluate returns a Constant on success or
 * null when the operands do not fit. NotOp negates a boolean result. ConnectOp checks, through the
 * context's receivers, whether one parameter feeds another.
 */
namespace Octopus.Loop.constraint
{
    public abstract class Operator:Expression
    {
        protected Operator()
        {

        }

        public abstract Expression evaluate(ConstraintContext ctx);
    }

    public abstract class BinaryOperator : Operator
    {
        public Expression operand1;
        public Expression operand2;

        public BinaryOperator(Expression op1, Expression op2)
        {
            operand1 = op1;
            operand2 = op2;
        }
    }

    public abstract class UnaryOperator : Operator
    {
        public Expression operand;

        public UnaryOperator(Expression op)
        {
            operand = op;
        }
    }

    public class NotOp : UnaryOperator
    {
        public NotOp(Expression op):base(op)
        {}

        /// <summary>
        /// Evaluates the operand first; anything other than a Constant holding a bool yields null.
        /// </summary>
        public override Expression evaluate(ConstraintContext ctx)
        {
            Expression cond = operand.evaluate(ctx);
            if (!(cond is Constant))
            {
                return null;
            } 
            Constant bool_cond = (Constant)cond;
            if (!bool_cond.isBoolean())
            {
                return null;
            } 
            return new Constant(!(bool)bool_cond.value);
        }
    }

    public class ConnectOp : BinaryOperator
    {
        private bool exclusive;

        public ConnectOp(ParameterVar p1, ParameterVar p2, bool exclusive)
            : base(p1, p2)
        {
            this.exclusive = exclusive;
        }

        /// <summary>
        /// Operands are used as given, not evaluated. Exactly one must be an output: it is taken as
        /// the source, and the other id is looked up as a receiver. With exclusive set, a receiver
        /// with zero or several plugs gives false before the link is checked, so two plugs fail
        /// even if one comes from the source.
        /// </summary>
        public override Expression evaluate(ConstraintContext ctx)
        {
            if (!(operand1 is ParameterVar))
            {
                return null;
            }
            if (!(operand2 is ParameterVar))
            {
                return null;
            }
            ParameterVar par1 = (ParameterVar)operand1;
            ParameterVar par2 = (ParameterVar)operand2;

            // Two outputs or two inputs cannot form a link, so null is returned.
            if (par1.output == par2.output)
            {
                return null;
            }
            if (par1.output)
            {
                // par1 -> par2
                ExternalSourceData receiver = ctx.EvalContext.GetReceiver(par2.paramId);
                if (exclusive && receiver.Plugs.Count != 1)
                {
                    // only one plug
                    return new Constant(false);
                }
                // check if connected
                else if (receiver.isConnectedTo(par1.paramId))
                {
                    return new Constant(true);
                }
            }
            else
            {
                // par2 -> par1
                ExternalSourceData receiver = ctx.EvalContext.GetReceiver(par1.paramId);
                if (exclusive && receiver.Plugs.Count != 1)
                {
                    // only one plug
                    return new Constant(false);
                }
                // check if connected
                else if (receiver.isConnectedTo(par2.paramId))
                {
                    return new Constant(true);
                }
            }
            return new Constant(false);
        }

    }


}
