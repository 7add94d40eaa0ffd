using System;

namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    /// <summary>
    /// Assignment is both a statement and an expression, so it can be nested inside other
    /// expressions.
    /// </summary>
    public class Assignment : Statement, Expression, Typeable
    {
        protected Assignable lhs;
        protected Expression rhs;

        public Assignment()
        {
        }

        public Assignment(Assignable lhs, Expression rhs)
        {
            this.lhs = lhs;
            this.rhs = rhs;
        }

        public Assignable LHS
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

        public Expression RHS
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

        public System.Type getResType()
        {
            // The type is taken from the target rather than from the assigned value.
            return lhs.getResType();
        }

        public override string ToString()
        {
            return lhs.ToString() + " = " + rhs.ToString();
        }
    }
}
