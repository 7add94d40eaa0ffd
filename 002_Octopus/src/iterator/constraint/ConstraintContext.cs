/*
 * Carries the evaluation context that ConnectOp uses to look up receivers and propagates.
 */
namespace iterator.constraint
{
    public class ConstraintContext
    {
        EvaluationContext eval_ctx = null;
        public ConstraintContext() { }

        public EvaluationContext EvalContext { get { return eval_ctx; } set { eval_ctx = value; } }
    }
}
