using System;

namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    /// <summary>
    /// Conversion of value to cast_type; the result type is the target type, not the source type.
    /// </summary>
    public class Cast : Expression, Typeable
    {
        protected Expression value;
        protected System.Type cast_type;

        public Cast(Expression value, Type cast_type)
        {
            this.value = value;
            this.cast_type = cast_type;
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

        public Type CastType
        {
            get
            {
                return cast_type;
            }
            set
            {
                cast_type = value;
            }
        }

        public System.Type getResType()
        {
            return cast_type;
        }

        public override string ToString()
        {
            return "(" + cast_type.ToString() + ")" + value.ToString();
        }
    }
}
