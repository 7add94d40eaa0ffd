using System;

namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    /// <summary>
    /// Field access; obj stays null for the static-field constructor.
    /// </summary>
    public class Field : Expression, Typeable, Assignable
    {
        protected Expression obj;
        protected System.Reflection.FieldInfo field;

        public Field(System.Reflection.FieldInfo field)
        {
            this.field = field;

        }

        public Field(Expression obj, System.Reflection.FieldInfo field)
        {
            this.obj = obj;
            this.field = field;
        }


        public System.Reflection.FieldInfo FieldInfo
        {
            get
            {
                return field;
            }
            set
            {
                field = value;
            }
        }

        public Expression Object
        {
            get
            {
                return obj;
            }
            set
            {
                obj = value;
            }
        }


        public System.Type getResType()
        {
            return field.FieldType;
        }

        public override string ToString()
        {
            // Prints only the field name, so the owning object or type is left out of the text.
            return field.Name;
        }
    }
}
