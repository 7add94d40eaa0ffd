/*
 * Wraps a literal value as a constraint expression; evaluating returns the same instance, and
 * ToString defers to the value.
 */
using System;

namespace Octopus.Loop.constraint
{
    public class Constant:Expression
    {
        public Object value;

        public Constant(Object value)
        {
            this.value = value;
        }

        public bool isBoolean()
        {
            return value is bool;
        }

        public Expression evaluate(ConstraintContext ctx)
        {
            return this;
        }

        public override String ToString()
        {
            return value.ToString();
        }

    }
}
