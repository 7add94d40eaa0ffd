/*
 * Splits a method's disassembled IL instructions into basic blocks and links the blocks into a
 * control-flow graph. buildBasicBlocks works in three passes. First it marks leaders: the first
 * instruction, every branch target, and the instruction after each branch, return or throw; it
 * also records the successor offsets of those instructions. Next it starts a new block at each
 * leader and stamps each instruction with its block index. Last it adds edges: a fall-through edge
 * to the next block when the block's last instruction has no recorded targets, otherwise an edge
 * to each recorded target.
 */
using System;
using System.Reflection.Emit;
using System.Collections.Generic;
using System.Runtime.Remoting;

using Rhino;

using ILDecompile;
using iterator.cil.expr;

namespace iterator.cil
{
  public class BasicBlock
  {
    /// <summary>
    /// Position of this block in the list built by buildBasicBlocks; the same value is written to
    /// each member instruction's Block.
    /// </summary>
    protected int index;
    /// <summary>
    /// Instructions in the order of the input list, so the first and last entries give the entry
    /// and exit offsets.
    /// </summary>
    protected List<ILInstruction> instructions;
    protected List<BasicBlock> predecessors;
    protected List<BasicBlock> successors;

    public BasicBlock(int index)
    {
      this.index = index;
      this.instructions = new List<ILInstruction>();
      this.predecessors = new List<BasicBlock>();
      this.successors = new List<BasicBlock>();
    }

    public int EntryOffset { get{
        if( this.instructions == null)
          return -1;
        return this.instructions[0].Offset;
    } }

    /// <summary>
    /// Used by the edge pass to look up the branch targets recorded for the block's final
    /// instruction.
    /// </summary>
    public ILInstruction LastInstruction { get {
        return this.instructions[this.instructions.Count-1];
    } }

    public int ExitOffset { get{
        if( this.instructions == null)
          return -1;
        return this.instructions[this.instructions.Count-1].Offset;
    } }

    public List<ILInstruction> Instructions {
        get { return this.instructions; }
        set { this.instructions = value; }
    }

    public int Index {
        get { return this.index; }
        set { this.index = value; }
    }

    public List<BasicBlock> Predecessors {
        get { return this.predecessors; }
        set { this.predecessors = value; }
    }

    public List<BasicBlock> Successors {
      get { return this.successors; }
      set { this.successors = value; }
    }

    /// <summary>
    /// Builds the offset-to-instruction map itself; Dictionary.Add throws if two instructions share
    /// an offset.
    /// </summary>
    static public List<BasicBlock> buildBasicBlocks( List<ILInstruction> instructions) {
      var instr_map = new Dictionary<int, ILInstruction>();
      for(int i=0; i<instructions.Count; i++)
        instr_map.Add(instructions[i].Offset, instructions[i]);
      return buildBasicBlocks( instructions, instr_map);
    }

    /// <summary>
    /// Requires a non-empty list, since instructions[0] is read directly; returns null if any
    /// branch operand names an offset absent from the map.
    /// </summary>
    static public List<BasicBlock> buildBasicBlocks( List<ILInstruction> instructions, Dictionary<int,ILInstruction> instruction_map) {
      // Keyed by the offset of a branch, return or throw instruction; the value lists successor
      // offsets, and -1 means no successor.
      var branch_targets = new Dictionary<int,List<int>>();
      instructions[0].Leader = true;
      for( int i=0; i<instructions.Count; i++) {
        var ci=instructions[i];
        var code=ci.Code;
        switch(code.FlowControl)
        {
          // mark all targets of branches as start of new basic block
          // and mark next instruciton as start of block.
          case FlowControl.Branch:
          case FlowControl.Cond_Branch:
            // The operand is read as an absolute target offset, or as an array of them for switch.
            var operands = ci.Operand as int[] ?? new int[] { (int) ci.Operand };
            foreach( var operand in operands) {
              ILInstruction target=null;
              instruction_map.TryGetValue( operand, out target);
              if( target==null) {
                RhinoApp.WriteLine("instruction at offset "+operand+" invalid.");
                return null;
              }
              target.Leader=true;
            }
            // End is only set here, for branches; return and throw instructions do not get it.
            ci.End=true;
            if( i+1 < instructions.Count)
              instructions[i+1].Leader=true;
            List<int> targets_of_ins = new List<int>();
            branch_targets.Add(ci.Offset,targets_of_ins);
            code=ci.Code;
            // Conditional branches can fall through, so the next offset goes first: a brtrue at
            // 0x10 targeting 0x20, followed by an instruction at 0x12, records [0x12, 0x20];
            // unconditional branches record only their operands.
            if( code.FlowControl == FlowControl.Cond_Branch) {
              if( i+1 < instructions.Count)
                targets_of_ins.Add(instructions[i+1].Offset);
            }
            targets_of_ins.AddRange(operands);
            break;
          case FlowControl.Throw:
          case FlowControl.Return:
            var targets_of_ret_or_throw = new List<int>();
            // The -1 stops the edge loop at once, so a block ending in return or throw gets no
            // successors.
            targets_of_ret_or_throw.Add(-1);
            branch_targets.Add(ci.Offset,targets_of_ret_or_throw);
            // The instruction after a return or throw starts a new block even though no edge
            // reaches it from here.
            if( i+1 < instructions.Count)
              instructions[i+1].Leader=true;
            break;
        }
      }
      var basic_blocks   = new List<BasicBlock>();
      var block_of_instr = new Dictionary<int,BasicBlock>();
      BasicBlock current = new BasicBlock(0);
      basic_blocks.Add (current);
      current.instructions.Add(instructions[0]);
      instructions[0].Block=0;
      block_of_instr.Add( instructions[0].Offset, current);
      for( int i=1; i<instructions.Count; i++) {
        ILInstruction ilci=instructions[i];
        // block_of_instr only needs leader offsets, because every offset recorded in
        // branch_targets was marked as a leader in the first pass.
        if( ilci.Leader) {
          current = new BasicBlock(basic_blocks.Count);
          basic_blocks.Add (current);
          current.instructions.Add(ilci);
          ilci.Block=current.index;
          block_of_instr.Add(ilci.Offset,current);
        } else {
          current.instructions.Add(ilci);
          ilci.Block=current.index;
        }
      }
      for( int i=0; i<basic_blocks.Count; i++) {
        var block=basic_blocks[i];
        List<int> br_targets = null;
        branch_targets.TryGetValue( block.LastInstruction.Offset, out br_targets);
        // No recorded targets means the block ended only because the next instruction is a leader,
        // so control falls through to block i+1.
        if( br_targets==null) {
          if( i+1<basic_blocks.Count) {
            block.successors.Add( basic_blocks[i+1]);
            basic_blocks[i+1].predecessors.Add(block);
          }
        } else
        for( int j=0; j<br_targets.Count; j++) {
          // -1 only ever appears alone in return/throw lists, so breaking here yields no edges for
          // those blocks.
          if( br_targets[j]==-1)
            break;
          // This lookup cannot miss for recorded targets, since each was marked as a leader and so
          // begins a block.
          var targetblock = block_of_instr[br_targets[j]];
          block.successors.Add( targetblock);
          targetblock.predecessors.Add(block);
        }
      }
      return basic_blocks;
    }

    public override String ToString() {
      // Offsets are printed in hexadecimal, e.g. "block #2 [1a][2c]".
      String ret = "block #"+this.index + " [" +Convert.ToString(this.EntryOffset,16) +"][" +Convert.ToString(this.ExitOffset,16) +"]";
      ret+="\n  pred:";
      for( int i=0; i<predecessors.Count; i++)
        ret+="["+predecessors[i].index+"]";
      ret+="\n  succ:";
      for( int i=0; i<successors.Count; i++)
        ret+="["+successors[i].index+"]";
      return ret;
    }

  }

} // namespace iterator.cil
