/*
 * Splits a flat list of disassembled IL instructions into basic blocks and links them into a
 * control-flow graph. buildBasicBlocks first marks leaders: the first instruction, every branch
 * target and every instruction that follows a branch, return or throw. While doing so it records,
 * for each jumping instruction, the offsets control can go to next. It then cuts the list at each
 * leader into BasicBlock objects and turns the recorded offsets into Successors and Predecessors
 * links, using fall-through for blocks that end without a jump. The pass writes Leader, End and
 * Block values back onto the shared ILInstruction objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ILDecompile;
using Rhino;
using System.Reflection.Emit;

namespace Octopus.ghSharpNeatLib.Iterator.cil
{
    /// <summary>
    /// Container logically consisting of a number of instructions, from its entry point to its exit point, through which control flows linearly.
    /// Always starts with leader instruction.
    /// Control-flow changes ("jump") instructions are only at the end of the basic block.
    /// </summary>
    public class BasicBlock
    {
        /// <summary>
        /// Index of the block
        /// </summary>
        protected int index;

        /// <summary>
        /// (ML)IL instructions
        /// </summary>
        protected List<ILInstruction> instructions;

        /// <summary>
        /// Incoming {BasicBlock}
        /// </summary>
        protected List<BasicBlock> predecessors;

        /// <summary>
        /// Outgoing {BasicBlock}
        /// </summary>
        protected List<BasicBlock> successors;

        /// <summary>
        /// Constructs a new empty basic block
        /// </summary>
        public BasicBlock(int index)
        {
            // The lists start empty and buildBasicBlocks fills them; the index it passes equals
            // the block's position in the returned list.
            this.index = index;
            instructions = new List<ILInstruction>();
            predecessors = new List<BasicBlock>();
            successors = new List<BasicBlock>();
        }

        /// <summary>
        /// First offset of the basic block
        /// </summary>
        public int EntryOffset
        {
            get
            {
                // -1 is only returned when Instructions was set to null through the setter; an
                // empty list still throws on the [0] index.
                if (instructions == null)
                {
                    return -1;
                }
                return instructions[0].Offset;
            }
        }

        /// <summary>
        /// Returns the last instruction contained in the basic block
        /// </summary>
        public ILInstruction LastInstruction
        {
            get
            {
                // Assumes at least one instruction; buildBasicBlocks relies on this to look up
                // each block's exit in its successor map.
                return (instructions[instructions.Count - 1]);
            }
        }
        /// <summary>
        /// Last offset of the basic block
        /// </summary>
        public int ExitOffset
        {
            get
            {
                if (instructions == null)
                {
                    return -1;
                }
                return instructions[instructions.Count - 1].Offset;
            }
        }
        /// <summary>
        /// Accesses the list of (ML)IL instructions
        /// </summary>
        public List<ILInstruction> Instructions { get { return instructions; } set { this.instructions = value; } }

        /// <summary>
        /// Accesses the index of the block
        /// </summary>
        public int Index { get { return index; } set { this.index = value; } }

        /// <summary>
        /// Incoming {BasicBlock}
        /// </summary>
        public List<BasicBlock> Predecessors
        {
            get { return predecessors; }
            set { predecessors = value; }
        }

        /// <summary>
        /// Outgoing {BasicBlock}
        /// </summary>
        public List<BasicBlock> Successors
        {
            get { return successors; }
            set { successors = value; }
        }

        /// <summary>
        /// Convenience overload that builds the offset-to-instruction map itself; a duplicate
        /// offset in the list makes Dictionary.Add throw.
        /// </summary>
        public static List<BasicBlock> buildBasicBlocks(List<ILInstruction> instructions)
        {
            Dictionary<int, ILInstruction> instruction_map = new Dictionary<int, ILInstruction>();
            for (int i = 0; i < instructions.Count; i++)
            {
                instruction_map.Add(instructions[i].Offset, instructions[i]);
            }

            return buildBasicBlocks(instructions, instruction_map);
        }

        /// <summary>
        /// Requires a non-empty list in offset order and a map holding every instruction under its
        /// offset. It returns null, after logging through RhinoApp, when a branch target has no
        /// instruction; Leader flags set before that point stay set. Example: offsets 0 ldarg, 1
        /// brtrue 6, 3 ldc, 4 ret, 6 ldc, 7 ret give leaders 0, 3 and 6. That yields blocks #0
        /// [0..1], #1 [3..4] and #2 [6..7]. Block #0 gets successors #1 and #2, and blocks #1 and
        /// #2 get none.
        /// </summary>
        public static List<BasicBlock> buildBasicBlocks(List<ILInstruction> instructions, Dictionary<int, ILInstruction> instruction_map)
        {
            //offset of instruction (branch) -> array of offsets (to instructions)
            //replaces the destination fields
            Dictionary<int, List<int>> successors = new Dictionary<int, List<int>>();

            // The method entry is always a leader, so the first block starts here.
            instructions[0].Leader = true;
            for (int i = 0; i < instructions.Count; i++)
            {
                ILInstruction instr = instructions[i];
                FlowControl fc = instr.Code.FlowControl;

                switch (fc)
                {
                    case FlowControl.Branch:
                    case FlowControl.Cond_Branch:
                        // The disassembler stores branch targets as absolute int offsets, an
                        // array of them for switch.
                        int[] branch_dests = instr.Operand as int[] ?? new int[] { (int)instr.Operand };
                        foreach (int branch_dest in branch_dests)
                        {
                            ILInstruction dest = null;
                            instruction_map.TryGetValue(branch_dest, out dest);
                            if (dest == null)
                            {
                                RhinoApp.WriteLine("instruction at offset " + branch_dest + " invalid.");
                                return null;
                            }

                            // Every jump target starts a block, since control can enter there from
                            // another place.
                            dest.Leader = true;
                        }
                        instr.End = true;
                        if (i + 1 < instructions.Count)
                        {
                            // The instruction after a jump also starts a block: it is either the
                            // fall-through of a conditional branch or reachable only by some other
                            // jump.
                            instructions[i + 1].Leader = true;
                        }
                        List<int> branch_succ = new List<int>();
                        successors.Add(instr.Offset, branch_succ);

                        // For a conditional branch, including a switch, the fall-through offset is
                        // listed before the targets, so Successors[0] is the not-taken path; an
                        // unconditional branch lists only its targets.
                        if (instr.Code.FlowControl == FlowControl.Cond_Branch && i + 1 < instructions.Count)
                        {
                            branch_succ.Add(instructions[i + 1].Offset);
                        }
                        branch_succ.AddRange(branch_dests);
                        break;

                    case FlowControl.Return:
                    case FlowControl.Throw:
                        List<int> ret_succ = new List<int>();
                        // -1 marks an exit with no successor block; the linking loop stops when it
                        // reaches it.
                        ret_succ.Add(-1);
                        successors.Add(instr.Offset, ret_succ);

                        if (i + 1 < instructions.Count)
                        {
                            instructions[i + 1].Leader = true;
                        }
                        break;

                    default: break;
                }
            }

            List<BasicBlock> blocks = new List<BasicBlock>();
            Dictionary<int, BasicBlock> offset_to_block = new Dictionary<int, BasicBlock>();

            // Block 0 is seeded with the first instruction unconditionally, so the loop below
            // starts at index 1.
            BasicBlock block = new BasicBlock(0);
            blocks.Add(block);
            block.instructions.Add(instructions[0]);
            instructions[0].Block = 0;
            offset_to_block.Add(instructions[0].Offset, block);
            for (int i = 1; i < instructions.Count; i++)
            {
                ILInstruction instr = instructions[i];
                if (instr.Leader)
                {
                    block = new BasicBlock(blocks.Count);
                    blocks.Add(block);
                    block.instructions.Add(instr);
                    instr.Block = block.index;
                    // Only leaders are keyed in offset_to_block, which is enough because every
                    // recorded successor offset was marked as a leader above.
                    offset_to_block.Add(instr.Offset, block);
                }
                else
                {
                    block.instructions.Add(instr);
                    instr.Block = block.index;
                }
            }

            for (int i = 0; i < blocks.Count; i++)
            {
                BasicBlock b = blocks[i];

                List<int> succ = null;
                // The successor map is keyed by the offset of a block's last instruction; a block
                // ending in a non-jump instruction has no entry and falls through.
                successors.TryGetValue(b.LastInstruction.Offset, out succ);
                if (succ == null)
                {
                    // A fall-through block gets the next block in list order as its sole
                    // successor; the last block in the list gets none.
                    if (i + 1 < blocks.Count)
                    {
                        b.successors.Add(blocks[i + 1]);
                        blocks[i + 1].predecessors.Add(b);
                    }
                }
                else
                {
                    for (int j = 0; j < succ.Count; j++)
                    {
                        // Return and throw lists hold only -1, so the loop ends before adding any
                        // successor.
                        if (succ[j] == -1)
                        {
                            break;
                        }
                        BasicBlock succ_block = offset_to_block[succ[j]];
                        b.successors.Add(succ_block);
                        succ_block.predecessors.Add(b);
                    }
                }

            }

            return blocks;
        }

        public override string ToString()
        {
            // Offsets print in hex, e.g. "block #1 [3][4]" followed by "pred:[0]" and an empty
            // "succ:" line for the example above; a -1 offset prints as ffffffff.
            string res = "block #" + index + " [" + Convert.ToString(EntryOffset, 16) + "][" + Convert.ToString(ExitOffset, 16) + "]";
            res += "\n  pred:";
            for (int i = 0; i < predecessors.Count; i++)
            {
                res += "[" + predecessors[i].index + "]";
            }
            res += "\n  succ:";
            for (int i = 0; i < successors.Count; i++)
            {
                res += "[" + successors[i].index + "]";
            }
            return res;
        }
    }
}
