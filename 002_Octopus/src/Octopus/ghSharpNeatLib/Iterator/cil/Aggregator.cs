/*
 * Translates the IL of one method, already split into basic blocks, into a list of expression
 * statements per block by simulating the evaluation stack. doit first calls verifyStack, which
 * walks the blocks breadth-first from block 0 and uses getInstructionStackChanges to turn each
 * instruction's pops and pushes into an entry and exit stack height per block. It then builds
 * argument and local-variable tables keyed by slot index. For each block it seeds a fresh
 * CILStack2 with the entry height and hands every instruction to processInstruction, which pops
 * operand expressions, builds operator, call, field or array nodes, and pushes them back or
 * records them through addStatement. The variables, arguments and method fields are set by doit
 * and read by the per-instruction helpers, so doit must run before those helpers are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using System.Reflection;
using System.Reflection.Emit;
using Octopus.ghSharpNeatLib.Iterator.cil.expr;
namespace Octopus.ghSharpNeatLib.Iterator.cil
{
    /// <summary>
    /// Keeps the tables for the method currently being translated; each doit call replaces method,
    /// variables and arguments, so one instance can process several methods one after another.
    /// </summary>
    public class Aggregator
    {
        
        /// <summary>
        /// Writes one Rhino command-line line for each opcode whose pop or push count depends on
        /// its operand, found by reflection over the public static fields of OpCodes. An opcode
        /// that is both Varpop and Varpush is printed twice. These are the opcodes that need the
        /// operand-based branches in getInstructionStackChanges.
        /// </summary>
        public static void getStackBehavoir()
        {
            FieldInfo[] fi = typeof(OpCodes).GetFields(BindingFlags.Static | BindingFlags.Public);            
            foreach (FieldInfo xym in fi)
            {                
                // The type test skips any public static field of OpCodes that is not an OpCode
                // before the cast below.
                if (xym.FieldType.Equals(typeof(OpCode)))
                {
                    // The fields are static, so GetValue takes null as the instance.
                    OpCode opc = (OpCode)xym.GetValue(null);
                    if (opc.StackBehaviourPop == StackBehaviour.Varpop)
                    {
                        RhinoApp.WriteLine("VARPOP:" + opc.ToString());
                    }
                    if (opc.StackBehaviourPush == StackBehaviour.Varpush)
                    {
                        RhinoApp.WriteLine("VARPUSH:" + opc.ToString());
                    }
                }                
            }   
        }

        /// <summary>
        /// Local slots of the method being translated, keyed by LocalVariableInfo.LocalIndex so
        /// ldloc and stloc operands index it directly; rebuilt on each doit call.
        /// </summary>
        private Dictionary<int, Variable> variables;
        /// <summary>
        /// Argument slots keyed by IL argument index: for an instance method slot 0 is the instance
        /// and the declared parameters follow from 1; for a static method parameters start at 0.
        /// </summary>
        private Dictionary<int, Argument> arguments;

        /// <summary>
        /// Set by doit and read by the ret handling in processInstruction for the return type, so
        /// ret cannot be processed before doit has set it.
        /// </summary>
        protected MethodData method;

        public Aggregator()
        {            
        }

        /// <summary>
        /// Returns how many stack slots one instruction removes and adds, read from its OpCode's
        /// StackBehaviourPop and StackBehaviourPush. Fixed behaviours map straight to counts;
        /// Varpop and Varpush are resolved from the operand or the enclosing method's return type.
        /// Example: callvirt to an instance method with two parameters that returns int gives pop 2
        /// + 1 = 3 and push 1, a net change of -2. Opcodes whose variable count is not resolved
        /// here (calli and any other) count as 0 and only log a line.
        /// </summary>
        public void getInstructionStackChanges(ILDecompile.ILInstruction instr, Type method_return_type, out int stack_pop, out int stack_push)
        {
            // Both outputs start at zero, so Pop0, Push0 and every behaviour that reaches a
            // default case count as no change.
            stack_pop = 0;
            stack_push = 0;
            var pop_code = instr.Code.StackBehaviourPop;
            switch (pop_code)
            {
                case StackBehaviour.Pop1:
                case StackBehaviour.Popi:
                case StackBehaviour.Popref:
                    // One operand popped, whatever its type.
                    stack_pop = 1;
                    break;
                case StackBehaviour.Pop1_pop1:
                case StackBehaviour.Popi_pop1:
                case StackBehaviour.Popi_popi:
                case StackBehaviour.Popi_popi8:
                case StackBehaviour.Popi_popr4:
                case StackBehaviour.Popi_popr8:
                case StackBehaviour.Popref_pop1:
                case StackBehaviour.Popref_popi:
                    // Every two-operand shape pops exactly 2, whatever its operand types.
                    stack_pop = 2;
                    break;
                case StackBehaviour.Popi_popi_popi:
                case StackBehaviour.Popref_popi_popi:
                case StackBehaviour.Popref_popi_popi8:
                case StackBehaviour.Popref_popi_popr4:
                case StackBehaviour.Popref_popi_popr8:
                case StackBehaviour.Popref_popi_popref:
                case StackBehaviour.Popref_popi_pop1:
                    // Three-operand shapes, such as an array store of array, index and value, pop
                    // 3.
                    stack_pop = 3;
                    break;
                case StackBehaviour.Varpop:
                    if (instr.Code == OpCodes.Call || instr.Code == OpCodes.Callvirt)
                    {
                        // For call and callvirt the operand is the target method; each declared
                        // parameter is one slot.
                        MethodBase mb = (MethodBase)instr.Operand;
                        stack_pop = stack_pop + mb.GetParameters().Length;
                        // An instance method also pops its instance reference, which sits below
                        // the arguments.
                        if (!mb.IsStatic)
                            stack_pop = stack_pop + 1;

                    }
                    else if (instr.Code == OpCodes.Calli)
                    {
                        RhinoApp.WriteLine("@@ TODO: CALLI POP");
                    }
                    else if (instr.Code == OpCodes.Newobj)
                    {
                        // newobj creates the instance itself, so only the constructor parameters
                        // are popped; its push of the new object comes from its Pushref behaviour
                        // in the second switch.
                        ConstructorInfo ci = (ConstructorInfo)instr.Operand;
                        stack_pop = stack_pop + ci.GetParameters().Length;
                    }
                    else if (instr.Code == OpCodes.Ret)
                    {
                        // The pop of ret depends on the enclosing method, passed in as
                        // method_return_type: one value for a non-void method, none for void.
                        if (!method_return_type.Equals(typeof(void)))
                            stack_pop = stack_pop + 1;
                    }
                    else
                    {
                        // Any other Varpop opcode keeps stack_pop at 0; the message is only
                        // logged.
                        RhinoApp.WriteLine("uncovered VARPOP instruction:" + instr.GetCode());
                    }
                    break;
                case StackBehaviour.Pop0:
                    break;
                default:
                    break;
            }
            var push_code = instr.Code.StackBehaviourPush;
            switch (push_code)
            {
                // Any single push counts 1 regardless of its type.
                case StackBehaviour.Push1:
                case StackBehaviour.Pushi:
                case StackBehaviour.Pushi8:
                case StackBehaviour.Pushr4:
                case StackBehaviour.Pushr8:
                case StackBehaviour.Pushref:
                    stack_push = 1;
                    break;
                case StackBehaviour.Push1_push1:
                    // dup has Push1_push1 and Pop1, so its net change is +1.
                    stack_push = 2;
                    break;
                case StackBehaviour.Varpush:
                    // A call pushes its return value, if any.
                    if (instr.Code == OpCodes.Call || instr.Code == OpCodes.Callvirt)
                    {
                        MethodBase mb = (MethodBase)instr.Operand;
                        // A constructor reached by call is a ConstructorInfo, not a MethodInfo, so
                        // it pushes nothing here and is only logged.
                        if (mb is MethodInfo)
                        {
                            // A void method leaves stack_push at 0; any other return type pushes
                            // one value.
                            if (!((MethodInfo)mb).ReturnType.Equals(typeof(void)))
                            {
                                stack_push = 1;
                            }
                        }
                        else
                        {
                            RhinoApp.WriteLine("uncovered method push:" + mb.GetType());
                        }
                    }
                    else if (instr.Code == OpCodes.Calli)
                    {
                        RhinoApp.WriteLine("@@ TODO: CALLI PUSH");
                    }
                    else
                    {
                        // Any other Varpush opcode keeps stack_push at 0.
                        RhinoApp.WriteLine("uncovered VARPUSH instruction:" + instr.GetCode());
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Computes the stack height at entry and at exit of every basic block, with both arrays
        /// indexed by BasicBlock.Index, so block indexes must lie in 0..Count-1. Blocks are visited
        /// breadth-first from block 0 along Successors; a block's exit height is its entry height
        /// plus the sum of push minus pop over its instructions. Example: a block of ldc.i4.1,
        /// ldc.i4.2, add, brtrue entered at 0 changes by +1 +1 -1 -1 = 0 and exits at 0.
        /// Disagreeing heights throw ArgumentException.
        /// </summary>
        public void verifyStack(MethodData md, out int[] block_stack_entry_height, out int[] block_stack_exit_height)
        {
            List<BasicBlock> bbs = md.BasicBlocks;            
            block_stack_entry_height = new int[bbs.Count];
            // Stays -1 for any block the walk never reaches; the entry height of such a block
            // stays 0.
            block_stack_exit_height = new int[bbs.Count]; //stack AFTER executing the block.

            for (int i = 0; i < bbs.Count; i++)
            {
                // -1 marks an exit height not yet computed; the checks below count only other
                // values as known.
                block_stack_exit_height[i] = -1;
            }

            // Holds the indexes of blocks already queued, so a successor seen from several
            // predecessors is queued only once.
            HashSet<int> reached = new HashSet<int>();
            Queue<BasicBlock> toCalculate = new Queue<BasicBlock>();

            toCalculate.Enqueue(bbs[0]);
            while (toCalculate.Count != 0)
            {                
                BasicBlock entering_block = toCalculate.Dequeue();
                // Sum of push minus pop over the block, independent of where it is entered from.
                int stack_height_change = 0; //total stack change of block.
                List<ILDecompile.ILInstruction> block_instructions = entering_block.Instructions;
                for (int i = 0; i < block_instructions.Count; i++)
                {
                    int pop_stack =0 ;
                    int push_stack = 0;
                    // md.ReturnType is passed so that ret inside this block pops a value only for
                    // a non-void method.
                    this.getInstructionStackChanges(block_instructions[i], md.ReturnType, out pop_stack, out push_stack);                    
                    int x = push_stack - pop_stack;
                    stack_height_change = stack_height_change + x;                    
                }
                int entry_height = 0;
                // A block with no predecessors, such as the method entry, starts with an empty
                // stack.
                if (entering_block.Predecessors.Count == 0)
                {
                    entry_height = 0;
                }
                else
                {
                    // Stays -1 until a predecessor with a known exit height is found; if none has
                    // one yet, the entry height is left at -1.
                    int test_entry = -1;
                    for (int i = 0; i < entering_block.Predecessors.Count; i++)
                    {
                        // Each predecessor's exit height is read by its Index; those still at -1
                        // are skipped.
                        int sorry = entering_block.Predecessors[i].Index;
                        int asscheck_entery = block_stack_exit_height[sorry];
                        if (asscheck_entery != -1) //that means that it is proccessed.
                        {
                            // All known predecessor exit heights must be equal, since control can
                            // arrive from any of them.
                            if (test_entry != -1 && asscheck_entery != test_entry)
                            {
                                throw new System.ArgumentException("Stack size of predecessors not equal");                                
                            }
                            test_entry = asscheck_entery;
                        }                        
                    }
                    entry_height = test_entry;
                }
                block_stack_entry_height[entering_block.Index] = entry_height;
                // Example: entry 1 with a block change of -1 gives exit 0.
                block_stack_exit_height[entering_block.Index] = block_stack_entry_height[entering_block.Index] + stack_height_change;

                List<BasicBlock> successors = entering_block.Successors;
                for (int i = 0; i < successors.Count; i++)
                {
                    BasicBlock nb = successors[i];
                    // The first time a successor is seen it is queued; later sightings only check
                    // consistency.
                    if (!reached.Contains(nb.Index))
                    {
                        reached.Add(nb.Index);
                        toCalculate.Enqueue(nb);
                    }
                    else
                    {
                        // Only when the successor already has an exit height, i.e. has been
                        // processed, its entry height must equal this block's exit height.
                        if (block_stack_exit_height[nb.Index] != -1 && block_stack_entry_height[nb.Index] != block_stack_exit_height[entering_block.Index])
                        {
                            throw new System.ArgumentException("Stack size of predecessors not equal");                            
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// Translates md block by block and writes the resulting statements to the Rhino command
        /// line. The order is fixed: stack heights first, because each block's stack is seeded with
        /// its entry height, then the argument and local tables, which load_arg, load_loc and
        /// store_loc read, and only then the instructions. Throws ArgumentException when
        /// verifyStack finds predecessors with different stack heights.
        /// </summary>
        public void doit(MethodData md)
        {
            // Needed by the ret branch of processInstruction for the return type.
            this.method = md;
            
            List<BasicBlock> blocks = md.BasicBlocks;
            int[] block_entry_height = null;
            int[] block_exit_height = null;

            // Throws before any table is built if the stack heights of the blocks disagree.
            this.verifyStack(md, out block_entry_height, out block_exit_height);            
            
            // Fresh tables per call, so slots from a previously processed method never leak into
            // this one.
            variables = new Dictionary<int, Variable>();
            arguments = new Dictionary<int, Argument>();
            // Slot 0 of an instance method is the instance reference, of the declaring type.
            if (!md.Method.IsStatic)
                arguments.Add(0, new Argument(0, md.Method.DeclaringType));
            // Each parameter goes to its IL slot. Example: for an instance method with parameters
            // (int a, double b), slot 0 is the declaring type, a is slot 1 and b is slot 2; for a
            // static method they are 0 and 1.
            ParameterInfo[] parameters = md.Method.GetParameters();
            if (parameters != null && parameters.Length != 0)
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    ParameterInfo pi = parameters[i];
                    // Parameters are keyed by their argument slot: ParameterInfo.Position, after
                    // the instance reference of an instance method.
                    Argument arg = new Argument(pi.Position + (md.Method.IsStatic ? 0 : 1), pi.ParameterType);
                    arguments.Add(arg.Index, arg);
                }                
            }
            // Locals are keyed by LocalIndex, the number used by ldloc and stloc operands.
            IList<LocalVariableInfo> local_vars = md.Method.GetMethodBody().LocalVariables;
                        
            if (local_vars != null && local_vars.Count != 0)
            {                
                for (int i =0; i < local_vars.Count; i++)
                {
                    LocalVariableInfo vi = local_vars[i];
                    Variable lv = new Variable(vi.LocalIndex, vi.LocalType);
                    variables.Add(lv.Index, lv);
                }                
            }

            
            // Blocks are translated in list order, each with its own stack and statement list, so
            // no statements are shared between blocks.
            for (int i = 0; i < blocks.Count; i++)
            {
                // "Entry stack"
                BasicBlock block = blocks[i];
                
                
                int block_entry = block_entry_height[block.Index];
                int block_exit = block_exit_height[block.Index];
                // A new CILStack2 per block; setupEntry receives the entry height from verifyStack
                // and the block index before any instruction of the block runs.
                CILStack2 stack = new CILStack2(10);
                stack.setupEntry(block_entry, block.Index);

                List<Statement> block_statements = new List<Statement>();
                // Logs the block index and its entry stack height.
                RhinoApp.WriteLine("Gen block: " + block.Index + " " + block_entry);
                for (int j = 0; j < block.Instructions.Count; j++)
                {                    
                    // Statements are appended in instruction order, which is the order they are
                    // printed in.
                    this.processInstruction(block.Instructions[j], block, block_statements, stack);
                }
                /* REMOVE UNNEEDED*/
                List<Statement> clean = new List<Statement>();
                // Drops statements marked Unneeded, for instance pushes whose value a later pop
                // instruction discards.
                for (int kk = 0; kk < block_statements.Count;kk++ )
                {
                    if (!block_statements[kk].Unneeded)
                        clean.Add(block_statements[kk]);
                }
                for (int kk = 0; kk < clean.Count; kk++)
                {
                    // Numbering restarts at 0 for each block and counts only the kept statements.
                    RhinoApp.WriteLine("[" + kk + "] " + clean[kk].ToString());
                }
            }
        }

        /// <summary>
        /// Appends stmt and then calls stopAggregation on the stack, except when stmt is an
        /// assignment whose target is a StackVariable. So pushes of temporary values keep
        /// aggregating, while stores to locals, arguments, fields or array elements, and jumps,
        /// calls and returns, end it.
        /// </summary>
        public void addStatement(Statement stmt, List<Statement> stmts, CILStack2 stack)
        {
            stmts.Add(stmt);
            if (stmt is Assignment)
            {
                Expression lhs = ((Assignment)stmt).LHS;
                if (!(lhs is StackVariable))                
                    stack.stopAggregation(); 
            }
            else
            {
                stack.stopAggregation();
            }

        }

        /// <summary>
        /// Translates one instruction by comparing its OpCode against a chain of cases; an opcode
        /// matched by none of them changes neither the stack nor the statement list. The branches
        /// use element 0 of stack.pop(n) as the first operand pushed: a call's instance is ops[0],
        /// and sub becomes op[0] - op[1]. Most branches push the built expression and record the
        /// Assignment returned by push, so each intermediate value appears as a statement.
        /// </summary>
        public void processInstruction(ILDecompile.ILInstruction instr, BasicBlock block, List<Statement> statements, CILStack2 stack)
        {
            if (instr.Code == OpCodes.Add)
            {
                Expression[] op = stack.pop(2);
                // Example: ldarg.1, ldarg.2, add pops the two argument expressions and pushes one
                // Addition node with arg1 on the left.
                Assignment tmp = stack.push(new BinaryOperator(op[0], op[1], Operator.BinaryOperator.Addition), block.Index);
                this.addStatement(tmp, statements, stack);
            }
            else if (instr.Code == OpCodes.Add_Ovf)
            {
                // The overflow-checked and unsigned forms build the same Addition node as add.
                Expression[] op = stack.pop(2);
                Assignment tmp = stack.push(new BinaryOperator(op[0], op[1], Operator.BinaryOperator.Addition), block.Index);
                this.addStatement(tmp, statements, stack);
            }
            else if (instr.Code == OpCodes.Add_Ovf_Un)
            {
                Expression[] op = stack.pop(2);
                Assignment tmp = stack.push(new BinaryOperator(op[0], op[1], Operator.BinaryOperator.Addition), block.Index);
                this.addStatement(tmp, statements, stack);
            }
            else if (instr.Code == OpCodes.And)
            {
                Expression[] op = stack.pop(2);
                Assignment tmp = stack.push(new BinaryOperator(op[0], op[1], Operator.BinaryOperator.And), block.Index);
                this.addStatement(tmp, statements, stack);
            }
            else if (instr.Code == OpCodes.Beq || instr.Code == OpCodes.Beq_S)
            {
                // The branch target is taken from the operand as is, an absolute offset as for
                // every branch handled here.
                int jmp_to = (int)instr.Operand;
                Expression[] op = stack.pop(2);
                // beq jumps when op[0] equals op[1]; the comparison is recorded as a
                // ConditionalJump and nothing is pushed.
                ConditionalJump cj = new ConditionalJump(new BinaryOperator(op[0], op[1], Operator.BinaryOperator.Equal), jmp_to);
                this.addStatement(cj, statements, stack);
            }
            else if (instr.Code == OpCodes.Bge || instr.Code == OpCodes.Bge_S)
            {
                int jmp_to = (int)instr.Operand;
                Expression[] op = stack.pop(2);
                ConditionalJump cj = new ConditionalJump(new BinaryOperator(op[0], op[1], Operator.BinaryOperator.GreaterEq), jmp_to);
                this.addStatement(cj, statements, stack);
            }
            else if (instr.Code == OpCodes.Bgt || instr.Code == OpCodes.Bgt_S)
            {
                int jmp_to = (int)instr.Operand;
                Expression[] op = stack.pop(2);
                ConditionalJump cj = new ConditionalJump(new BinaryOperator(op[0], op[1], Operator.BinaryOperator.Greater), jmp_to);
                this.addStatement(cj, statements, stack);                
            }
            else if (instr.Code == OpCodes.Ble || instr.Code == OpCodes.Ble_S)
            {
                int jmp_to = (int)instr.Operand;
                Expression[] op = stack.pop(2);
                ConditionalJump cj = new ConditionalJump(new BinaryOperator(op[0], op[1], Operator.BinaryOperator.SmallerEq), jmp_to);
                this.addStatement(cj, statements, stack);       
            }
            else if (instr.Code == OpCodes.Blt || instr.Code == OpCodes.Blt_S)
            {
                int jmp_to = (int)instr.Operand;
                Expression[] op = stack.pop(2);
                ConditionalJump cj = new ConditionalJump(new BinaryOperator(op[0], op[1], Operator.BinaryOperator.Smaller), jmp_to);
                this.addStatement(cj, statements, stack);                
            }
            else if (instr.Code == OpCodes.Bne_Un || instr.Code == OpCodes.Bne_Un_S)
            {
                // bne.un becomes a NotEqual comparison of the two popped values.
                int jmp_to = (int)instr.Operand;
                Expression[] op = stack.pop(2);
                ConditionalJump cj = new ConditionalJump(new BinaryOperator(op[0], op[1], Operator.BinaryOperator.NotEqual), jmp_to);
                this.addStatement(cj, statements, stack);                 
            }
            else if (instr.Code == OpCodes.Box)
            {
                // box pops the value and pushes a Box node carrying the boxed type from the
                // operand.
                Type boxed = (Type)instr.Operand;
                Expression op = stack.pop(1)[0];
                Box b = new Box(op, boxed);
                Assignment tmp = stack.push(b, block.Index);
                this.addStatement(tmp, statements, stack);                
            }
            else if (instr.Code == OpCodes.Br || instr.Code == OpCodes.Br_S)
            {
                // An unconditional jump pops nothing; as a statement that is not an Assignment, it
                // ends aggregation.
                Goto n = new Goto((int)instr.Operand);
                this.addStatement(n, statements, stack);                
            }
            else if (instr.Code == OpCodes.Brfalse || instr.Code == OpCodes.Brfalse_S)
            {
                int to;
                if (instr.Code == OpCodes.Brfalse)
                {
                    to = (int)instr.Operand;
                } else if (instr.Code == OpCodes.Brfalse_S)
                {
                    // Branch targets of both forms are absolute offsets, as for every other branch.
                    to = (int)instr.Operand;
                } else
                {
                    to = -1;
                }
                // brfalse is recorded as a jump taken when the popped value equals
                // Constant(false).
                ConditionalJump cj = new ConditionalJump(new BinaryOperator(stack.pop(1)[0], new Constant(false), Operator.BinaryOperator.Equal), to);
                this.addStatement(cj, statements, stack);
            }
            else if (instr.Code == OpCodes.Brtrue || instr.Code == OpCodes.Brtrue_S)
            {                
                int to = (int)instr.Operand;
                // brtrue is recorded as a jump taken when the popped value equals Constant(true).
                ConditionalJump cj = new ConditionalJump(new BinaryOperator(stack.pop(1)[0], new Constant(true), Operator.BinaryOperator.Equal), to);
                this.addStatement(cj, statements, stack);
            }
            else if (instr.Code == OpCodes.Call || instr.Code == OpCodes.Callvirt)
            {
                // The operand is the target method or constructor.
                MethodBase mbn = (MethodBase)instr.Operand;
                ParameterInfo[] parameters = mbn.GetParameters();
                List<Expression> operands = new List<Expression>();
                // Example: an instance method with 2 parameters pops 3 values; ops[0] is the
                // instance and ops[1] and ops[2] become the call operands in parameter order.
                int total_pop = parameters.Length;
                int starting = 0;
                if (!mbn.IsStatic) //instance method
                {
                    total_pop = total_pop + 1;
                    starting = 1;
                }

                Expression[] ops = stack.pop(total_pop);
                for (int i = starting; i < total_pop; i++)
                {
                    operands.Add(ops[i]);
                }
                Expression asso = null;
                // asso stays null for a static method, so the MethodCall carries no instance.
                if (!mbn.IsStatic)
                {
                    asso = ops[0];
                }
                MethodCall call = new MethodCall(asso, mbn, operands);
                // A non-void result is pushed so later instructions can use it; a void call is
                // recorded directly as a statement.
                if (mbn is MethodInfo)
                {
                    if (!((MethodInfo)mbn).ReturnType.Equals(typeof(void)))
                    {
                        Assignment tmp = stack.push(call, block.Index);
                        this.addStatement(tmp, statements, stack);  
                    }
                    else
                    {
                        this.addStatement(call, statements, stack);                        
                    }
                }
                else if (mbn is ConstructorInfo)
                {
                    NewObject nobj = new NewObject((ConstructorInfo)mbn, operands);
                    if (asso is Assignable)
                    {
                        Assignment asnewobj = new Assignment((Assignable)asso, nobj);
                        this.addStatement(asnewobj, statements, stack);                        
                    }
                    else
                    {
                        // Otherwise the popped operands are dropped and only a line is logged.
                        Rhino.RhinoApp.WriteLine("cant do that for you.");
                    }
                }
                else
                {
                    Rhino.RhinoApp.WriteLine("no supported call argument type.");
                }
            }
            else if (instr.Code == OpCodes.Ceq)
            {
                Expression[] op = stack.pop(2);
                // ceq pushes 1 when the operands are equal and 0 otherwise, as a conditional
                // expression.
                TenaryOperator tnr = new TenaryOperator(new BinaryOperator(op[0], op[1], Operator.BinaryOperator.Equal), new Constant(1), new Constant(0));                
                this.addStatement(stack.push(tnr, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Cgt)
            {
                Expression[] op = stack.pop(2);
                // cgt pushes 1 when op[0] > op[1], else 0.
                TenaryOperator tnr = new TenaryOperator(new BinaryOperator(op[0], op[1], Operator.BinaryOperator.Greater), new Constant(1), new Constant(0));
                this.addStatement(stack.push(tnr, block.Index), statements, stack);                
            }
            else if (instr.Code == OpCodes.Clt)
            {
                Expression[] op = stack.pop(2);
                // clt pushes 1 when op[0] < op[1], else 0.
                TenaryOperator tnr = new TenaryOperator(new BinaryOperator(op[0], op[1], Operator.BinaryOperator.Smaller), new Constant(1), new Constant(0));
                this.addStatement(stack.push(tnr, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Div)
            {
                Expression[] op = stack.pop(2);
                // div builds op[0] / op[1].
                Assignment tmp = stack.push(new BinaryOperator(op[0], op[1], Operator.BinaryOperator.Divide), block.Index);
                this.addStatement(tmp, statements, stack); ;
            }
            else if (instr.Code == OpCodes.Dup)
            {
                // dup pushes a Dup node wrapping the current top without popping it; the returned
                // Assignment is not passed to addStatement, so no statement is recorded and
                // aggregation is not stopped.
                Assignment asn = stack.push(new Dup(stack.top()), block.Index);                                
            }
            else if (instr.Code == OpCodes.Initobj)
            {
                Type type = (Type)instr.Operand;
                // initobj pops the address of the value to initialise and builds an InitObject for
                // the operand type.
                Expression op = stack.pop(1)[0];
                InitObject init = new InitObject(op, type);                
                if (op is Assignable)
                {
                    Assignment asstmp = new Assignment((Assignable)op, init);                    
                    // For an Assignable target the InitObject node is appended directly, without
                    // addStatement, so stopAggregation is not called on this path.
                    statements.Add(init);
                } else
                {
                    // Other targets go through addStatement, which ends aggregation.
                    this.addStatement(init, statements, stack);
                }
            }
            else if (instr.Code == OpCodes.Ldarg) {
                // The long form carries an int index; the fixed forms below pass their slot number
                // directly.
                int index = (int)instr.Operand;
                this.load_arg(index, stack, block, statements);
            } else if (instr.Code == OpCodes.Ldarg_0)
            {
                this.load_arg(0, stack, block, statements);
            }
            else if (instr.Code == OpCodes.Ldarg_1)
            {
                
                this.load_arg(1, stack, block, statements);
            }
            else if (instr.Code == OpCodes.Ldarg_2)
            {
                
                this.load_arg(2, stack, block, statements);
            }
            else if (instr.Code == OpCodes.Ldarg_3)
            {
                
                this.load_arg(3, stack, block, statements);
            }
            else if (instr.Code == OpCodes.Ldarg_S)
            {
                // The short ldarg operand is an unsigned byte, as for the short local loads.
                int index = (byte)instr.Operand;
                // Example: ldarg.s with operand 4 loads argument slot 4 through the table built in
                // doit.
                this.load_arg(index, stack, block, statements);
            }
            else if (instr.Code == OpCodes.Ldc_I4)
            {
                // ldc.i4 pushes its int operand as a Constant.
                int value = (int)instr.Operand;
                this.addStatement(stack.push(new Constant(value), block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_I4_0)
            {
                this.addStatement(stack.push(new Constant(0), block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_I4_1)
            {
                this.addStatement(stack.push(new Constant(1), block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_I4_2)
            {
                this.addStatement(stack.push(new Constant(2), block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_I4_3)
            {
                this.addStatement(stack.push(new Constant(3), block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_I4_4)
            {
                this.addStatement(stack.push(new Constant(4), block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_I4_5)
            {
                this.addStatement(stack.push(new Constant(5), block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_I4_6)
            {
                this.addStatement(stack.push(new Constant(6), block.Index), statements, stack);                
            }
            else if (instr.Code == OpCodes.Ldc_I4_7)
            {
                this.addStatement(stack.push(new Constant(7), block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_I4_8)
            {
                this.addStatement(stack.push(new Constant(8), block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_I4_M1)
            {
                // ldc.i4.m1 pushes -1.
                this.addStatement(stack.push(new Constant(-1), block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_I4_S)
            {
                // The short form's operand is a signed byte, so an operand of -1 yields
                // Constant(-1) rather than 255.
                int op = (sbyte)instr.Operand;
                this.addStatement(stack.push(new Constant(op), block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_I8)
            {
                // The wide integer and floating constants keep their CLR type inside the Constant.
                long op = (long)instr.Operand;
                this.addStatement(stack.push(new Constant(op), block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_R4)
            {
                float op = (float)instr.Operand;
                this.addStatement(stack.push(new Constant(op), block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldc_R8)
            {
                double op = (double)instr.Operand;
                this.addStatement(stack.push(new Constant(op), block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldelem)
            {
                // The element type operand is read, but the Indexer node carries only the array
                // expression and the index.
                Type type = (Type)instr.Operand;
                Expression[] ops = stack.pop(2);
                // ops[0] is the array and ops[1] the index, pushed in that order.
                Indexer ind = new Indexer(ops[0], ops[1]);
                this.addStatement(stack.push(ind, block.Index), statements, stack);

            }
            else if (instr.Code == OpCodes.Ldelem_I)
            {
                // Every typed ldelem form builds the same Indexer(array, index) node; the element
                // type is not recorded.
                Expression[] ops = stack.pop(2);
                Indexer ind = new Indexer(ops[0], ops[1]);
                this.addStatement(stack.push(ind, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldelem_I1)
            {
                Expression[] ops = stack.pop(2);
                Indexer ind = new Indexer(ops[0], ops[1]);
                this.addStatement(stack.push(ind, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldelem_I2)
            {
                Expression[] ops = stack.pop(2);
                Indexer ind = new Indexer(ops[0], ops[1]);
                this.addStatement(stack.push(ind, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldelem_I4)
            {
                Expression[] ops = stack.pop(2);
                Indexer ind = new Indexer(ops[0], ops[1]);
                this.addStatement(stack.push(ind, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldelem_I8)
            {
                Expression[] ops = stack.pop(2);
                Indexer ind = new Indexer(ops[0], ops[1]);
                this.addStatement(stack.push(ind, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldelem_R4)
            {
                Expression[] ops = stack.pop(2);
                Indexer ind = new Indexer(ops[0], ops[1]);
                this.addStatement(stack.push(ind, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldelem_R8)
            {
                Expression[] ops = stack.pop(2);
                Indexer ind = new Indexer(ops[0], ops[1]);
                this.addStatement(stack.push(ind, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldelem_Ref)
            {
                Expression[] ops = stack.pop(2);
                Indexer ind = new Indexer(ops[0], ops[1]);
                this.addStatement(stack.push(ind, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldelem_U1)
            {
                Expression[] ops = stack.pop(2);
                Indexer ind = new Indexer(ops[0], ops[1]);
                this.addStatement(stack.push(ind, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldelem_U2)
            {
                Expression[] ops = stack.pop(2);
                Indexer ind = new Indexer(ops[0], ops[1]);
                this.addStatement(stack.push(ind, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldelem_U4)
            {
                Expression[] ops = stack.pop(2);
                Indexer ind = new Indexer(ops[0], ops[1]);
                this.addStatement(stack.push(ind, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Ldfld)
            {                
                // ldfld pops the object expression and pushes a Field node for that object and
                // field.
                FieldInfo fi = (FieldInfo)instr.Operand;
                Expression op = stack.pop(1)[0];
                Field f = new Field(op, fi);
                Assignment tmp = stack.push(f, block.Index);
                this.addStatement(tmp, statements, stack);
            }
            else if (instr.Code == OpCodes.Ldloc || instr.Code == OpCodes.Ldloc_S)
            {
                int index = -1;
                if (instr.Code == OpCodes.Ldloc)
                {
                    // The long form carries an int index, the short form an unsigned byte.
                    index = (int)instr.Operand;                    
                } else if ( instr.Code == OpCodes.Ldloc_S) {
                    index = (byte)instr.Operand;
                }

                // false requests the value of the local rather than its address.
                this.load_loc(index, false, stack, block, statements);               
            }
            else if (instr.Code == OpCodes.Ldloc_0)
            {                
                this.load_loc(0, false, stack, block, statements);
            }
            else if (instr.Code == OpCodes.Ldloc_1)
            {                
                this.load_loc(1, false, stack, block, statements);
            }
            else if (instr.Code == OpCodes.Ldloc_2)
            {                
                this.load_loc(2, false, stack, block, statements);
            }
            else if (instr.Code == OpCodes.Ldloc_3)
            {                
                this.load_loc(3, false, stack, block, statements);
            }
            else if (instr.Code == OpCodes.Ldloca || instr.Code == OpCodes.Ldloca_S)
            {
                // ldloca and ldloca.s push the same Variable node as ldloc, since load_loc handles
                // both flag values alike.
                int index = -1;
                if (instr.Code == OpCodes.Ldloca)
                {
                     index = (int)instr.Operand;                     
                } else  {
                     index = (byte)instr.Operand;
                }
                this.load_loc(index, true, stack, block, statements);
            }
            else if (instr.Code == OpCodes.Ldnull)
            {
                // ldnull pushes Constant(null).
                Assignment tmp = stack.push(new Constant(null), block.Index);
                this.addStatement(tmp, statements, stack);
            }
            else if (instr.Code == OpCodes.Ldsfld)
            {
                // A static field load pops nothing; the Field node has no object expression.
                FieldInfo fi = (FieldInfo)instr.Operand;                
                Assignment tmp = stack.push(new Field(fi), block.Index);
                this.addStatement(tmp, statements, stack);
            }
            else if (instr.Code == OpCodes.Ldstr)
            {
                // ldstr pushes the string literal as a Constant.
                string str = (string)instr.Operand;
                Assignment tmp = stack.push(new Constant(str), block.Index);
                this.addStatement(tmp, statements, stack);
            }
            else if (instr.Code == OpCodes.Mul)
            {
                Expression[] op = stack.pop(2);
                // mul builds op[0] * op[1].
                Assignment tmp = stack.push(new BinaryOperator(op[0], op[1], Operator.BinaryOperator.Multiply), block.Index);
                this.addStatement(tmp, statements, stack);
            }
            else if (instr.Code == OpCodes.Neg)
            {
                Expression[] op = stack.pop(1);
                // neg pops one value and pushes its arithmetic negation.
                Assignment tmp = stack.push(new UnaryOperator(op[0], Operator.UnaryOperator.Minus), block.Index);
                this.addStatement(tmp, statements, stack);
            }
            else if (instr.Code == OpCodes.Newarr)
            {
                // newarr pops the element count and pushes a NewArray of the operand type.
                Type type = (Type)instr.Operand;
                Expression[] op = stack.pop(1);
                Assignment tmp = stack.push(new NewArray(type, op[0]), block.Index);
                this.addStatement(tmp, statements, stack);
            }
            else if (instr.Code == OpCodes.Newobj)
            {
                // newobj pops only the constructor arguments, in parameter order, and pushes the
                // new object.
                ConstructorInfo mbn = (ConstructorInfo)instr.Operand;
                ParameterInfo[] parameters = mbn.GetParameters();
                List<Expression> operands = new List<Expression>();
                int total_pop = parameters.Length;
                Expression[] ops = stack.pop(total_pop);
                for (int i = 0; i < total_pop; i++)
                {
                    operands.Add(ops[i]);
                }
                NewObject nobj = new NewObject(mbn, operands);
                Assignment tmp = stack.push(nobj, block.Index);
                this.addStatement(tmp, statements, stack);
            }
            else if (instr.Code == OpCodes.Not)
            {
                Expression[] op = stack.pop(1);
                // not is the bitwise complement, represented as the unary Not node.
                Assignment tmp = stack.push(new UnaryOperator(op[0], Operator.UnaryOperator.Not), block.Index);
                this.addStatement(tmp, statements, stack);
            }
            else if (instr.Code == OpCodes.Or)
            {
                // or builds op[0] | op[1] as the Or node.
                Expression[] op = stack.pop(2);
                Assignment tmp = stack.push(new BinaryOperator(op[0], op[1], Operator.BinaryOperator.Or), block.Index);
                this.addStatement(tmp, statements, stack);
            }
            else if (instr.Code == OpCodes.Pop)
            {
                // Can we be assured that this is some expression that we never use? no!
                StackVariable sv = stack.pop();
                // stack.pop() returns the StackVariable itself rather than its value. If the
                // popped value is a Statement, for example a call, it is kept and the variable is
                // marked Unused; otherwise the assignment that produced it is marked Unneeded, and
                // doit's filter drops it.
                if (sv.Value is Statement)
                {
                    sv.Unused = true;
                } else
                {
                    sv.Assign.Unneeded = true;
                }                
                // No statement is added for pop, so aggregation is ended here directly instead of
                // through addStatement.
                stack.stopAggregation();
            }
            else if (instr.Code == OpCodes.Rem)
            {
                Expression[] op = stack.pop(2);
                // rem builds op[0] % op[1].
                Assignment tmp = stack.push(new BinaryOperator(op[0], op[1], Operator.BinaryOperator.Modulo), block.Index);
                this.addStatement(tmp, statements, stack);
            }
            else if (instr.Code == OpCodes.Ret)
            {
                // Reads the method stored by doit, so ret needs doit to have run.
                Type tt = this.method.ReturnType;
                Return r = null;
                if (tt.Equals(typeof(void)))
                {
                    r = new Return();
                }
                else
                {
                    // A non-void method with an empty stack logs and returns without adding a
                    // Return statement.
                    if (stack.StackSize <= 0)
                    {
                        Rhino.RhinoApp.WriteLine("Error stack is empty although the method returns a value.");                        
                        return;
                    }
                    r = new Return(stack.pop(1)[0]);
                }
                // Walks down from the top, marking as Unused each StackVariable created in this
                // block, and stops at the first one from another block, such as the slots the
                // block was entered with.
                for (int i = stack.StackSize - 1; i >= 0; i--)
                {
                    StackVariable var = stack.get(i);
                    if (var.Block != block.Index)
                        break;
                    var.Unused = true;
                }
                this.addStatement(r, statements, stack);
            }
            else if (instr.Code == OpCodes.Shl)
            {
                Expression[] op = stack.pop(2);
                // shl builds op[0] shifted left by op[1].
                BinaryOperator tmp = new BinaryOperator(op[0], op[1], Operator.BinaryOperator.ShiftLeft);
                this.addStatement(stack.push(tmp, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Shr)
            {
                Expression[] op = stack.pop(2);
                // shr builds op[0] shifted right by op[1].
                BinaryOperator tmp = new BinaryOperator(op[0], op[1], Operator.BinaryOperator.ShiftRight);
                this.addStatement(stack.push(tmp, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Sizeof)
            {
                // sizeof only logs the operand type; nothing is pushed and no statement is added.
                Type type = (Type)instr.Operand;                
                Rhino.RhinoApp.WriteLine("sizeof:" + type);

            }
            else if (instr.Code == OpCodes.Starg || instr.Code == OpCodes.Starg_S)
            {
                // Convert.ToInt32 accepts both the int operand of starg and the byte operand of
                // starg.s.
                int index = Convert.ToInt32(instr.Operand);
                Argument arg = null;
                this.arguments.TryGetValue(index, out arg);
                // An index with no table entry returns before anything is popped.
                if (arg == null)
                {
                    return;
                }
                Expression op = stack.pop(1)[0];
                // The popped value is assigned to the argument slot.
                Assignment stmt = new Assignment(arg, op);
                this.addStatement(stmt, statements, stack);

            }
            else if (instr.Code == OpCodes.Stelem)
            {
                // stelem pops array, index and value; op[0] and op[1] form the Indexer target and
                // op[2] is assigned.
                Type type = (Type)instr.Operand;
                Expression[] op = stack.pop(3);
                Assignment stmt = new Assignment(new Indexer(op[0], op[1]), op[2]);
                this.addStatement(stmt, statements, stack);
            }
            else if (instr.Code == OpCodes.Stelem_Ref)
            {
                Expression[] op = stack.pop(3);
                Assignment stmt = new Assignment(new Indexer(op[0], op[1]), op[2]);
                this.addStatement(stmt, statements, stack);
            }
            else if (instr.Code == OpCodes.Stfld)
            {
                // stfld pops the object and then the value; op[0] is the object and op[1] the
                // stored value.
                FieldInfo fi = (FieldInfo)instr.Operand;
                Expression[] op = stack.pop(2);
                Assignment stmt = new Assignment(new Field(op[0], fi), op[1]);
                this.addStatement(stmt, statements, stack);                
            }
            else if (instr.Code == OpCodes.Stloc || instr.Code == OpCodes.Stloc_S)
            {
                int index = -1;
                if  (instr.Code == OpCodes.Stloc) {
                    // The long form carries an int index, the short form an unsigned byte.
                    index = (int)instr.Operand;
                } else if (instr.Code == OpCodes.Stloc_S) {
                    index = (byte)instr.Operand;
                }
                this.store_loc(index, stack, statements);
           }
            else if (instr.Code == OpCodes.Stloc_0)
            {
                this.store_loc(0, stack, statements);
            }
            else if (instr.Code == OpCodes.Stloc_1)
            {
                this.store_loc(1, stack, statements);
            }
            else if (instr.Code == OpCodes.Stloc_2)
            {
                this.store_loc(2, stack, statements);
            }
            else if (instr.Code == OpCodes.Stloc_3)
            {
                this.store_loc(3, stack, statements);
            }
            else if (instr.Code == OpCodes.Stsfld)
            {
                FieldInfo fi = (FieldInfo)instr.Operand;
                // stsfld on a field that is not static logs and returns before popping.
                if (!fi.IsStatic)
                {
                    Rhino.RhinoApp.WriteLine("Field not static.");
                    return;
                }
                Expression op = stack.pop(1)[0];
                // A static field target has no object expression, so only the stored value is
                // popped.
                Assignment stmd = new Assignment(new Field(fi), op);
                this.addStatement(stmd, statements, stack);
            }
            else if (instr.Code == OpCodes.Sub)
            {
                Expression[] op = stack.pop(2);
                // sub builds op[0] - op[1].
                BinaryOperator tmp = new BinaryOperator(op[0], op[1], Operator.BinaryOperator.Subtraction);
                this.addStatement(stack.push(tmp, block.Index), statements, stack);
            }
            else if (instr.Code == OpCodes.Xor)
            {
                Expression[] op = stack.pop(2);
                // xor builds op[0] ^ op[1] as the LogicXor node.
                BinaryOperator tmp = new BinaryOperator(op[0], op[1], Operator.BinaryOperator.LogicXor);
                this.addStatement(stack.push(tmp, block.Index), statements, stack);
            }
                     
        }

        /// <summary>
        /// Pops the top value and records its assignment to the local at var_index, looked up in
        /// the table doit built; the Assignment target is not a StackVariable, so addStatement ends
        /// aggregation.
        /// </summary>
        public void store_loc(int var_index, CILStack2 stack, List<Statement> stmts)
        {
            Expression op = stack.pop(1)[0];            
            Variable lv = null;
            this.variables.TryGetValue(var_index, out lv);
            Assignment stmt = new Assignment(lv, op);
            this.addStatement(stmt, stmts, stack);
        }
        /// <summary>
        /// Pushes the Variable for slot var_index; both values of address take the same path, so an
        /// address load and a value load produce the same node.
        /// </summary>
        public void load_loc(int var_index, Boolean address, CILStack2 stack, BasicBlock block, List<Statement> stmts)
        {
            Variable lv = null;
            this.variables.TryGetValue(var_index, out lv);
            
            if (address)
            {
                Assignment place = stack.push(lv, block.Index);
                this.addStatement(place, stmts, stack);                
            }
            else
            {
                Assignment place = stack.push(lv, block.Index);
                this.addStatement(place, stmts, stack);
                
            }
            
            
        }

        /// <summary>
        /// Pushes the Argument for arg_index, throwing ArgumentException when the slot has no
        /// entry, for example ldarg.0 in a static method without parameters.
        /// </summary>
        public void load_arg(int arg_index, CILStack2 stack, BasicBlock block, List<Statement> stmts)
        {
            Argument ar = null;
            arguments.TryGetValue(arg_index, out ar);
            if (ar == null)
            {
                throw new System.ArgumentException("argument out of range.");                
            }
            Assignment place = stack.push(ar, block.Index);
            this.addStatement(place, stmts, stack);
        }
        
        /// <summary>
        /// Builds its own argument and local tables in method-local dictionaries, separate from the
        /// fields doit fills. Slot 0 is always added with the declaring type, and parameters are
        /// keyed by ParameterInfo.Position without the instance shift used in doit. It then creates
        /// a CILStack and visits each instruction of each block in list order.
        /// </summary>
        public void createThreeAddressCode(MethodData md)
        {
            List<ILDecompile.ILInstruction> allcode = md.Instructions;
            Dictionary<int, Variable> variables = new Dictionary<int, Variable>();            
            Dictionary<int, Argument> arguments = new Dictionary<int, Argument>();
            arguments.Add(0, new Argument(0, md.Method.DeclaringType));
            ParameterInfo[] parameters = md.Method.GetParameters();
            if (parameters != null && parameters.Length != 0)
            {
                for (int i =0; i < parameters.Length; i++)
                {
                    ParameterInfo pi = parameters[i];
                    Argument arg = new Argument(pi.Position, pi.ParameterType);
                    arguments.Add(arg.Index, arg);
                }
            }
            IList<LocalVariableInfo> local_vars = md.Method.GetMethodBody().LocalVariables;
            if (local_vars != null && local_vars.Count != 0)
            {               
                for (int i =0; i < local_vars.Count; i++)
                {
                    LocalVariableInfo vi = local_vars[i];
                    Variable lv = new Variable(vi.LocalIndex, vi.LocalType);
                    variables.Add(lv.Index, lv);
                }
            }

            // The stack is a CILStack, not the CILStack2 used by doit.
            CILStack stack = new CILStack(5);

            // One entry per basic block, indexed like md.BasicBlocks.
            int[] interleaving = new int[md.BasicBlocks.Count];
            
            for (int i =0; i < interleaving.Length; i++)
            {
                // The blocks are visited by list position, not by BasicBlock.Index.
                List<ILDecompile.ILInstruction> code = md.BasicBlocks[i].Instructions;
                for (int j = 0; j < code.Count; j++)
                {
                    ILDecompile.ILInstruction instr = code[j];                                                          
                    
                }
            }
            

        }
    }
}
