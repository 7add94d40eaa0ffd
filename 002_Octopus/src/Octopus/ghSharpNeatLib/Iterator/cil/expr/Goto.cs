namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    /// <summary>
    /// Unconditional jump to a numeric target.
    /// </summary>
    public class Goto : Statement
    {
        protected int target;
        public Goto(int target)
        {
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

        public override string ToString()
        {
            return "jump " + target;
        }
    }
}
