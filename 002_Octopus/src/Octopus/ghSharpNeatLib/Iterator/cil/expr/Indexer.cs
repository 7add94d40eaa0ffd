using System;

namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    /// <summary>
    /// Element access of the form obj[index]. Its result type is not tracked, so getResType always
    /// returns null.
    /// </summary>
    public class Indexer : Expression, Typeable, Assignable
    {
        protected Expression obj;
        protected Expression index;

        public Indexer()
        {
        }

        public Indexer(Expression obj, Expression index)
        {
            this.obj = obj;
            this.index = index;
        }

        public Expression Index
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
            return null;
        }

        public override string ToString()
        {
            // Throws if obj or index is null, which is the case after the parameterless
            // constructor.
            return obj.ToString() + "[" + index.ToString() + "]";
        }
    }
}
