using System;

namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    /// <summary>
    /// Local variable slot with its declared type, printed as loc_ followed by its index.
    /// </summary>
    public class Variable : Expression, Typeable, Assignable
    {
        protected int index;
        protected System.Type declared_type;

        public Variable(int index, System.Type type)
        {
            this.index = index;
            this.declared_type = type;
        }

        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
            }
        }

        public System.Type getResType()
        {
            return declared_type;
        }

        public override string ToString()
        {
            return "loc_" + index;
        }
    }
}
