using System;

namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    /// <summary>
    /// Literal value node; strings are rendered in quotes and a null value as NULL.
    /// </summary>
    public class Constant : Expression, Typeable
    {
        protected object value;

        public Constant()
        {
        }

        public Constant(object value)
        {
            this.value = value;
        }


        public System.Type getResType()
        {
            // Throws on a null value, even though ToString handles null.
            return value.GetType();
        }

        public Object Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        public override string ToString()
        {
            if (value == null) return "NULL";
            else if (value is String) return "\"" + value.ToString() + "\"";
            else return value.ToString();
        }


    }
}
