namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    /// <summary>
    /// return_value stays null for a return without a value, and then nothing follows "return ".
    /// </summary>
    public class Return : Statement
    {
        public Expression return_value;

        public Return()
        {
            this.return_value = null;
        }

        public Return(Expression value)
        {
            this.return_value = value;
        }

        public Expression ReturnValue
        {
            get
            {
                return return_value;
            }
            set
            {
                this.return_value = value;
            }
        }

        public override string ToString()
        {
            string res = "return ";

            if (return_value != null) res += return_value.ToString();

            return res;
        }

    }
}
