using System;
using System.Reflection.Emit;

using Grasshopper.Kernel;
using Grasshopper;

using ILDecompile;
using iterator.cil.expr;

namespace iterator.cil
{
  /// <summary>
  /// Models the evaluation stack while rebuilding expressions, giving each slot a numbered variable
  /// so values can be kept inline or named.
  /// </summary>
  public class CILStack {
    protected StackVariable[] stack;
    protected int[] stack_assignment_counter;
    protected int stack_ptr;
    protected int aggregate_end;

    public CILStack( int capacity) {
      // At least two slots, so the 1.5x growth in push always adds room; from capacity 1 it would
      // stay at 1.
      capacity = (capacity<2 ? 2 : capacity);
      this.stack = new StackVariable[capacity];
      this.stack_assignment_counter = new int[capacity];
      this.stack_ptr = 0;
      this.aggregate_end = -1;
    }

    public int StackSize { get { return stack_ptr; } }

    public StackVariable top() {
      if( this.stack_ptr <= 0)
        return null;
      return this.stack[this.stack_ptr-1];
    }

    public StackVariable get(int index) {
      if( index <0 || index >= this.stack_ptr)
        return null;
      return this.stack[index];
    }

    public Assignment push(Expression exp, int block) {
      if( stack_ptr==stack.Length) {
        // expand
        int newsize = (int)(stack.Length*1.5);
        StackVariable[] nstack = new StackVariable[newsize];
        Array.Copy(stack, nstack, stack.Length);
        stack=nstack;
        int[] ncounter = new int[newsize];
        Array.Copy(stack_assignment_counter, ncounter, stack_assignment_counter.Length);
        stack_assignment_counter=ncounter;
      }
      StackVariable var = new StackVariable();
      var.Index=stack_ptr;
      stack[stack_ptr++]=var;
      // little cheat:
      // we already copied the value to var, so we can change counter here
      var.SlotAssign=stack_assignment_counter[stack_ptr-1]++;
      var.Value=exp;
      var.Block=block;
      var.Assign = new Assignment((Assignable)var,exp);
      return var.Assign;
    }

    public StackVariable pop() {
      if( stack_ptr <= 0) {
        throw new IndexOutOfRangeException("stack is empty");
      }
      var ret=stack[--stack_ptr];
      stack[stack_ptr]=null;
      return ret;
    }

    /// <summary>
    /// Pops num values into an array in stack order, so ret[0] is the deepest operand and
    /// ret[num-1] is the former top.
    /// </summary>
    public Expression[] pop(int num, int block) {
      if( stack_ptr-num < 0) {
        throw new IndexOutOfRangeException("stack is empty");
      }
      Expression[] ret = new Expression[num];
      bool unneeded_assign = true;
      // Walks from the top down; values pushed in this same block are inlined until the first one
      // that came from another block.
      for( int i=num-1; i>=0; i--) {
        var var=stack[--this.stack_ptr];
        stack[stack_ptr]=null;
        if( ! unneeded_assign) {
          // generate no more auxillary variable
          ret[i]=var;
        } else if( var.Block==block) {
          // if value is on top, use value instead of variable
          var.Assign.Unneeded = true;
          ret[i]=var.Value;
        } else {
          // once a variable is needed, everything below is aggregated.
          unneeded_assign = false;
          ret[i]=var;
        }
      }
      // Everything left on the stack now counts as aggregated.
      aggregate_end=stack_ptr-1;
      return ret;
    }
  }

  public class CILStack2 {
    protected StackVariable[] stack;
    protected int[] stack_assignment_counter;
    protected int stack_ptr;
    // end (inclusive) of segment where aggregation takes plase;
    // a variable assignment is needed for all variables with 
    // index higher than aggregation_end.
    protected int aggregation_end;

    public CILStack2( int capacity) {
      capacity = (capacity<2 ? 2 : capacity);
      this.stack = new StackVariable[capacity];
      this.stack_assignment_counter = new int[capacity];
      this.stack_ptr = 0;
      this.aggregation_end = -1;
    }

    public int StackSize { get { return stack_ptr; } }

    public StackVariable top() {
      if( this.stack_ptr <= 0)
        return null;
      return this.stack[this.stack_ptr-1];
    }

    public StackVariable get(int index) {
      if( index <0 || index >= this.stack_ptr)
        return null;
      return this.stack[index];
    }

    /// <summary>
    /// Fills the bottom num slots with values already on the stack at block entry, and starts each
    /// slot's counter at 1 because number 0 is already in use.
    /// </summary>
    public void setupEntry(int num, int block) {
      // initialize inital stack variables
      for( int i=0; i<num; i++) {
        StackVariable var = new StackVariable(block, i, 0);
        stack[i]=var;
        stack_assignment_counter[i]=1;
      }
      stack_ptr=num;
    }

    /// <summary>
    /// Freezes the current stack contents, so later pops of these slots yield variables instead of
    /// inlined expressions.
    /// </summary>
    public void stopAggregation() {
      aggregation_end=stack_ptr-1;
    }

    public Assignment push(Expression exp, int block) {
      if( stack_ptr==stack.Length) {
        // expand
        int newsize = (int)(stack.Length*1.5);
        StackVariable[] nstack = new StackVariable[newsize];
        Array.Copy(stack, nstack, stack.Length);
        stack=nstack;
        int[] ncounter = new int[newsize];
        Array.Copy(stack_assignment_counter, ncounter, stack_assignment_counter.Length);
        stack_assignment_counter=ncounter;
      }
      // create a new stackvariable and increment the counter.
      StackVariable var = new StackVariable();
      var.Index=stack_ptr;
      stack[stack_ptr++]=var;
      // little cheat:
      // we already copied the value to var, so we can change counter here
      var.SlotAssign=stack_assignment_counter[stack_ptr-1]++;
      var.Value=exp;
      var.Block=block;
      var.Assign = new Assignment((Assignable)var,exp);
      return var.Assign;
    }

    /** Returns the variable in the top position. */
    public StackVariable pop() {
      if( stack_ptr <= 0) {
        throw new IndexOutOfRangeException("stack is empty");
      }
      var ret=stack[--stack_ptr];
      stack[stack_ptr]=null;
      return ret;
    }

    /** Pops num values from the stack and initializes all variables
     * which are in the aggregated area. 
     * Auxilliary assignemnts are marked as unneeded to not be printed.
     */
    public Expression[] pop(int num) {
      if( stack_ptr-num < 0) {
        throw new IndexOutOfRangeException("stack is empty");
      }
      Expression[] ret = new Expression[num];
      for( int i=num-1; i >= 0; i--) {
        var var=stack[--this.stack_ptr];
        stack[stack_ptr]=null;
        // Slots above aggregation_end inline their expression; an entry variable with no Assign is
        // returned as itself.
        if( stack_ptr > aggregation_end) {
          if( var.Assign!=null) {
            var.Assign.Unneeded=true;
            ret[i]=var.Value;
          } else {
            ret[i]=var;
          }
        } else {
          // print variable
          ret[i]=var;
          // push it out of the aggregated area
          aggregation_end--;
        }
      }
      return ret;
    }
  }
} // namespace iterator.cil
