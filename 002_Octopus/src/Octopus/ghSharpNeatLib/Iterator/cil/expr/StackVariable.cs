using System;

namespace Octopus.ghSharpNeatLib.Iterator.cil.expr
{
    /// <summary>
    /// Stack slot given a name. block and index locate it and slot_assign tells assignments apart;
    /// its type comes from the assigned value.
    /// </summary>
    public class StackVariable : Expression, Typeable, Assignable
    {
        protected bool proxy;
        protected int block;
        protected int index;
        protected int slot_assign;
        protected Expression value;
        protected bool unused;
        protected Assignment assignment;

        public StackVariable()
        {
        }

        public StackVariable(int block, int index, int slot_assign)
        {
            this.block = block;
            this.index = index;
            this.slot_assign = slot_assign;
        }

        public System.Type getResType()
        {
            // Throws while Value is unset, since the type is taken from that expression.
            return value.getResType();
        }

        public Assignment Assign
        {
            get
            {
                return assignment;
            }
            set
            {
                assignment = value;
            }
        }

        public int Block
        {
            get
            {
                return block;
            }
            set
            {
                block = value;
            }
        }

        public int Index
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

        public int SlotAssign
        {
            get
            {
                return slot_assign;
            }
            set
            {
                slot_assign = value;
            }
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

        public bool Unused
        {
            get
            {
                return unused;
            }
            set
            {
                unused = value;
            }
        }

        /// <summary>
        /// Only index and slot_assign appear in the name, so slots in different blocks with the
        /// same pair print the same.
        /// </summary>
        public override string ToString()
        {
            return "sv_" + index + "_" + slot_assign;
        }
    }
}
