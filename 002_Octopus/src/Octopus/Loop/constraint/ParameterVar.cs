/*
 * Names a parameter by id and side, with output true marking the source side for ConnectOp;
 * evaluating returns the instance itself.
 */
using System;

namespace Octopus.Loop.constraint
{
    public class ParameterVar:Expression
    {

        public bool output;
        public String paramId;

        public ParameterVar(bool output,String id)
        {
            this.output = output;
            this.paramId = id;
        }

        public Expression evaluate(ConstraintContext ctx)
        {
            return this;
        }
    }
}
