/*
 * Wraps a stack variable as an expression whose result type is read from that variable on each
 * getResType call, so replacing Variable changes the type.
 */
using System;

namespace Octopus.Loop.cil
{
    public class StackTemplate : expr.Expression, expr.Typeable
    {

        protected expr.StackVariable variable;

        public StackTemplate(expr.StackVariable variable)
        {
            this.variable = variable;
        }

        public expr.StackVariable Variable
        {
            get { return variable; }
            set { variable = value; }
        }

    
        public Type getResType()
        {
            return variable.getResType();
        }
    }
}
