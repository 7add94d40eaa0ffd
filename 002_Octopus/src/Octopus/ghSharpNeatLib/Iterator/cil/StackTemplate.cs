/*
 * Wraps a StackVariable as an Expression; its result type is whatever the wrapped variable
 * reports, so Variable must be non-null before getResType is called.
 */
using System;
using Octopus.ghSharpNeatLib.Iterator.cil.expr;

namespace Octopus.ghSharpNeatLib.Iterator.cil
{
    public class StackTemplate : Expression, Typeable
    {
        protected StackVariable variable;

        public StackTemplate(StackVariable variable)
        {
            this.variable = variable;
        }

        public StackVariable Variable { get { return this.variable; } set { this.variable = value; } }

        public Type getResType()
        {
            return this.variable.getResType();
        }
    }
}
