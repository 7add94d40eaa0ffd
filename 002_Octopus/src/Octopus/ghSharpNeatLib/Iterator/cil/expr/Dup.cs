using System;

namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    /// <summary>
    /// Duplicate of a stack value; it has the same type as the duplicated expression.
    /// </summary>
    public class Dup : Expression, Typeable
    {
        protected Expression value;

        public Dup(Expression value)
        {
            this.value = value;
        }

        public Expression Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        public System.Type getResType()
        {
            return value.getResType();
        }
    }
}
