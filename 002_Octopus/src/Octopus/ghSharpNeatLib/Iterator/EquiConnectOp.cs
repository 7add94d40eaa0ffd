/*
 * Tests whether two parameters are wired exactly to each other and to nothing else. Unlike the
 * logical operators, it does not evaluate its operands. It reads them as ParameterVar objects,
 * needs one output and one input, and checks the plug lists that the EvalContext reports for each
 * side.
 */
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Octopus.ghSharpNeatLib.Iterator
{
    namespace constraint
    {

        public class EquiConnectOp : BinaryOperator
        {

            public EquiConnectOp(ParameterVar p1, ParameterVar p2) : base(p1, p2)
            {

            }

            override public Expression evaluate(ConstraintContext ctx)
            {
                if (!(operand1 is ParameterVar))
                {
                    return null;
                }
                if (!(operand2 is ParameterVar))
                {
                    return null;
                }
                ParameterVar first = (ParameterVar)operand1;
                ParameterVar second = (ParameterVar)operand2;

                // Two outputs or two inputs cannot form such a link, so the result is null rather
                // than false.
                if (first.output == second.output)
                {
                    return null;
                }
                // After the swap, first has output true and second has output false, so argument
                // order does not matter.
                if (!first.output)
                {
                    ParameterVar tmp = first;
                    first = second;
                    second = tmp;
                }
                ExternalSourceData out1 = ctx.EvalContext.GetPropagate(first.paramId);
                ExternalSourceData in1 = ctx.EvalContext.GetReceiver(second.paramId);
                // For example, if the output also feeds a third parameter, its plug count is 2 and
                // the answer is false.
                if (out1.Plugs.Count != 1 || in1.Plugs.Count != 1)
                {
                    return new Constant(false);
                }
                // Each side's single plug must point back at the other parameter's id.
                if (out1.Plugs[0].Id != second.paramId || in1.Plugs[0].Id != first.paramId)
                {
                    return new Constant(false);
                }
                return new Constant(true);
            }
        }

    }
}
