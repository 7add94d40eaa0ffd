/*
 * Turns the CIL of one method into three-address-style statements, block by block, and writes the
 * result to the Rhino command line. doit first calls verifyStack, which walks the basic blocks
 * breadth-first from block 0 and works out the stack height on entry to and exit from each block,
 * using getInstructionStackChanges for the pop and push count of every instruction. doit then
 * fills the shared arguments and variables tables and gives each block a fresh CILStack2 seeded
 * with that block's entry height. Next it feeds the block's instructions in order to
 * processInstruction, which pops operand expressions, builds expression nodes, pushes results and
 * records statements through addStatement. The method, variables and arguments fields are set only
 * by doit, so processInstruction, store_loc, load_loc and load_arg depend on doit having run first
 * for the same MethodData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ILDecompile;
using iterator.cil.expr;
using System.Reflection.Emit;

namespace iterator.cil
{
    public class Aggregator
    {
        /// <summary>
        /// The method being translated, set at the start of doit; the Ret branch of
        /// processInstruction reads its ReturnType to decide whether a value must be popped.
        /// </summary>
        protected MethodData method;

        /// <summary>
        /// Local variables keyed by LocalIndex, which matches the operand numbering of ldloc and
        /// stloc; rebuilt on every doit call and read by store_loc and load_loc.
        /// </summary>
        Dictionary<int, Variable> variables;
        /// <summary>
        /// Method arguments keyed by CIL argument slot: for an instance method slot 0 holds the
        /// declaring type and the declared parameters start at slot 1, so keys line up with ldarg
        /// and starg operands.
        /// </summary>
        Dictionary<int, Argument> arguments;

        /// <summary>
        /// Diagnostic helper: it reflects over every public static field of OpCodes and prints each
        /// opcode whose pop or push count is variable, which are the cases that
        /// getInstructionStackChanges must handle case by case.
        /// </summary>
        public static void getStackBehavoir()
        {
            foreach (FieldInfo fi in typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                // The filter keeps only fields whose type is OpCode before the cast below.
                if (fi.FieldType.Equals(typeof(OpCode)))
                {
                    // GetValue takes null because the fields are static.
                    OpCode opc = (OpCode)fi.GetValue(null);
                    if (opc.StackBehaviourPop == StackBehaviour.Varpop)
                        Rhino.RhinoApp.WriteLine("VARPOP:" + opc.ToString());
                    if (opc.StackBehaviourPush == StackBehaviour.Varpush)
                        Rhino.RhinoApp.WriteLine("VARPUSH:" + opc.ToString());
                }
            }
        }

        /// <summary>
        /// Maps an instruction's StackBehaviour values to how many stack slots it pops and pushes.
        /// Fixed behaviours come from the switch tables, and variable ones are worked out from the
        /// operand. For example, callvirt on an instance method with two parameters and a non-void
        /// result gives pop 3 (two arguments plus the target) and push 1. verifyStack relies on
        /// these counts to derive block heights.
        /// </summary>
        public void getInstructionStackChanges(ILInstruction instr, Type method_return_type, out int stack_pop, out int stack_push)
        {
            // Both outputs start at zero, so any behaviour not listed below, such as Pop0 or
            // Push0, reports no stack change.
            stack_pop = 0;
            stack_push = 0;

            // Both switches below read from this one OpCode, while the variable cases compare
            // instr.Code directly to tell the opcodes apart.
            OpCode opc = instr.Code;

            /* POP */
            switch (opc.StackBehaviourPop)
            {
                // Behaviours that remove exactly one value, whatever its kind.
                case StackBehaviour.Pop1:
                case StackBehaviour.Popi:
                case StackBehaviour.Popref:
                    stack_pop = 1;
                    break;

                // Behaviours that remove two values; the suffixes only name the operand kinds, and
                // all of them count as 2.
                case StackBehaviour.Pop1_pop1:
                case StackBehaviour.Popi_pop1:
                case StackBehaviour.Popi_popi:
                case StackBehaviour.Popi_popi8:
                case StackBehaviour.Popi_popr4:
                case StackBehaviour.Popi_popr8:
                case StackBehaviour.Popref_pop1:
                case StackBehaviour.Popref_popi:
                    stack_pop = 2;
                    break;

                // Behaviours that remove three values, such as the array-store and block-operation
                // forms.
                case StackBehaviour.Popi_popi_popi:
                case StackBehaviour.Popref_popi_popi:
                case StackBehaviour.Popref_popi_popi8:
                case StackBehaviour.Popref_popi_popr4:
                case StackBehaviour.Popref_popi_popr8:
                case StackBehaviour.Popref_popi_popref:
                case StackBehaviour.Popref_popi_pop1:
                    stack_pop = 3;
                    break;

                // Variable pops depend on the operand, so each opcode that can report Varpop is
                // handled on its own.
                case StackBehaviour.Varpop:
                    if (instr.Code == OpCodes.Call || instr.Code == OpCodes.Callvirt)
                    {
                        // The cast requires Operand to hold a MethodBase for call and callvirt;
                        // anything else throws InvalidCastException here.
                        MethodBase mb = (MethodBase)instr.Operand;
                        stack_pop += mb.GetParameters().Length;
                        // Instance methods also consume the object reference under the arguments.
                        // For example, a static call with two parameters pops 2, while an instance
                        // call with two parameters pops 3.
                        if (!mb.IsStatic)
                            stack_pop += 1;
                    }
                    else if (instr.Code == OpCodes.Calli)
                    {
                        // For calli only a message is printed and the pop count stays 0.
                        Rhino.RhinoApp.WriteLine("@@ TODO: CALLI POP");
                    }
                    else if (instr.Code == OpCodes.Newobj)
                    {
                        // newobj pops only the constructor arguments, because the object is
                        // created by the instruction rather than taken from the stack; for
                        // example, a two-parameter constructor pops 2.
                        ConstructorInfo ci = (ConstructorInfo)instr.Operand;
                        stack_pop += ci.GetParameters().Length;
                    }
                    else if (instr.Code == OpCodes.Ret)
                    {
                        /* this case is in the VARPOP list even though a ret instruction cannot pop a value itself */
                        if (!method_return_type.Equals(typeof(void)))
                            stack_pop += 1;
                    }
                    else
                    {
                        // Any other Varpop opcode is reported and counted as popping nothing.
                        Rhino.RhinoApp.WriteLine("uncovered VARPOP instruction:" + instr.GetCode());
                    }
                    // Control then goes on to the push switch, so a variable pop can still be
                    // paired with a fixed or variable push.
                    break;
            }


            /* PUSH */
            switch (opc.StackBehaviourPush)
            {
                // Behaviours that leave exactly one value of any kind.
                case StackBehaviour.Push1:
                case StackBehaviour.Pushi:
                case StackBehaviour.Pushi8:
                case StackBehaviour.Pushr4:
                case StackBehaviour.Pushr8:
                case StackBehaviour.Pushref:
                    stack_push = 1;
                    break;

                // Push1_push1 leaves two values; for dup (Pop1 with Push1_push1) the net change
                // works out to +1.
                case StackBehaviour.Push1_push1:
                    stack_push = 2;
                    break;

                // Variable pushes, again resolved from the operand.
                case StackBehaviour.Varpush:
                    if (instr.Code == OpCodes.Call || instr.Code == OpCodes.Callvirt)
                    {
                        MethodBase mb = (MethodBase)instr.Operand;
                        // Only a MethodInfo has a ReturnType; a constructor reached by call takes
                        // the else branch.
                        if (mb is MethodInfo)
                        {
                            MethodInfo m = (MethodInfo)mb;
                            // Void methods push nothing, and any other return type pushes one
                            // value.
                            if (!m.ReturnType.Equals(typeof(void)))
                                stack_push = 1;
                        }
                        else
                        {
                            // For a non-MethodInfo callee the message is printed and the method
                            // returns early, so stack_pop keeps its computed value and stack_push
                            // stays 0.
                            Rhino.RhinoApp.WriteLine("uncovered method push:" + mb.GetType());
                            return;
                        }
                    }
                    else if (instr.Code == OpCodes.Calli)
                    {
                        // For calli only a message is printed and the push count stays 0.
                        Rhino.RhinoApp.WriteLine("@@ TODO: CALLI PUSH");
                    }
                    else
                    {
                        // Any other Varpush opcode is reported and counted as pushing nothing.
                        Rhino.RhinoApp.WriteLine("uncovered VARPUSH instruction:" + instr.GetCode());
                    }
                    break;
            }
        }

        /// <summary>
        /// Computes, for every basic block, the stack height on entry and on exit by walking the
        /// control-flow graph breadth-first from block 0. A block's net change is summed from its
        /// instructions, its entry height comes from predecessors or from the edge that queued it,
        /// and the exit height is handed on to its successors. Whenever two edges into one block
        /// disagree, an ArgumentException is thrown. Both arrays are indexed by BasicBlock.Index
        /// and sized by the block count, so each Index must fall in 0..Count-1.
        /// </summary>
        public void verifyStack(MethodData md, out int[] block_stack_entry_height, out int[] block_stack_exit_height)
        {
            /* update stack */
            List<BasicBlock> blocks = md.BasicBlocks;

            // Entry heights default to 0, which is also what a block never reached from block 0
            // keeps.
            block_stack_entry_height = new int[blocks.Count];
            block_stack_exit_height = new int[blocks.Count];

            for (int i = 0; i < blocks.Count; i++)
            {
                // -1 means an exit height has not been computed yet; the predecessor loop below
                // skips such entries.
                block_stack_exit_height[i] = -1;
            }

            // Records the index of every successor that has already been enqueued, so each block
            // is queued through at most one first edge and later edges are only checked.
            HashSet<int> blocks_checked = new HashSet<int>();
            Queue<BasicBlock> queue = new Queue<BasicBlock>();
            // The walk starts at the first block, where the method begins.
            queue.Enqueue(blocks[0]);

            while (queue.Count != 0)
            {
                BasicBlock current_block = queue.Dequeue();
                // The net change is summed from zero and added to the entry height afterwards. For
                // example, ldarg.0, ldarg.1, add, stloc.0 gives +1 +1 -1 -1 = 0.
                int stack_height = 0;
                List<ILInstruction> instructions = current_block.Instructions;
                for (int i = 0; i < instructions.Count; i++)
                {
                    int stack_pop, stack_push;
                    // The method's return type is passed because ret's pop count depends on it.
                    getInstructionStackChanges(instructions[i], md.ReturnType, out stack_pop, out stack_push);
                    int stack_change = stack_push - stack_pop;
                    stack_height += stack_change;
                }

                /* set entry height */
                if (current_block.Predecessors.Count == 0)
                {
                    // A block with no predecessors starts with an empty stack, as the method entry
                    // does.
                    block_stack_entry_height[current_block.Index] = 0;
                }
                else
                {
                    // The entry height is taken from the first predecessor whose exit height is
                    // known, and every other known one must match. For example, predecessor exits
                    // of 1 and -1 give 1, while exits of 1 and 2 throw.
                    int entry_height = -1;
                    for (int i = 0; i < current_block.Predecessors.Count; i++)
                    {
                        int pre = current_block.Predecessors[i].Index;
                        int height = block_stack_exit_height[pre];
                        if (height != -1)
                        {
                            if (entry_height != -1 && height != entry_height)
                                throw new System.ArgumentException("Stack size of predecessors not equal");
                            entry_height = height;
                        }
                    }
                    // If no predecessor is known yet, this stores -1.
                    block_stack_entry_height[current_block.Index] = entry_height;
                }
                // The exit height is the entry height plus the net change; for example, entry 1
                // and net -1 give exit 0.
                block_stack_exit_height[current_block.Index] = block_stack_entry_height[current_block.Index] + stack_height;

                // Each successor either gets its first entry height from this block or is checked
                // against the one it already has.
                List<BasicBlock> succ = current_block.Successors;
                for (int i = 0; i < succ.Count; i++)
                {
                    BasicBlock block = succ[i];
                    // On first sight the successor's entry height is set to this block's exit
                    // height and the block is queued.
                    if (!blocks_checked.Contains(block.Index))
                    {
                        blocks_checked.Add(block.Index);
                        block_stack_entry_height[block.Index] = block_stack_exit_height[current_block.Index];
                        queue.Enqueue(block);
                    }
                    else
                    {
                        // For a successor that is already queued or processed, the new edge is
                        // checked against the entry height stored for it. A successor that is
                        // queued but not yet processed holds the exit height of the edge that queued it.
                        if (block_stack_entry_height[block.Index] != block_stack_exit_height[current_block.Index])
                            throw new System.ArgumentException("Stack size of predecessors not equal");
                    }
                }
            }
        }

        /// <summary>
        /// Entry point of the translation. It verifies the stack, builds the argument and local
        /// tables into the shared fields, and then translates each block separately, printing the
        /// statements that survive filtering. Nothing is returned: the output goes only to the
        /// Rhino command line. Exceptions from verifyStack or load_arg pass straight out of this
        /// method.
        /// </summary>
        public void doit(MethodData md)
        {
            // This must be set before any processInstruction call, because the Ret branch reads
            // method.ReturnType.
            method = md;
            List<BasicBlock> blocks = md.BasicBlocks;

            int[] block_stack_entry_height = null;
            int[] block_stack_exit_height = null;
            // Verification runs first because each block's translation stack is seeded with the
            // entry height computed here; on a height mismatch this throws and no block is
            // translated.
            verifyStack(md, out block_stack_entry_height, out block_stack_exit_height);

            /* setup arguments and variables for access */
            variables = new Dictionary<int, Variable>();
            // Both tables are replaced on each call, so a previous method's entries never carry
            // over.
            arguments = new Dictionary<int, Argument>();

            // For an instance method, slot 0 is filled with the declaring type before the declared parameters are added.
            int arg_offset = 0;
            // Static methods have no implicit first argument, so their parameters start at slot 0.
            if (!md.Method.IsStatic)
            {
                arguments.Add(0, new Argument(0, md.Method.DeclaringType));
                arg_offset = 1;
            }
            // ParameterInfo.Position is zero-based, so the offset shifts it to the CIL slot. For
            // example, for an instance method f(int a, string b), the slots are 0 for the
            // declaring type, 1 for a and 2 for b.
            ParameterInfo[] method_args = md.Method.GetParameters();
            if (method_args != null && method_args.Length != 0)
            {
                for (int i = 0; i < method_args.Length; i++)
                {
                    ParameterInfo p = method_args[i];
                    // Argument index and dictionary key are the same value, so load_arg and starg
                    // can look up by operand.
                    Argument arg = new Argument(p.Position + arg_offset, p.ParameterType);
                    arguments.Add(arg.Index, arg);
                }
            }

            // Locals are read from the method body's reflection metadata and keyed by LocalIndex.
            IList<LocalVariableInfo> local_variables = md.Method.GetMethodBody().LocalVariables;
            if (local_variables != null && local_variables.Count != 0)
            {
                for (int i = 0; i < local_variables.Count; i++)
                {
                    LocalVariableInfo vi = local_variables[i];
                    Variable var = new Variable(vi.LocalIndex, vi.LocalType);
                    variables.Add(var.Index, var);
                }
            }

            /* generate three address code per block */
            for (int i = 0; i < blocks.Count; i++)
            {
                // Blocks are handled in list order and independently; no statement or stack value
                // passes from one block's loop to the next.
                BasicBlock block = blocks[i];
                // The exit height is read here but is not used by the translation below.
                int stack_entry_height = block_stack_entry_height[block.Index];
                int stack_exit_height = block_stack_exit_height[block.Index];

                // A fresh stack per block, so stack contents of one block never leak into another
                // except through setupEntry.
                CILStack2 stack = new CILStack2(10);
                // The stack is seeded with the verified entry height and the block index; the
                // block index is also passed to every push, and the Ret branch compares it against
                // StackVariable.Block.
                stack.setupEntry(stack_entry_height, block.Index);

                // Statements are collected for this block only.
                List<Statement> statements = new List<Statement>();

                Rhino.RhinoApp.WriteLine("Gen block: " + block.Index + " " + stack_entry_height);

                // Instructions must be processed in order, because each one pops what earlier ones
                // pushed.
                for (int j = 0; j < block.Instructions.Count; j++)
                    processInstruction(block.Instructions[j], block, statements, stack);

                List<Statement> filtered_statements = new List<Statement>();

                // Statements flagged Unneeded are dropped; the Pop branch sets this flag on the
                // assignment of a discarded value.
                for (int s = 0; s < statements.Count; s++)
                    if (!statements[s].Unneeded)
                        filtered_statements.Add(statements[s]);

                // Each surviving statement is printed with its position in the filtered list.
                for (int s = 0; s < filtered_statements.Count; s++)
                    Rhino.RhinoApp.WriteLine("[" + s + "] " + filtered_statements[s].ToString());

            }
        }

        /// <summary>
        /// Appends a statement and then decides whether the stack keeps aggregating. An Assignment
        /// whose target is a StackVariable, which is what stack.push results used here are checked
        /// for, lets aggregation continue. Every other statement calls stopAggregation after it has
        /// been appended: stores to locals, arguments, fields or array elements, jumps, void calls
        /// and returns.
        /// </summary>
        public void addStatement(Statement stmt, List<Statement> stmts, CILStack2 stack)
        {
            // The statement is always appended first, whatever happens to aggregation afterwards.
            stmts.Add(stmt);
            
            if(stmt is Assignment)
            {
                Assignment assignment = (Assignment)stmt;
                // Only a store into a stack variable keeps aggregation going; assignments to
                // Variable, Argument, Field or Indexer targets stop it.
                if (!(assignment.LHS is StackVariable))
                    stack.stopAggregation();
            }
            else
            {
                // Any statement that is not an Assignment, such as a jump, call or return, also
                // stops aggregation.
                stack.stopAggregation();
            }
        }

        /// <summary>
        /// Translates one CIL instruction into stack operations and statements. Handled opcodes pop
        /// their operands as expressions, build an expression node, and then either push it, so the
        /// push's Assignment is recorded, or record a store, jump or call statement directly.
        /// Opcodes with an empty branch, and any opcode not listed, change neither the stack nor
        /// the statement list. The code treats element 0 of a multi-value pop as the value pushed
        /// first, as the Call branch shows by using stack_args[0] as the call target.
        /// </summary>
        public void processInstruction(ILInstruction instr, BasicBlock block, List<Statement> statements, CILStack2 stack)
        {
            if (instr.Code == OpCodes.Add)
            {
                // Two values are popped; exp[0] is the left operand and exp[1] the right, so ldc
                // 2, ldc 3, add gives 2 + 3.
                Expression[] exp = stack.pop(2);
                BinaryOperator bop = new BinaryOperator(exp[0], exp[1], Operator.BinaryOperator.Addition);
                Assignment assignment = stack.push(bop, block.Index);
                // Routing the push's Assignment through addStatement lets aggregation go on,
                // because its target is a stack value.
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Add_Ovf)
            {
                // add.ovf produces the same Addition node as add; the overflow-checking form is
                // not kept in the expression.
                Expression[] exp = stack.pop(2);
                BinaryOperator bop = new BinaryOperator(exp[0], exp[1], Operator.BinaryOperator.Addition);
                Assignment assignment = stack.push(bop, block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Add_Ovf_Un)
            {
                // add.ovf.un is likewise mapped to plain Addition.
                Expression[] exp = stack.pop(2);
                BinaryOperator bop = new BinaryOperator(exp[0], exp[1], Operator.BinaryOperator.Addition);
                Assignment assignment = stack.push(bop, block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.And)
            {
                // Bitwise and becomes an And binary node.
                Expression[] exp = stack.pop(2);
                BinaryOperator bop = new BinaryOperator(exp[0], exp[1], Operator.BinaryOperator.And);
                Assignment assignment = stack.push(bop, block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Arglist)
            {
            }
            else if (instr.Code == OpCodes.Beq || instr.Code == OpCodes.Beq_S)
            {
                // The branch target is read from the operand as an int and is stored in the
                // ConditionalJump as given.
                int target = (int)instr.Operand;
                Expression[] exp = stack.pop(2);
                BinaryOperator bop = new BinaryOperator(exp[0], exp[1], Operator.BinaryOperator.Equal);
                // The comparison becomes the jump condition, so beq jumps when the two popped
                // values are equal.
                ConditionalJump cjmp = new ConditionalJump(bop, target);
                addStatement(cjmp, statements, stack);
            }
            else if (instr.Code == OpCodes.Bge || instr.Code == OpCodes.Bge_S)
            {
                int target = (int)instr.Operand;
                Expression[] exp = stack.pop(2);
                // bge jumps when left is greater than or equal to right, with the same operand
                // order as beq.
                BinaryOperator bop = new BinaryOperator(exp[0], exp[1], Operator.BinaryOperator.GreaterEq);
                ConditionalJump cjmp = new ConditionalJump(bop, target);
                addStatement(cjmp, statements, stack);
            }
            else if (instr.Code == OpCodes.Bge_Un || instr.Code == OpCodes.Bge_Un_S)
            {
            }
            else if (instr.Code == OpCodes.Bgt || instr.Code == OpCodes.Bgt_S)
            {
                int target = (int)instr.Operand;
                Expression[] exp = stack.pop(2);
                // bgt uses Greater, so with left 5 and right 3 the jump is taken.
                BinaryOperator bop = new BinaryOperator(exp[0], exp[1], Operator.BinaryOperator.Greater);
                ConditionalJump cjmp = new ConditionalJump(bop, target);
                addStatement(cjmp, statements, stack);
            }
            else if (instr.Code == OpCodes.Bgt_Un || instr.Code == OpCodes.Bgt_Un_S)
            {
            }
            else if (instr.Code == OpCodes.Ble || instr.Code == OpCodes.Ble_S)
            {
                int target = (int)instr.Operand;
                Expression[] exp = stack.pop(2);
                // ble uses SmallerEq.
                BinaryOperator bop = new BinaryOperator(exp[0], exp[1], Operator.BinaryOperator.SmallerEq);
                ConditionalJump cjmp = new ConditionalJump(bop, target);
                addStatement(cjmp, statements, stack);
            }
            else if (instr.Code == OpCodes.Ble_Un || instr.Code == OpCodes.Ble_Un_S)
            {
            }
            else if (instr.Code == OpCodes.Blt || instr.Code == OpCodes.Blt_S)
            {
                int target = (int)instr.Operand;
                Expression[] exp = stack.pop(2);
                // blt uses Smaller.
                BinaryOperator bop = new BinaryOperator(exp[0], exp[1], Operator.BinaryOperator.Smaller);
                ConditionalJump cjmp = new ConditionalJump(bop, target);
                addStatement(cjmp, statements, stack);
            }
            else if (instr.Code == OpCodes.Blt_Un || instr.Code == OpCodes.Blt_Un_S)
            {
            }
            else if (instr.Code == OpCodes.Bne_Un || instr.Code == OpCodes.Bne_Un_S)
            {
                int target = (int)instr.Operand;
                Expression[] exp = stack.pop(2);
                // bne.un is built as NotEqual.
                BinaryOperator op = new BinaryOperator(exp[0], exp[1], Operator.BinaryOperator.NotEqual);
                ConditionalJump cjmp = new ConditionalJump(op, target);
                addStatement(cjmp, statements, stack);
            }
            else if (instr.Code == OpCodes.Box)
            {
                // The operand is the value type being boxed, and it is stored in the Box node
                // together with the popped value.
                Type box_type = (Type)instr.Operand;

                Expression exp = stack.pop(1)[0];
                // The boxed value is pushed, so a later instruction can use it.
                Assignment assignment = stack.push(new Box(exp, box_type), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Br || instr.Code == OpCodes.Br_S)
            {
                // An unconditional jump pops nothing, and adding it stops aggregation.
                Goto gt = new Goto((int)instr.Operand);
                addStatement(gt, statements, stack);
            }
            else if (instr.Code == OpCodes.Break)
            {
            }
            else if (instr.Code == OpCodes.Brfalse || instr.Code == OpCodes.Brfalse_S)
            {
                // The target starts at -1, and each branch form reads the operand in its own
                // width: int for brfalse, byte for brfalse.s.
                int target = -1;
                if(instr.Code == OpCodes.Brfalse)
                {
                    target = (int)instr.Operand;
                }
                else if(instr.Code == OpCodes.Brfalse_S)
                {
                    target = (byte)instr.Operand;
                }

                // brfalse is written as popped value == false, so a zero or false value takes the
                // jump.
                BinaryOperator op = new BinaryOperator(stack.pop(1)[0], new Constant(false), Operator.BinaryOperator.Equal);
                ConditionalJump cjmp = new ConditionalJump(op, target);
                addStatement(cjmp, statements, stack);
            }
            else if (instr.Code == OpCodes.Brtrue || instr.Code == OpCodes.Brtrue_S)
            {
                // brtrue reads its target as an int for both the long and short forms.
                int target = (int)instr.Operand;

                // brtrue is written as popped value == true.
                BinaryOperator op = new BinaryOperator(stack.pop(1)[0], new Constant(true), Operator.BinaryOperator.Equal);
                ConditionalJump cjmp = new ConditionalJump(op, target);
                addStatement(cjmp, statements, stack);
            }
            else if (instr.Code == OpCodes.Call || instr.Code == OpCodes.Callvirt)
            {
                // The callee's parameter list decides how many values are popped.
                MethodBase mb = (MethodBase)instr.Operand;
                ParameterInfo[] mb_args = mb.GetParameters();
                List<Expression> exps = new List<Expression>();
                int arg_length = mb_args.Length;
                int arg_index = 0;
                // For an instance callee, one extra value is popped (the object) and skipped when
                // the argument list is copied.
                if (!mb.IsStatic)
                {
                    arg_length++;
                    arg_index++;
                }
                // Example for obj.M(a, b): three values are popped as [obj, a, b], exps becomes
                // [a, b] and calling_object is obj.
                Expression[] stack_args = stack.pop(arg_length);
                for (; arg_index < arg_length; arg_index++)
                    exps.Add(stack_args[arg_index]);

                Expression calling_object = null;
                if (!mb.IsStatic)
                    calling_object = stack_args[0];

                // The MethodCall is built before the callee kind is checked, but the constructor
                // branch uses only the object and argument list taken from it.
                MethodCall call = new MethodCall(calling_object, mb, exps);
                // A non-void result is pushed so that later instructions can consume it, while a
                // void call is recorded as a bare statement, which stops aggregation.
                if (mb is MethodInfo)
                {
                    MethodInfo mbi = (MethodInfo)mb;
                    if (!mbi.ReturnType.Equals(typeof(void)))
                        addStatement(stack.push(call, block.Index), statements, stack);
                    else
                        addStatement(call, statements, stack);
                }
                else if (mb is ConstructorInfo)
                {
                    // A constructor reached through call becomes an assignment of a NewObject to
                    // the popped object when that object is Assignable; otherwise only a message
                    // is printed, and the popped values are not put back.
                    NewObject nobj = new NewObject((ConstructorInfo)mb, exps);
                    if (calling_object is Assignable)
                        addStatement(new Assignment((Assignable)calling_object, nobj), statements, stack);
                    else
                        Rhino.RhinoApp.WriteLine("cant do that for you.");
                }
                else
                {
                    Rhino.RhinoApp.WriteLine("no supported call argument type.");
                }
            }
            else if (instr.Code == OpCodes.Calli)
            {
            }
            else if (instr.Code == OpCodes.Castclass)
            {
            }
            else if (instr.Code == OpCodes.Ceq)
            {
                // ceq leaves 1 or 0 in CIL, so it is written as a ternary on the comparison; for
                // example, 4 and 4 give 1.
                Expression[] exp = stack.pop(2);
                TenaryOperator top = new TenaryOperator(new BinaryOperator(exp[0], exp[1], Operator.BinaryOperator.Equal), new Constant(1), new Constant(0));
                addStatement(stack.push(top, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Cgt)
            {
                // cgt gives 1 when left is greater than right, otherwise 0.
                Expression[] exp = stack.pop(2);
                TenaryOperator top = new TenaryOperator(new BinaryOperator(exp[0], exp[1], Operator.BinaryOperator.Greater), new Constant(1), new Constant(0));
                addStatement(stack.push(top, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Cgt_Un)
            {
            }
            else if (instr.Code == OpCodes.Ckfinite)
            {
            }
            else if (instr.Code == OpCodes.Clt)
            {
                // clt gives 1 when left is smaller than right, otherwise 0.
                Expression[] exp = stack.pop(2);
                TenaryOperator top = new TenaryOperator(new BinaryOperator(exp[0], exp[1], Operator.BinaryOperator.Smaller), new Constant(1), new Constant(0));
                addStatement(stack.push(top, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Clt_Un)
            {
            }
            else if (instr.Code == OpCodes.Constrained)
            {
            }
            else if (instr.Code == OpCodes.Conv_I)
            {
            }
            else if (instr.Code == OpCodes.Conv_I1)
            {
            }
            else if (instr.Code == OpCodes.Conv_I2)
            {
            }
            else if (instr.Code == OpCodes.Conv_I4)
            {
            }
            else if (instr.Code == OpCodes.Conv_I8)
            {
            }
            else if (instr.Code == OpCodes.Conv_Ovf_I)
            {
            }
            else if (instr.Code == OpCodes.Conv_Ovf_I_Un)
            {
            }
            else if (instr.Code == OpCodes.Conv_Ovf_I1)
            {
            }
            else if (instr.Code == OpCodes.Conv_Ovf_I1_Un)
            {
            }
            else if (instr.Code == OpCodes.Conv_Ovf_I2)
            {
            }
            else if (instr.Code == OpCodes.Conv_Ovf_I2_Un)
            {
            }
            else if (instr.Code == OpCodes.Conv_Ovf_I4)
            {
            }
            else if (instr.Code == OpCodes.Conv_Ovf_I4_Un)
            {
            }
            else if (instr.Code == OpCodes.Conv_Ovf_I8)
            {
            }
            else if (instr.Code == OpCodes.Conv_Ovf_I8_Un)
            {
            }
            else if (instr.Code == OpCodes.Conv_Ovf_U)
            {
            }
            else if (instr.Code == OpCodes.Conv_Ovf_U_Un)
            {
            }
            else if (instr.Code == OpCodes.Conv_Ovf_U1)
            {
            }
            else if (instr.Code == OpCodes.Conv_Ovf_U1_Un)
            {
            }
            else if (instr.Code == OpCodes.Conv_Ovf_U2)
            {
            }
            else if (instr.Code == OpCodes.Conv_Ovf_U2_Un)
            {
            }
            else if (instr.Code == OpCodes.Conv_Ovf_U4)
            {
            }
            else if (instr.Code == OpCodes.Conv_Ovf_U4_Un)
            {
            }
            else if (instr.Code == OpCodes.Conv_Ovf_U8)
            {
            }
            else if (instr.Code == OpCodes.Conv_Ovf_U8_Un)
            {
            }
            else if (instr.Code == OpCodes.Conv_R_Un)
            {
            }
            else if (instr.Code == OpCodes.Conv_R4)
            {
            }
            else if (instr.Code == OpCodes.Conv_R8)
            {
            }
            else if (instr.Code == OpCodes.Conv_U)
            {
            }
            else if (instr.Code == OpCodes.Conv_U1)
            {
            }
            else if (instr.Code == OpCodes.Conv_U2)
            {
            }
            else if (instr.Code == OpCodes.Conv_U4)
            {
            }
            else if (instr.Code == OpCodes.Conv_U8)
            {
            }
            else if (instr.Code == OpCodes.Cpblk)
            {
            }
            else if (instr.Code == OpCodes.Cpobj)
            {
            }
            else if (instr.Code == OpCodes.Div)
            {
                // div gives left / right; for example, 7 and 2 give 7 / 2, with the operand order
                // as in the other binary operators.
                Expression[] exp = stack.pop(2);
                Assignment bop = stack.push(new BinaryOperator(exp[0], exp[1], Operator.BinaryOperator.Divide), block.Index);
                addStatement(bop, statements, stack);
            }
            else if (instr.Code == OpCodes.Div_Un)
            {
            }
            else if (instr.Code == OpCodes.Dup)
            {
                // Only stack.top() is called; no node or statement is created here for dup.
                stack.top();
            }
            else if (instr.Code == OpCodes.Endfilter)
            {
            }
            else if (instr.Code == OpCodes.Endfinally)
            {
            }
            else if (instr.Code == OpCodes.Initblk)
            {
            }
            else if (instr.Code == OpCodes.Initobj)
            {
                // The operand is the type to initialise, and the popped value is its target.
                Type type = (Type)instr.Operand;
                Expression exp = stack.pop(1)[0];
                InitObject iobj = new InitObject(exp, type);
                // For an Assignable target, the InitObject is appended straight to the list
                // without addStatement, so stopAggregation is not called on this path.
                if (exp is Assignable)
                {
                    new Assignment((Assignable)exp, iobj);
                    statements.Add(iobj);
                }
                else
                {
                    // Other targets go through addStatement, which stops aggregation, since
                    // InitObject is not an Assignment.
                    addStatement(iobj, statements, stack);
                }
            }
            else if (instr.Code == OpCodes.Isinst)
            {
            }
            else if (instr.Code == OpCodes.Jmp)
            {
            }
            else if (instr.Code == OpCodes.Ldarg)
            {
                // The long ldarg form reads the argument slot as an int.
                int index = (int)instr.Operand;
                load_arg(index, stack, block, statements);
            }
            else if (instr.Code == OpCodes.Ldarg_0)
            {
                // ldarg.0 through ldarg.3 carry their slot in the opcode itself, so a constant
                // index is passed.
                load_arg(0, stack, block, statements);
            }
            else if (instr.Code == OpCodes.Ldarg_1)
            {
                load_arg(1, stack, block, statements);
            }
            else if (instr.Code == OpCodes.Ldarg_2)
            {
                load_arg(2, stack, block, statements);
            }
            else if (instr.Code == OpCodes.Ldarg_3)
            {
                load_arg(3, stack, block, statements);
            }
            else if (instr.Code == OpCodes.Ldarg_S)
            {
                // ldarg.s reads its slot through an sbyte cast.
                int index = (sbyte)instr.Operand;
                load_arg(index, stack, block, statements);
            }
            else if (instr.Code == OpCodes.Ldarga)
            {
            }
            else if (instr.Code == OpCodes.Ldarga_S)
            {
            }
            else if (instr.Code == OpCodes.Ldc_I4)
            {
                // The constant is taken from the int operand.
                int op1 = (int)instr.Operand;
                Assignment assignment = stack.push(new Constant(op1), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_I4_0)
            {
                // ldc.i4.0 through ldc.i4.8 carry their value in the opcode.
                Assignment assignment = stack.push(new Constant(0), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_I4_1)
            {
                Assignment assignment = stack.push(new Constant(1), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_I4_2)
            {
                Assignment assignment = stack.push(new Constant(2), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_I4_3)
            {
                Assignment assignment = stack.push(new Constant(3), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_I4_4)
            {
                Assignment assignment = stack.push(new Constant(4), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_I4_5)
            {
                Assignment assignment = stack.push(new Constant(5), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_I4_6)
            {
                Assignment assignment = stack.push(new Constant(6), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_I4_7)
            {
                Assignment assignment = stack.push(new Constant(7), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_I4_8)
            {
                Assignment assignment = stack.push(new Constant(8), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_I4_M1)
            {
                // ldc.i4.m1 pushes the constant -1.
                Assignment assignment = stack.push(new Constant(-1), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_I4_S)
            {
                // The short form is read as a signed byte, so an operand of -5 pushes -5.
                int op1 = (sbyte)instr.Operand;
                Assignment assignment = stack.push(new Constant(op1), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_I8)
            {
                // ldc.i8 calls the long Constant overload, ldc.r4 the float one and ldc.r8 the
                // double one, so the literal's type is kept.
                long op1 = (long)instr.Operand;
                Assignment assignment = stack.push(new Constant(op1), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_R4)
            {
                // ldc.r4 reads its operand as a float.
                float op1 = (float)instr.Operand;
                Assignment assignment = stack.push(new Constant(op1), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_R8)
            {
                // ldc.r8 reads its operand as a double.
                double op1 = (double)instr.Operand;
                Assignment assignment = stack.push(new Constant(op1), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Ldelem)
            {
                // The element type is read from the operand, but the Indexer is built only from
                // the popped array (exp[0]) and index (exp[1]).
                Type op1 = (Type)instr.Operand;
                Expression[] exp = stack.pop(2);
                Indexer idx = new Indexer(exp[0], exp[1]);
                addStatement(stack.push(idx, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldelem_I)
            {
                // Each typed ldelem form builds the same Indexer node as ldelem, so the element
                // width is not kept in the output.
                Expression[] exp = stack.pop(2);
                Indexer idx = new Indexer(exp[0], exp[1]);
                addStatement(stack.push(idx, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldelem_I1)
            {
                Expression[] exp = stack.pop(2);
                Indexer idx = new Indexer(exp[0], exp[1]);
                addStatement(stack.push(idx, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldelem_I2)
            {
                Expression[] exp = stack.pop(2);
                Indexer idx = new Indexer(exp[0], exp[1]);
                addStatement(stack.push(idx, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldelem_I4)
            {
                Expression[] exp = stack.pop(2);
                Indexer idx = new Indexer(exp[0], exp[1]);
                addStatement(stack.push(idx, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldelem_I8)
            {
                Expression[] exp = stack.pop(2);
                Indexer idx = new Indexer(exp[0], exp[1]);
                addStatement(stack.push(idx, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldelem_R4)
            {
                Expression[] exp = stack.pop(2);
                Indexer idx = new Indexer(exp[0], exp[1]);
                addStatement(stack.push(idx, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldelem_R8)
            {
                Expression[] exp = stack.pop(2);
                Indexer idx = new Indexer(exp[0], exp[1]);
                addStatement(stack.push(idx, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldelem_Ref)
            {
                // Reference-element loads are handled the same way as the numeric ones.
                Expression[] exp = stack.pop(2);
                Indexer idx = new Indexer(exp[0], exp[1]);
                addStatement(stack.push(idx, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldelem_U1)
            {
                Expression[] exp = stack.pop(2);
                Indexer idx = new Indexer(exp[0], exp[1]);
                addStatement(stack.push(idx, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldelem_U2)
            {
                Expression[] exp = stack.pop(2);
                Indexer idx = new Indexer(exp[0], exp[1]);
                addStatement(stack.push(idx, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldelem_U4)
            {
                Expression[] exp = stack.pop(2);
                Indexer idx = new Indexer(exp[0], exp[1]);
                addStatement(stack.push(idx, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldelema)
            {
            }
            else if (instr.Code == OpCodes.Ldfld)
            {
                // The object is popped and wrapped with the field metadata; the field read is
                // pushed for later use.
                FieldInfo fi = (FieldInfo)instr.Operand;
                Expression exp = stack.pop(1)[0];
                Assignment assignment = stack.push(new Field(exp, fi), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Ldflda)
            {
            }
            else if (instr.Code == OpCodes.Ldftn)
            {
            }
            else if (instr.Code == OpCodes.Ldind_I)
            {
            }
            else if (instr.Code == OpCodes.Ldind_I1)
            {
            }
            else if (instr.Code == OpCodes.Ldind_I2)
            {
            }
            else if (instr.Code == OpCodes.Ldind_I4)
            {
            }
            else if (instr.Code == OpCodes.Ldind_I8)
            {
            }
            else if (instr.Code == OpCodes.Ldind_R4)
            {
            }
            else if (instr.Code == OpCodes.Ldind_R8)
            {
            }
            else if (instr.Code == OpCodes.Ldind_Ref)
            {
            }
            else if (instr.Code == OpCodes.Ldind_U1)
            {
            }
            else if (instr.Code == OpCodes.Ldind_U2)
            {
            }
            else if (instr.Code == OpCodes.Ldind_U4)
            {
            }
            else if (instr.Code == OpCodes.Ldlen)
            {
            }
            else if (instr.Code == OpCodes.Ldloc || instr.Code == OpCodes.Ldloc_S)
            {
                // The index starts at -1 and is set by the matching operand width: int for ldloc,
                // byte for ldloc.s.
                int index = -1;
                if (instr.Code == OpCodes.Ldloc)
                {
                    index = (int)instr.Operand;
                }
                else if (instr.Code == OpCodes.Ldloc_S)
                {
                    index = (byte)instr.Operand;
                }
                // false marks a value load; load_loc receives the same flag from ldloc.0 through
                // ldloc.3.
                load_loc(index, false, stack, block, statements);
            }
            else if (instr.Code == OpCodes.Ldloc_0)
            {
                // ldloc.0 through ldloc.3 carry their local index in the opcode.
                load_loc(0, false, stack, block, statements);
            }
            else if (instr.Code == OpCodes.Ldloc_1)
            {
                load_loc(1, false, stack, block, statements);
            }
            else if (instr.Code == OpCodes.Ldloc_2)
            {
                load_loc(2, false, stack, block, statements);
            }
            else if (instr.Code == OpCodes.Ldloc_3)
            {
                load_loc(3, false, stack, block, statements);
            }
            else if (instr.Code == OpCodes.Ldloca || instr.Code == OpCodes.Ldloca_S)
            {
                // ldloca and ldloca.s also read their index as int or byte, and then pass true as
                // the address flag.
                int index = -1;
                if (instr.Code == OpCodes.Ldloca)
                {
                    index = (int)instr.Operand;
                }
                else
                {
                    index = (byte)instr.Operand;
                }

                load_loc(index, true, stack, block, statements);
            }
            else if (instr.Code == OpCodes.Ldnull)
            {
                // ldnull pushes a Constant with a null value.
                Assignment assignment = stack.push(new Constant(null), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Ldobj)
            {

            }
            else if (instr.Code == OpCodes.Ldsfld)
            {
                // A static field read pops nothing; the Field is built from the metadata alone.
                FieldInfo fi = (FieldInfo)instr.Operand;
                Assignment assignment = stack.push(new Field(fi), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Ldsflda)
            {
            }
            else if (instr.Code == OpCodes.Ldstr)
            {
                // The literal string is taken from the operand and pushed as a Constant.
                string str = (string)instr.Operand;

                Assignment assignment = stack.push(new Constant(str), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Ldtoken)
            {
            }
            else if (instr.Code == OpCodes.Ldvirtftn)
            {
            }
            else if (instr.Code == OpCodes.Leave)
            {
            }
            else if (instr.Code == OpCodes.Leave_S)
            {
            }
            else if (instr.Code == OpCodes.Localloc)
            {
            }
            else if (instr.Code == OpCodes.Mkrefany)
            {
            }
            else if (instr.Code == OpCodes.Mul)
            {
                // mul becomes a Multiply node, left times right.
                Expression[] exp = stack.pop(2);
                Assignment assignment = stack.push(new BinaryOperator(exp[0], exp[1], Operator.BinaryOperator.Multiply), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Mul_Ovf)
            {
            }
            else if (instr.Code == OpCodes.Mul_Ovf_Un)
            {
            }
            else if (instr.Code == OpCodes.Neg)
            {
                // neg pops one value and pushes its arithmetic negation.
                Expression[] exp = stack.pop(1);
                Assignment assignment = stack.push(new UnaryOperator(exp[0], Operator.UnaryOperator.Minus), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Newarr)
            {
                // The operand is the element type and the popped value is the length, so newarr
                // with int and a length of 3 builds NewArray(int, 3).
                Type atype = (Type)instr.Operand;
                Expression[] exp = stack.pop(1);
                Assignment assignment = stack.push(new NewArray(atype, exp[0]), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Newobj)
            {
                // The constructor's parameter count decides how many values are popped; unlike the
                // constructor case under call, nothing is popped for the object.
                ConstructorInfo cti = (ConstructorInfo)instr.Operand;
                ParameterInfo[] cli = cti.GetParameters();

                List<Expression> exps = new List<Expression>();
                // Example for a two-parameter constructor: two values are popped, both are copied
                // in order, and the resulting NewObject is pushed.
                Expression[] args_exps = stack.pop(cli.Length);

                for (int i = 0; i < cli.Length; i++)
                {
                    ParameterInfo cp = cli[i];
                    exps.Add(args_exps[i]);
                }
                NewObject nobj = new NewObject(cti, exps);
                Assignment assignment = stack.push(nobj, block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Nop)
            {

            }
            else if (instr.Code == OpCodes.Not)
            {
                // not becomes a unary Not node.
                Expression[] exp = stack.pop(1);
                Assignment assignment = stack.push(new UnaryOperator(exp[0], Operator.UnaryOperator.Not), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Or)
            {
                // or becomes an Or binary node.
                Expression[] exp = stack.pop(2);
                Assignment assignment = stack.push(new BinaryOperator(exp[0], exp[1], Operator.BinaryOperator.Or), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Pop)
            {
                // The parameterless pop returns the StackVariable itself rather than its
                // expression, so its flags can be set.
                StackVariable value = stack.pop();
                // A discarded value that is a Statement, such as a method call, still has to run,
                // so only the variable is marked Unused. Any other value makes its producing
                // assignment Unneeded, and doit drops that assignment from the output.
                if (value.Value is Statement)
                {
                    value.Unused = true;
                }
                else
                {
                    value.Assign.Unneeded = true;
                }
                // Aggregation is stopped explicitly here, because pop adds no statement that would
                // go through addStatement.
                stack.stopAggregation();
            }
            else if (instr.Code == OpCodes.Prefix1)
            {
            }
            else if (instr.Code == OpCodes.Prefix2)
            {
            }
            else if (instr.Code == OpCodes.Prefix3)
            {
            }
            else if (instr.Code == OpCodes.Prefix4)
            {
            }
            else if (instr.Code == OpCodes.Prefix5)
            {
            }
            else if (instr.Code == OpCodes.Prefix6)
            {
            }
            else if (instr.Code == OpCodes.Prefix7)
            {
            }
            else if (instr.Code == OpCodes.Prefixref)
            {
            }
            else if (instr.Code == OpCodes.Readonly)
            {
            }
            else if (instr.Code == OpCodes.Refanytype)
            {
            }
            else if (instr.Code == OpCodes.Refanyval)
            {
            }
            else if (instr.Code == OpCodes.Rem)
            {
                // rem becomes a Modulo node, left modulo right.
                Expression[] exp = stack.pop(2);
                Assignment assignment = stack.push(new BinaryOperator(exp[0], exp[1], Operator.BinaryOperator.Modulo), block.Index);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Rem_Un)
            {
            }
            else if (instr.Code == OpCodes.Ret)
            {
                // The return type comes from the method field, which is why doit sets it before
                // any block is translated.
                Type ret_type = method.ReturnType;
                Return ret = null;
                if(ret_type.Equals(typeof(void)))
                {
                    // A void method returns with no value and pops nothing.
                    ret = new Return();
                }
                else
                {
                    // If the stack is empty, a message is printed and the method returns without
                    // adding a Return statement.
                    if(stack.StackSize <= 0)
                    {
                        Rhino.RhinoApp.WriteLine("Error stack is empty although the method returns a value.");
                        return;
                    }
                    // The return value is popped before the remaining stack entries are marked.
                    ret = new Return(stack.pop(1)[0]);
                }
                // since return has a side effect, we *have to* assign all values on the stack created in this block
                for (int j = stack.StackSize - 1; j >= 0; j--)
                {
                    // The walk goes from the top of the stack downward and stops at the first
                    // value that came from another block, so only this block's values are marked
                    // Unused.
                    StackVariable v = stack.get(j);
                    if (v.Block != block.Index)
                        break;
                    v.Unused = true;
                }
                // The Return is added last, after the marking, and it stops aggregation.
                addStatement(ret, statements, stack);
            }
            else if (instr.Code == OpCodes.Rethrow)
            {
            }
            else if (instr.Code == OpCodes.Shl)
            {
                Expression[] exp = stack.pop(2);
                BinaryOperator bop = new BinaryOperator(exp[0], exp[1], Operator.BinaryOperator.ShiftLeft);
                addStatement(stack.push(bop, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Shr)
            {
                Expression[] exp = stack.pop(2);
                BinaryOperator bop = new BinaryOperator(exp[0], exp[1], Operator.BinaryOperator.ShiftRight);
                addStatement(stack.push(bop, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Shr_Un)
            {
            }
            else if (instr.Code == OpCodes.Sizeof)
            {
                // sizeof is only printed; nothing is pushed, so this branch leaves the stack one
                // value short of what the CIL expects.
                Type size_type = (Type)instr.Operand;
                Rhino.RhinoApp.WriteLine("sizeof:" + size_type);
            }
            else if (instr.Code == OpCodes.Starg || instr.Code == OpCodes.Starg_S)
            {
                // The operand is converted to int for both starg forms. An unknown index returns
                // without popping, which leaves the stack one entry higher.
                int index = Convert.ToInt32(instr.Operand);
                Argument argo = null;
                arguments.TryGetValue(index, out argo);
                if (argo == null)
                    return;
                // The value is popped only after a matching argument has been found, and is then
                // assigned to it.
                Expression exp = stack.pop(1)[0];
                Assignment assignment = new Assignment(argo, exp);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Stelem)
            {
                // stelem pops array, index and value in that order and stores the value into
                // array[index]; the element type operand is not used.
                Type stelem_type = (Type)instr.Operand;
                Expression[] exps = stack.pop(3);
                Assignment assignment = new Assignment(new Indexer(exps[0], exps[1]), exps[2]);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Stelem_I)
            {
            }
            else if (instr.Code == OpCodes.Stelem_I1)
            {
            }
            else if (instr.Code == OpCodes.Stelem_I2)
            {
            }
            else if (instr.Code == OpCodes.Stelem_I4)
            {
            }
            else if (instr.Code == OpCodes.Stelem_I8)
            {
            }
            else if (instr.Code == OpCodes.Stelem_R4)
            {
            }
            else if (instr.Code == OpCodes.Stelem_R8)
            {
            }
            else if (instr.Code == OpCodes.Stelem_Ref)
            {
                // stelem.ref builds the same array[index] = value assignment.
                Expression[] exps = stack.pop(3);
                Assignment assignment = new Assignment(new Indexer(exps[0], exps[1]), exps[2]);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Stfld)
            {
                // stfld pops the object and then the value, and assigns the value to the field on
                // that object.
                FieldInfo fi = (FieldInfo)instr.Operand;
                Expression[] exps = stack.pop(2);
                Assignment assignment = new Assignment(new Field(exps[0], fi), exps[1]);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Stind_I)
            {
            }
            else if (instr.Code == OpCodes.Stind_I1)
            {
            }
            else if (instr.Code == OpCodes.Stind_I2)
            {
            }
            else if (instr.Code == OpCodes.Stind_I4)
            {
            }
            else if (instr.Code == OpCodes.Stind_I8)
            {
            }
            else if (instr.Code == OpCodes.Stind_R4)
            {
            }
            else if (instr.Code == OpCodes.Stind_R8)
            {
            }
            else if (instr.Code == OpCodes.Stind_Ref)
            {
            }
            else if (instr.Code == OpCodes.Stloc || instr.Code == OpCodes.Stloc_S)
            {
                // The index starts at -1 and is set by operand width: int for stloc, byte for
                // stloc.s.
                int index = -1;
                if (instr.Code == OpCodes.Stloc)
                {
                    index = (int)instr.Operand;
                }
                else if (instr.Code == OpCodes.Stloc_S)
                {
                    index = (byte)instr.Operand;
                }
                // store_loc does the pop and the assignment.
                store_loc(index, stack, statements);
            }
            else if (instr.Code == OpCodes.Stloc_0)
            {
                // stloc.0 through stloc.3 carry their index in the opcode.
                store_loc(0, stack, statements);
            }
            else if (instr.Code == OpCodes.Stloc_1)
            {
                store_loc(1, stack, statements);
            }
            else if (instr.Code == OpCodes.Stloc_2)
            {
                store_loc(2, stack, statements);
            }
            else if (instr.Code == OpCodes.Stloc_3)
            {
                store_loc(3, stack, statements);
            }
            else if (instr.Code == OpCodes.Stobj)
            {
            }
            else if (instr.Code == OpCodes.Stsfld)
            {
                // A non-static field prints a message and returns before popping, so the stack
                // keeps the value.
                FieldInfo fi = (FieldInfo)instr.Operand;
                if (!fi.IsStatic)
                {
                    Rhino.RhinoApp.WriteLine("Field not static.");
                    return;
                }

                Expression exp = stack.pop(1)[0];
                // A static field store needs no object, so only the value is popped.
                Assignment assignment = new Assignment(new Field(fi), exp);
                addStatement(assignment, statements, stack);
            }
            else if (instr.Code == OpCodes.Sub)
            {
                // sub gives left minus right; for example, ldc 5, ldc 3, sub gives 5 - 3.
                Expression[] exp = stack.pop(2);
                BinaryOperator bop = new BinaryOperator(exp[0], exp[1], Operator.BinaryOperator.Subtraction);
                addStatement(stack.push(bop, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Sub_Ovf)
            {
            }
            else if (instr.Code == OpCodes.Sub_Ovf_Un)
            {
            }
            else if (instr.Code == OpCodes.Switch)
            {
            }
            else if (instr.Code == OpCodes.Tailcall)
            {
            }
            else if (instr.Code == OpCodes.Throw)
            {
            }
            else if (instr.Code == OpCodes.Unaligned)
            {
            }
            else if (instr.Code == OpCodes.Unbox)
            {
            }
            else if (instr.Code == OpCodes.Unbox_Any)
            {
            }
            else if (instr.Code == OpCodes.Volatile)
            {
            }
            else if (instr.Code == OpCodes.Xor)
            {
                // xor is mapped to a LogicXor node.
                Expression[] exp = stack.pop(2);
                BinaryOperator bop = new BinaryOperator(exp[0], exp[1], Operator.BinaryOperator.LogicXor);
                addStatement(stack.push(bop, block.Index), statements, stack);
            }
        }

        /// <summary>
        /// Pops one value and assigns it to the local at var_index; a local is not a StackVariable,
        /// so addStatement stops aggregation.
        /// </summary>
        public void store_loc(int var_index, CILStack2 stack, List<Statement> stmts)
        {
            Expression last_top = stack.pop(1)[0];

            Variable var = null;
            // TryGetValue leaves var null when no local has this index.
            variables.TryGetValue(var_index, out var);
            Assignment assignment = new Assignment(var, last_top);
            addStatement(assignment, stmts, stack);
        }

        /// <summary>
        /// Pushes the local at var_index onto the stack. The address flag selects between two
        /// branches that both push the same Variable, so ldloc and ldloca give the same output.
        /// </summary>
        public void load_loc(int var_index, bool address, CILStack2 stack, BasicBlock block, List<Statement> stmts)
        {
            Variable var = null;
            variables.TryGetValue(var_index, out var);

            if (address)
            {
                Assignment assignment = stack.push(var, block.Index);
                addStatement(assignment, stmts, stack);
            }
            else
            {
                Assignment assignment = stack.push(var, block.Index);
                addStatement(assignment, stmts, stack);
            }
        }

        /// <summary>
        /// Pushes the argument at arg_index, where slot 0 is the declaring type for instance
        /// methods. An unknown slot throws ArgumentException, which passes out of doit, whereas
        /// starg with an unknown slot returns quietly.
        /// </summary>
        public void load_arg(int arg_index, CILStack2 stack, BasicBlock block, List<Statement> stmts)
        {
            Argument arg = null;
            arguments.TryGetValue(arg_index, out arg);
            if (arg == null)
                throw new System.ArgumentException("argument out of range.");
            Assignment assignment = stack.push(arg, block.Index);
            addStatement(assignment, stmts, stack);
        }

        /// <summary>
        /// Builds argument and local tables from the method's metadata, with the same slot and
        /// LocalIndex rules as doit. It fills local dictionaries rather than the shared fields, so
        /// it does not change the state used by processInstruction.
        /// </summary>
        public void createThreeAddressCode(MethodData md)
        {
            List<ILInstruction> instr = md.Instructions;

            // These locals shadow the class fields of the same purpose, so the variables and
            // arguments fields are left untouched.
            Dictionary<int, Variable> variables = new Dictionary<int, Variable>();
            Dictionary<int, Argument> args = new Dictionary<int, Argument>();

            // As in doit, instance methods reserve slot 0 and shift declared parameters up by one.
            int arg_offset = 0;
            if (!md.Method.IsStatic)
            {
                args.Add(0, new Argument(0, md.Method.DeclaringType));
                arg_offset = 1;
            }
            ParameterInfo[] method_args = md.Method.GetParameters();
            if (method_args != null && method_args.Length != 0)
            {
                for (int i = 0; i < method_args.Length; i++)
                {
                    ParameterInfo p = method_args[i];
                    Argument arg = new Argument(p.Position + arg_offset, p.ParameterType);
                    args.Add(arg.Index, arg);
                }
            }

            IList<LocalVariableInfo> local_variables = md.Method.GetMethodBody().LocalVariables;
            if (local_variables != null && local_variables.Count != 0)
            {
                for (int i = 0; i < local_variables.Count; i++)
                {
                    LocalVariableInfo vi = local_variables[i];
                    Variable var = new Variable(vi.LocalIndex, vi.LocalType);
                    variables.Add(var.Index, var);
                }
            }

            CILStack stack = new CILStack(5);

            int[] instr_to_block_index = new int[md.BasicBlocks.Count];

            for (int i = 0; i < instr_to_block_index.Length; i++)
            {
                BasicBlock bl = md.BasicBlocks[i];
                List<ILInstruction> il = bl.Instructions;
                for (int j = 0; j < il.Count; j++)
                {
                    ILInstruction ilx = il[j];
                }
            }
        }
    }
}
