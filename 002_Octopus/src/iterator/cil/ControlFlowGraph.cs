/*
 * Builds per-method analysis data, mainly in MethodData. Its constructor disassembles the method,
 * splits the instructions into basic blocks, runs an Aggregator on itself, then collects
 * referenced methods and logs field reads. The order matters: the aggregator runs before
 * createReferencedMethods, so ReferencedMethods is still null during aggregator.doit.
 * buildDominators only seeds each block's set with the block itself, in a local list.
 * StackTemplate wraps a StackVariable as an expression and takes its type from that variable.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Rhino;
using Grasshopper.Kernel;
using Grasshopper;

using ILDecompile;
using iterator.cil.expr;

namespace iterator.cil
{
  public class ControlFlowGraph
  {
    public ControlFlowGraph() {
    }
    /// <summary>
    /// Seeds dominators[i] with {i} for each block; the list is local and not returned.
    /// </summary>
    public static void buildDominators(List<BasicBlock> blocks) {
      List<List<int>> dominators = new List<List<int>>();
      for( int i=0; i<blocks.Count; i++) {
        var set_of_i = new List<int>();
        set_of_i.Add(i);
        dominators.Add(set_of_i);
      }
      
    }
  }

  public class PhiNode
  {
    public PhiNode() {
    }
  }

  public class MethodData
  {
    protected MethodBase method;
    protected ILDisassembler disassembler;
    protected Dictionary<String,MethodBase> referenced_methods;
    protected List<BasicBlock> basic_blocks;

    public MethodData( MethodBase method) {
      this.method=method;
      this.disassembler=new ILDisassembler(method);
      // buildBasicBlocks returns null when a branch target offset is unknown, leaving basic_blocks
      // null for the aggregator.
      this.basic_blocks=BasicBlock.buildBasicBlocks(disassembler.instructions,disassembler.instruction_map);
      var aggregator = new Aggregator();
      aggregator.doit(this);
      createReferencedMethods();
      createFieldData();
    }

    /// <summary>
    /// Constructors are MethodBase but not MethodInfo, so their return type reports as void.
    /// </summary>
    public System.Type ReturnType { get { return (method is MethodInfo) ? ((MethodInfo)(method)).ReturnType : typeof(void); } }

    /// <summary>
    /// Applies the same rule as ComponentAnalyzer.isMethodExtern: static, non-abstract, with
    /// DllImportAttribute directly on the method.
    /// </summary>
    public static bool isExternal( MethodBase m) {
      if( ! m.IsStatic)
        return false;
      if( m.IsAbstract)
        return false;
      var attrs = m.GetCustomAttributes(false);
      if( attrs!=null) {
        for( int i=0; i<attrs.Length;i++) {
          Type attr = attrs[i].GetType();
          if( attr.Equals(typeof(DllImportAttribute)))
            return true;
        }
      }
      return false;
    }

    private void buildCallGraph() {
      var iter = referenced_methods.GetEnumerator();
      while( iter.MoveNext()) {
        var current = iter.Current;
      }

    }

    private void createReferencedMethods() {
      referenced_methods = new Dictionary<String,MethodBase>();
      for( int i=0;i<disassembler.instructions.Count; i++) {
        var ci = disassembler.instructions[i];
        if( ci.Code == OpCodes.Call || ci.Code == OpCodes.Callvirt) {
          // The cast to MethodBase accepts both methods and constructors as call operands.
          MethodBase mi=(MethodBase)ci.Operand;
          // Keys come from ToString, so a method called several times is stored once, as its first
          // occurrence.
          var key = mi.ToString();
          if( ! referenced_methods.ContainsKey(key)) {
            referenced_methods.Add( key, mi);
          }
        }
      }
    }

    private void createFieldData() {
      Rhino.RhinoApp.WriteLine("Field data: "+method.Name);
      for( int i=0; i<disassembler.instructions.Count; i++) {
        var ci = disassembler.instructions[i];
        if( ci.Code == OpCodes.Ldfld) {
          // Only instance field loads (Ldfld) are logged; static loads and stores are not.
          RhinoApp.WriteLine("Read field:"+ci.Operand);
        }
      }
    }

    public List<BasicBlock> BasicBlocks { get { return this.basic_blocks; } }

    public Dictionary<String,MethodBase> ReferencedMethods { get { return referenced_methods; } }

    public MethodBase Method { get { return method; } }

    public List<ILInstruction> Instructions { get { return this.disassembler.instructions; } }

    public Dictionary<int,ILInstruction> InstructionMap { get {
      return this.disassembler.instruction_map;
    } }
  }

  public class StackTemplate : Expression, Typeable {
    protected StackVariable variable;
    public StackTemplate(StackVariable variable) {
      this.variable=variable;
    }

    public StackVariable Variable {
      get { return this.variable; }
      set { this.variable=value; }
    }

    public Type getResType()
    {
      // Delegates to the wrapped variable, which must be non-null when this is called.
      return variable.getResType();
    }
  }
} // namespace iterator.cil
