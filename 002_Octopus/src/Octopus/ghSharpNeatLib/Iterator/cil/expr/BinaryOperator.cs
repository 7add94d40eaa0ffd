using System;

namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    /// <summary>
    /// Two-operand operation, printed in infix form using the enum name, e.g. "a Addition b".
    /// </summary>
    public class BinaryOperator : Operator
    {
        protected Operator.BinaryOperator operation;
        protected Expression lhs;
        protected Expression rhs;

        public BinaryOperator(Expression lhs, Expression rhs, Operator.BinaryOperator operation)
        {
            this.lhs = lhs;
            this.rhs = rhs;
            this.operation = operation;
        }

        public Operator.BinaryOperator Operation
        {
            get
            {
                return operation;
            }
            set
            {
                operation = value;
            }
        }

        public Expression Lhs
        {
            get
            {
                return lhs;
            }
            set
            {
                lhs = value;
            }
        }

        public Expression Rhs
        {
            get
            {
                return rhs;
            }
            set
            {
                rhs = value;
            }
        }

        /// <summary>
        /// Result type is not tracked; this always returns null.
        /// </summary>
        public override Type getResType()
        {
            return null;
        }

        public override string ToString()
        {
            return lhs.ToString() + " " + operation.ToString() + " " + rhs.ToString();
        }
    }
}
