namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    /// <summary>
    /// Named position in the statement list; the property name is spelled Identfier.
    /// </summary>
    public class Label : Statement
    {
        protected string identifier;

        public Label(string identifier)
        {
            this.identifier = identifier;
        }

        public string Identfier
        {
            get
            {
                return identifier;
            }
            set
            {
                identifier = value;
            }
        }
    }
}
