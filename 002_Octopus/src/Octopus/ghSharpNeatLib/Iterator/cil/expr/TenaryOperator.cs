using System;

namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    /// <summary>
    /// Conditional expression, condition ? first : second.
    /// </summary>
    public class TenaryOperator : Operator
    {
        protected Expression condition;
        protected Expression first_expr;
        protected Expression second_expr;

        public TenaryOperator(Expression condition, Expression first, Expression second)
        {
            this.condition = condition;
            this.first_expr = first;
            this.second_expr = second;
        }
        public Expression Condition
        {
            get
            {
                return condition;
            }
            set
            {
                condition = value;
            }
        }

        public Expression First
        {
            get
            {
                return first_expr;
            }
            set
            {
                first_expr = value;
            }
        }

        public Expression Second
        {
            get
            {
                return second_expr;
            }
            set
            {
                second_expr = value;
            }
        }

        /// <summary>
        /// Result type is not tracked, even though both branches are stored.
        /// </summary>
        public override Type getResType()
        {
            return null;
        }

        public override string ToString()
        {
            return "(" + condition.ToString() + ") ? " + first_expr.ToString() + " : " + second_expr.ToString();
        }
    }
}
