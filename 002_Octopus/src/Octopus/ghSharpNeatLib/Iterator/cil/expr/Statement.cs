namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    public class Statement
    {
        protected bool unneeded = false;

        public Statement()
        {
        }

        public bool Unneeded
        {
            get
            {
                return unneeded;
            }
            set
            {
                this.unneeded = value;
            }
        }
    }
}
