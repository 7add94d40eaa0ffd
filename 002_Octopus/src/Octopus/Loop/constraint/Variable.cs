/*
 * Pairs a name with a value as a constraint expression; evaluating returns the instance itself
 * without consulting the context.
 */
using System;

namespace Octopus.Loop.constraint
{
    public class Variable:Expression
    {
        public Object value;
        public String name;

        public Variable(String name,Object value)
        {
            this.name = name;
            this.value = value;
        }

        public Expression evaluate(ConstraintContext ctx)
        {
            return this;
        }
    }
}
