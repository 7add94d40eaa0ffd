using System;

namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    /// <summary>
    /// Object initialisation of obj to the given type; ToString prints only the type, not obj.
    /// </summary>
    public class InitObject : Statement, Expression, Typeable
    {
        protected Expression obj;
        protected Type type;

        public InitObject(Expression obj, Type type)
        {
            this.obj = obj;
            this.type = type;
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

        public Type Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public System.Type getResType()
        {
            return type;
        }

        public override string ToString()
        {
            return "new " + type.Name + "()";
        }
    }
}
