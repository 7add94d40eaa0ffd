using System;

namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    /// <summary>
    /// Single-operand operation, printed as the enum name followed by the operand, e.g. "Minus x".
    /// </summary>
    public class UnaryOperator : Operator
    {
        protected Operator.UnaryOperator operation;
        protected Expression operand;

        public UnaryOperator(Expression operand, Operator.UnaryOperator operation)
        {
            this.operand = operand;
            this.operation = operation;
        }

        public Operator.UnaryOperator Operation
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

        public Expression Operand
        {
            get
            {
                return operand;
            }
            set
            {
                operand = value;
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
            return operation.ToString() + " " + operand.ToString();
        }
    }
}
