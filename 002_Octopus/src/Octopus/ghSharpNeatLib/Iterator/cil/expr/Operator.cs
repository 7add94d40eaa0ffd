using System;

namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    /// <summary>
    /// Base for operator nodes; the enums list the operation kinds that subclasses store.
    /// </summary>
    public abstract class Operator : Expression, Typeable
    {
        public enum UnaryOperator
        {
            Plus,
            Minus,
            Not,
            BitwiseComplement,
            PreIncrement,
            PreDecrement,
            Address,
            Sizeof
        }

        public enum BinaryOperator
        {
            Multiply,
            Divide,
            Modulo,
            Addition,
            Subtraction,
            ShiftLeft,
            ShiftRight,
            Smaller,
            Greater,
            SmallerEq,
            GreaterEq,
            Is,
            As,
            Equal,
            NotEqual,
            LogicAnd,
            LogicOr,
            LogicXor,
            And,
            Or
        }

        /// <summary>
        /// Holds only Cond, the conditional ?: operation.
        /// </summary>
        public enum TenaryOperator
        {
            Cond
        }

        public abstract Type getResType();
    }
}
