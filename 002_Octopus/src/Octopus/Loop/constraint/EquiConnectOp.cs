/*
 * Checks whether two parameter variables are wired only to each other. It orders them so the
 * output parameter comes first, then looks up its propagate data and the input's receiver data in
 * the evaluation context. It returns a true Constant only when each side has exactly one plug,
 * pointing at the other's id.
 */
using Grasshopper.Kernel.Data;

namespace Octopus.Loop.constraint
{
    public class EquiConnectOp : BinaryOperator
    {
        public EquiConnectOp(ParameterVar p1, ParameterVar p2) : base(p1, p2) { }

        public override Expression evaluate(ConstraintContext ctx)
        {
            if (!(operand1 is ParameterVar) || !(operand2 is ParameterVar))
                return null;
            ParameterVar p1 = (ParameterVar)operand1;
            ParameterVar p2 = (ParameterVar)operand2;
            // Two outputs or two inputs give null; otherwise swap so p1 is the operand whose
            // output flag is true.
            if (p1.output == p2.output)
                return null;
            else if (!p1.output)
            {
                ParameterVar tmp = p1;
                p1 = p2;
                p2 = tmp;
            }
            ExternalSourceData os = ctx.EvalContext.GetPropagate(p1.paramId);
            ExternalSourceData ins = ctx.EvalContext.GetReceiver(p2.paramId);
            // Zero or several plugs on either side give false, so an output that also feeds a
            // second input fails even though this pair is connected.
            if (os.Plugs.Count != 1 || ins.Plugs.Count != 1)
                return new Constant(false);
            if (os.Plugs[0].Id != p2.paramId || ins.Plugs[0].Id != p1.paramId)
                return new Constant(false);
            return new Constant(true);
        }
    }
}
