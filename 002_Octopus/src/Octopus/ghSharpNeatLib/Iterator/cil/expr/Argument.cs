using System;

namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    /// <summary>
    /// Method parameter; index 0 is printed as "this", so on instance methods the numbering
    /// includes the implicit receiver.
    /// </summary>
    public class Argument : Expression, Typeable, Assignable
    {
        protected int index;
        protected Type declared_type;

        public Argument(int index, Type type)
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
            if (index == 0) return "this";
            return "arg_" + index;
        }
    }
}
