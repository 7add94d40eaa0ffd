using System;

namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    /// <summary>
    /// Boxing of a value into box_type, which is reported as the result type.
    /// </summary>
    public class Box : Expression, Typeable
    {
        protected Expression value;
        protected Type box_type;

        public Box(Expression value, Type box_type)
        {
            this.value = value;
            this.box_type = box_type;
        }

        public Expression Value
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

        public Type BoxType
        {
            get
            {
                return box_type;
            }
            set
            {
                box_type = value;
            }
        }

        public System.Type getResType()
        {
            return box_type;
        }

        public override string ToString()
        {
            return "box(" + box_type.ToString() + ", " + value.ToString() + ")";
        }
    }
}
