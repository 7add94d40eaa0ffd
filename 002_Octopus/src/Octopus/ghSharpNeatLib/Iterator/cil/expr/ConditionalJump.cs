namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    /// <summary>
    /// Jumps to the numeric target when the condition holds.
    /// </summary>
    public class ConditionalJump : Statement
    {
        protected int target;
        protected Expression condition;

        public ConditionalJump()
        {
        }

        public ConditionalJump(Expression condition, int target)
        {
            this.condition = condition;
            this.target = target;
        }

        public int Target
        {
            get
            {
                return target;
            }
            set
            {
                target = value;
            }
        }

        public Expression Condition
        {
            get
            {
                return condition;
            }
            set
            {
                condition = value;
            }
        }

        public override string ToString()
        {
            return "if (" + condition.ToString() + ") : " + target;
        }
    }
}
