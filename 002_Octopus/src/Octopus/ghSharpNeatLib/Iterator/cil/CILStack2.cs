/*
 * Simulates the evaluation stack like CILStack, but decides folding by stack position rather than
 * by block. Values above aggregation_end are folded into their consumer, while values at or below
 * it are used as stack variables. setupEntry pre-fills the bottom slots with variables that do not
 * come from push, and stopAggregation protects everything currently on the stack from later
 * folding.
 */
using System;
using Octopus.ghSharpNeatLib.Iterator.cil.expr;

namespace Octopus.ghSharpNeatLib.Iterator.cil
{
    public class CILStack2
    {
        protected StackVariable[] stack;
        protected int[] stack_assignment_counter;

        protected int stack_ptr;
        /// <summary>
        /// Index of the highest slot that must not be folded; -1 means every value on the stack may
        /// be folded.
        /// </summary>
        protected int aggregation_end;

        public CILStack2(int capacity)
        {
            capacity = capacity < 2 ? 2 : capacity;
            stack = new StackVariable[capacity];
            stack_assignment_counter = new int[capacity];

            stack_ptr = 0;
            aggregation_end = -1;
        }

        public int StackSize { get { return stack_ptr; } }

        public StackVariable top()
        {
            if (stack_ptr <= 0)
            {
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

        public void setupEntry(int num, int block)
        {
            for(int i = 0; i < num; i++)
            {
                // Each slot gets assignment number 0 here and its counter is set to 1, so the next
                // push into that slot gets SlotAssign 1. num must not exceed the array length,
                // because this loop does not grow the arrays.
                StackVariable sv = new StackVariable(block, i, 0);
                stack[i] = sv;
                stack_assignment_counter[i] = 1;
            }
            stack_ptr = num;
        }

        public void stopAggregation()
        {
            // Example: with three values on the stack this sets aggregation_end to 2 and protects
            // slots 0..2; values pushed after this call can still be folded.
            aggregation_end = stack_ptr - 1;
        }

        public Assignment push(Expression exp, int block)
        {
            if (stack_ptr == stack.Length)
            {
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
            sv.SlotAssign = stack_assignment_counter[stack_ptr - 1]++;

            sv.Value = exp;
            sv.Block = block;

            Assignment assign = new Assignment(sv, exp);
            sv.Assign = assign;
            return assign;
        }

        public StackVariable pop()
        {
            if (stack_ptr <= 0)
            {
                throw new IndexOutOfRangeException("stack is empty");
            }

            StackVariable top = stack[--stack_ptr];
            stack[stack_ptr] = null;
            return top;
        }

        /// <summary>
        /// Unlike CILStack.pop(num, block), folding here depends only on each slot's position
        /// relative to aggregation_end; exprs[0] is still the deepest operand.
        /// </summary>
        public Expression[] pop(int num)
        {
            if (stack_ptr - num < 0)
            {
                throw new IndexOutOfRangeException("stack is empty");
            }

            Expression[] exprs = new Expression[num];

            for (int i = num - 1; i >= 0; i--)
            {
                StackVariable sv = stack[--stack_ptr];
                stack[stack_ptr] = null;

                //current position still in aggregate
                if(stack_ptr > aggregation_end)
                {
                    // Without an Assign there is no separate assignment to drop, so the variable
                    // itself is used.
                    if(sv.Assign != null)
                    {
                        sv.Assign.Unneeded = true;
                        exprs[i] = sv.Value;
                    }
                    else
                    {
                        exprs[i] = sv;
                    }
                }
                //at the end of aggregate, reduce aggregation end
                else
                {
                    exprs[i] = sv;
					// Popping a protected slot lowers the boundary by one so it keeps pointing at
					// the topmost protected slot still on the stack; e.g. with the end at 2,
					// popping slot 2 leaves it at 1.
					aggregation_end--;
                }
            }
            return exprs;
        }
    }
}
