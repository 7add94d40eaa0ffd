using System;

namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    /// <summary>
    /// Array creation; it is also a Statement, so it can stand alone in a statement list.
    /// </summary>
    public class NewArray : Statement, Expression, Typeable
    {
        protected Type array_type;
        protected Expression num_elements;

        public NewArray(Type array_type, Expression num_elements)
        {
            this.array_type = array_type;
            this.num_elements = num_elements;
        }

        public Type ArrayType
        {
            get
            {
                return array_type;
            }
            set
            {
                array_type = value;
            }
        }

        public Expression NumElements
        {
            get
            {
                return num_elements;
            }
            set
            {
                num_elements = value;
            }
        }

        public System.Type getResType()
        {
            return array_type;
        }

        public override string ToString()
        {
            // Uses the type's short Name, so namespaces do not appear in the output.
            return "new " + array_type.Name + "[" + num_elements.ToString() + "]";
        }
    }
}
