using System;
using System.Collections.Generic;

namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    /// <summary>
    /// Constructor call; the result type is the constructor's declaring type.
    /// </summary>
    public class NewObject : Statement, Expression, Typeable
    {
        protected System.Reflection.ConstructorInfo constructor;
        protected List<Expression> arguments;

        public NewObject(System.Reflection.ConstructorInfo constructor, List<Expression> arguments)
        {
            this.constructor = constructor;
            this.arguments = arguments;
        }

        public System.Reflection.ConstructorInfo Constructor
        {
            get
            {
                return constructor;
            }
            set
            {
                constructor = value;
            }
        }

        public List<Expression> Arguments
        {
            get
            {
                return arguments;
            }
            set
            {
                arguments = value;
            }
        }

        public System.Type getResType()
        {
            return constructor.DeclaringType;
        }

        public override string ToString()
        {
            string res = "new " + constructor.DeclaringType.Name + "(";

            // Arguments print as "new T( a, b)", with a space before the first one; an empty list
            // gives "new T()".
            if (arguments.Count > 0) res += " " + arguments[0].ToString();

            for (int i = 1; i < arguments.Count; ++i)
                res += ", " + arguments[i].ToString();

            res += ")";

            return res;
        }
    }
}
