using System;
using System.Collections.Generic;

namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    /// <summary>
    /// Method call; obj is the receiver and is only used when the method is not static.
    /// </summary>
    public class MethodCall : Statement, Expression, Typeable
    {
        protected Expression obj;
        protected System.Reflection.MethodBase method;
        protected List<Expression> arguments;

        /// <summary>
        /// Only this constructor creates an empty argument list; the other keeps whatever list it
        /// is given, including null.
        /// </summary>
        public MethodCall()
        {
            arguments = new List<Expression>();
        }

        public MethodCall(Expression obj, System.Reflection.MethodBase method, List<Expression> arguments)
        {
            this.obj = obj;
            this.method = method;
            this.arguments = arguments;
        }

        public System.Type getResType()
        {
            // Return type is not tracked; this always returns null.
            return null;
        }

        public System.Reflection.MethodBase Method
        {
            get
            {
                return method;
            }
            set
            {
                method = value;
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
        public override string ToString()
        {
            string res = "";

            // Instance calls print the receiver, static calls print the declaring type's full
            // name.
            if (!method.IsStatic) res += obj.ToString() + ".";
            else res = res + (method.DeclaringType) + ".";

            res = res + method.Name + "(";

            if (arguments.Count > 0) res += " " + arguments[0].ToString();

            for (int i = 1; i < arguments.Count; ++i)
                res += ", " + arguments[i].ToString();

            res += ")";

            return res;
        }
    }
}
