/*
 * Carries the EvaluationContext that ConnectOp reads receivers from; it starts null and must be
 * set before evaluation.
 */
namespace Octopus.Loop.constraint
{
    public class ConstraintContext
    {

        private EvaluationContext eval_ctx;

        public ConstraintContext()
        {
        }

        public EvaluationContext EvalContext
        {
            set { eval_ctx = value; }
            get { return eval_ctx; }
        }

    }
}
