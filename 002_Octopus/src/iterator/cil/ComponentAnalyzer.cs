/*
 * Holds small sample types used as input for IL analysis, together with ComponentAnalyzer, which
 * pulls the IL of a Grasshopper component's SolveInstance and follows its calls. getILCode first
 * runs a MethodData analysis on a test method from VMRuntimeService. It then finds SolveInstance
 * and CollectData by reflection and copies fields from an A into a B. If a built assembly contains
 * DummyComponent, it passes that type's SolveInstance and the component's to
 * VMRuntimeService.ReplaceMethod, then disassembles the component's method. generateCallGraph
 * recursively disassembles every call/callvirt target, using a shared dictionary keyed by
 * MethodInfo.ToString() as both visited set and result, and prints the static DllImport methods.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;

using Rhino;
using Grasshopper.Kernel;

using ILDecompile;
using iterator.cil.expr;

namespace iterator.cil
{
  public struct ValType {
    public int some;
    public ValType(int a) {some=a;}
  };

  public class BaseClass {
    public virtual void doit() {;}

    public void call() {
      // call ourself to test backward edge in control flow graph
      BaseClass[] arr = new BaseClass[10];
      BaseClass another_mine = new BaseClass();
      // another_mine was just created with new, so it is never null at runtime, but the test still
      // compiles to a conditional branch with two arms.
      if( another_mine != null) another_mine.call();
      else another_mine.doit();
      // Concatenating the struct with strings converts it to object, so the IL of call includes a
      // box of ValType; arr[3] is null and prints as empty.
      ValType val = new ValType(10);
      Console.WriteLine("aaa"+arr[3]+" "+val);
    }

    /// <summary>
    /// c is ignored; myCall(1, 2, "x") returns 3.
    /// </summary>
    public int myCall(int a, int b, String c) {
      return a+b;
    }
  }

  public class SubClass : BaseClass {
    public override void doit() {}
  }

  public class A {
    private int f1;
    protected int f2;
    static private int s1;
    public A() {
    }
    /// <summary>
    /// s1 is static, so each three-argument construction overwrites the value seen by every A and
    /// B.
    /// </summary>
    public A(int a, int b, int c) {
      this.f1=a;
      this.f2=b;
      s1=c;
    }
    public virtual void doit() {
      RhinoApp.WriteLine("DOIT:"+f1+" "+f2+" "+s1);
    }
  }
  /// <summary>
  /// new B() leaves the inherited f1 and f2 at 0 until copyFieldValues fills them.
  /// </summary>
  public class B : A {
    public int b1;
    public B() {}
  }

  public class ComponentAnalyzer
  {

    /// <summary>
    /// All analysis happens inside the MethodData constructor; the instance itself is discarded.
    /// </summary>
    static public void testCode(MethodInfo minf) {
      MethodData md = new MethodData( minf);
    }

    public List<ILInstruction> getILCode(GH_Component comp) {
      var allmethods = VMRuntimeService.createTestMethod();
      RhinoApp.WriteLine("----------------------");
      ComponentAnalyzer.testCode(allmethods);
      RhinoApp.WriteLine("----------------------");
      RhinoApp.WriteLine("analyze:"+comp.Name);
      Type compt = comp.GetType();
      // Looked up as a non-public instance method; the caller gets null when the component type
      // has none.
      MethodInfo compsolve = compt.GetMethod("SolveInstance",
          BindingFlags.NonPublic|BindingFlags.Instance);
      if( compsolve==null) {
        return null;
      }
      // CollectData only gates further work; the returned method is not used beyond the null
      // check.
      var bla = compt.GetMethod("CollectData",
          BindingFlags.Public|BindingFlags.Instance);
      if( bla==null)
        return null;
      
      // a.doit() prints "DOIT:10 20 30"; b shares s1 = 30, and its f1/f2 depend on what
      // copyFieldValues copied.
      A a = new A(10,20,30);
      B b= new B();
      VMRuntimeService.copyFieldValues(a,b);
      a.doit(); b.doit();
      
      // GetType returns null when the assembly has no DummyComponent, which skips the
      // ReplaceMethod call.
      Type newcompT = VMRuntimeService.BuildAssembly().GetType("DummyComponent");
      if( newcompT!=null) {
        MethodInfo compsolve2 = newcompT.GetMethod("SolveInstance",
          BindingFlags.NonPublic|BindingFlags.Instance);
        VMRuntimeService.ReplaceMethod(compsolve2,compsolve);
      }
      
      return (new ILDisassembler(compsolve)).instructions;
    }

    static public void methodStuff() {
    }

    public void generateCallGraph( List<ILInstruction> instrs) {
      var method_Set = new Dictionary<String,MethodInfo>();
      genCallGraphRec(instrs,method_Set);
      foreach( MethodInfo mi in method_Set.Values) {
        if( mi.IsStatic && isMethodExtern(mi)) {
          RhinoApp.WriteLine(""+mi);
        }
      }
    }

    /// <summary>
    /// True only for static, non-abstract methods that directly carry DllImportAttribute; the type
    /// must match exactly and inherited attributes are not read.
    /// </summary>
    static public bool isMethodExtern( MethodInfo minf) {
      if( ! minf.IsStatic)
        return false;
      if( minf.IsAbstract)
        return false;
      var attrs = minf.GetCustomAttributes(false);
      if( attrs!=null) {
        for( int i=0; i<attrs.Length;i++) {
          Type attr = attrs[i].GetType();
          if( attr.Equals(typeof(DllImportAttribute)))
            return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Adds methods to the visited set before recursing, so recursive and mutually recursive calls
    /// terminate; overloads differ in ToString and count separately.
    /// </summary>
    private void genCallGraphRec( List<ILInstruction> instrs, Dictionary<String,MethodInfo> visited_methods) {
      List<MethodInfo> called_methods = getMethodCalls(instrs);
      List<MethodInfo> to_disassemble = new List<MethodInfo>();
      // filter visited methods
      for( int i=0; i<called_methods.Count; i++) {
        MethodInfo mi = called_methods[i];
        if(mi == null)
          continue;
        String str_mi = mi.ToString();
        if( visited_methods.ContainsKey(str_mi))
          continue;
        visited_methods.Add(str_mi,mi);
        to_disassemble.Add(mi);
      }
      for( int i=0; i<to_disassemble.Count; i++) {
        var new_code = new ILDisassembler(to_disassemble[i]).instructions;
        // Methods whose disassembly yields null instructions are not descended into.
        if( new_code!=null)
          genCallGraphRec( new_code, visited_methods);
      }
    }

    public void getFieldReferences(List<ILInstruction> instrs) {
      for( int i=0; i<instrs.Count; i++) {
        ILInstruction ci = instrs[i];
        if( ci.Code == OpCodes.Ldfld) {
          FieldInfo fi = (FieldInfo) ci.Operand;
        }
      }
    }

    public List<MethodInfo> getMethodCalls( List<ILInstruction> instrs) {
      List<MethodInfo> ret = new List<MethodInfo>();
      for( int i=0; i<instrs.Count; i++) {
        ILInstruction ci = instrs[i];
        if( ci.Code == OpCodes.Call ||
            ci.Code == OpCodes.Callvirt) {
          // Constructors reached by call are ConstructorInfo and fail this test, so only
          // MethodInfo targets are returned.
          if( ci.Operand is MethodInfo) {
            MethodInfo mi = (MethodInfo) ci.Operand;
            ret.Add(mi);
          }
        }
      }
      return ret;
    }


  } // end of class ComponentAnalyzer

} // end of namespace iterator cil
