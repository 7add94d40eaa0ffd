/*
 * Simulates the CIL evaluation stack while instructions are turned into expressions. Each push
 * wraps an expression in a new StackVariable with its own Assignment. The multi-value pop hands
 * back either the pushed expressions themselves or the stack variables holding them. Values pushed
 * in the current block are folded into the consumer and their assignments marked Unneeded; once a
 * value from another block is met, that value and every deeper one are used as variables.
 */
using System;
using System.Linq;
using Octopus.ghSharpNeatLib.Iterator.cil.expr;

namespace Octopus.ghSharpNeatLib.Iterator.cil
{
    public class CILStack
    {
        protected StackVariable[] stack;
        /// <summary>
        /// Counts assignments per stack slot, so successive pushes to the same depth get SlotAssign
        /// numbers 0, 1, 2, and so on.
        /// </summary>
        protected int[] stack_assignment_counter;

        protected int stack_ptr;
        /// <summary>
        /// Set by pop(num, block) to the index of the topmost slot still occupied after the pop, or
        /// -1 when the stack emptied.
        /// </summary>
        protected int aggregate_end;

        public CILStack(int capacity)
        {
            // Capacity is raised to at least 2 so the 1.5x growth in push always enlarges the
            // array; 1 * 1.5 would truncate back to 1.
            capacity = capacity < 2 ? 2 : capacity;
            stack = new StackVariable[capacity];
            stack_assignment_counter = new int[capacity];

            stack_ptr = 0;
            aggregate_end = -1;
        }

        public int StackSize { get { return stack_ptr; } }

        public StackVariable top()
        {
            if (stack_ptr <= 0)
            {
                // Returns null on an empty stack instead of throwing, unlike pop.
                return null;
            }
            return stack[stack_ptr - 1];
        }

        public StackVariable get(int index)
        {
            if (index < 0 || index >= stack_ptr)
            {
                return null;
            }
            return stack[index];
        }

        public Assignment push(Expression exp, int block)
        {
            if(stack_ptr == stack.Length)
            {
                // Grows both parallel arrays by half, e.g. 2 to 3 to 4 to 6, keeping each counter
                // aligned with its slot.
                int new_size = (int)(stack.Length * 1.5);
                StackVariable[] new_stack = new StackVariable[new_size];
                Array.Copy(stack, new_stack, stack.Length);
                stack = new_stack;

                int[] new_stack_assignment_counter = new int[new_size];
                Array.Copy(stack_assignment_counter, new_stack_assignment_counter, stack_assignment_counter.Length);
                stack_assignment_counter = new_stack_assignment_counter;
            }

            StackVariable sv = new StackVariable();
            sv.Index = stack_ptr;
            stack[stack_ptr++] = sv;
            // Post-increment: the first push into a slot gets SlotAssign 0 and the next push at
            // the same depth gets 1, even after pops in between.
            sv.SlotAssign = stack_assignment_counter[stack_ptr - 1]++;

            sv.Value = exp;
            sv.Block = block;

            Assignment assign = new Assignment(sv, exp);
            sv.Assign = assign;
            return assign;
        }

        public StackVariable pop()
        {
            if(stack_ptr <= 0)
            {
                throw new IndexOutOfRangeException("stack is empty");
            }

            StackVariable top = stack[--stack_ptr];
            stack[stack_ptr] = null;
            return top;
        }

        public Expression[] pop(int num, int block)
        {
            if(stack_ptr - num < 0)
            {
                throw new IndexOutOfRangeException("stack is empty");
            }

            Expression[] exprs = new Expression[num];
            bool aggregate = true;

            // Walks from the top down and fills exprs from the end, so exprs[0] is the deepest
            // operand, matching CIL operand order.
            for (int i = num - 1; i >= 0; i-- )
            {
                StackVariable sv = stack[--stack_ptr];
                stack[stack_ptr] = null;

                //aggregation not possible anymore, use stack variable
                if(!aggregate)
                {
                    exprs[i] = sv;
                    continue;
                }

                //it came from the current block: we can aggregate
                if(sv.Block == block)
                {
                    // The consumer absorbs the pushed expression directly, so the separate
                    // assignment to the stack variable is flagged as not needed.
                    sv.Assign.Unneeded = true;
                    exprs[i] = sv.Value;
                    continue;
                }

                //it came from an earlier block: stop aggregation
                aggregate = false;
                exprs[i] = sv;
            }

            aggregate_end = stack_ptr - 1;
            return exprs;
        }
    }
}
