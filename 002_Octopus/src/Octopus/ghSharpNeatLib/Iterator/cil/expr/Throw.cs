using System;

namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    /// <summary>
    /// Keeps only the exception type, not the thrown expression.
    /// </summary>
    public class Throw : Statement
    {
        protected System.Type exception_type;

        public Throw(Type exception_type)
        {
            this.exception_type = exception_type;
        }

        public Type ExceptionType
        {
            get
            {
                return exception_type;
            }
            set
            {
                exception_type = value;
            }
        }

        public override string ToString()
        {
            return "throw " + exception_type.ToString();
        }

    }
}
