/*
 * Holds small sample types (BaseClass, SubClass, ValType, A, B) exercised by getILCode, plus
 * ComponentAnalyzer, which inspects a Grasshopper component by reflection. getILCode first calls
 * VMRuntimeService.createTestMethod and feeds the result to MethodData, then calls copyFieldValues
 * with an A and a B. If the assembly from BuildAssembly has a DummyComponent type, it calls
 * ReplaceMethod with that type's SolveInstance and the component's. Only then does it disassemble
 * the component's SolveInstance into ILInstruction objects. generateCallGraph walks the direct
 * call and callvirt targets of that IL recursively, disassembling each method once, and prints the
 * static extern ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ILDecompile;
using Rhino;
using Grasshopper.Kernel;
using System.Reflection.Emit;
using System.Reflection;

namespace Octopus.ghSharpNeatLib.Iterator.cil
{
    public class BaseClass
    {
        public virtual void doit()
        {
        }

        public void call()
        {
            BaseClass[] b = new BaseClass[10];
            BaseClass a = new BaseClass();
            if (a != null)
            {
                a.call();
            }
            else
            {
                a.doit();
            }

            ValType vt = new ValType(10);
            // b[3] is null, which string concatenation renders as empty; vt prints through
            // ValType's default ToString, which gives the type name.
            Console.WriteLine("aaa"+b[3]+" "+vt);
        }

        public int myCall(int a, int b, string c)
        {
            return a + b;
        }
    }

    public class SubClass : BaseClass
    {
        public override void doit()
        {
        }
    }

    public struct ValType
    {
        public int some;

        public ValType(int a)
        {
            some = a;
        }
    }

    public class A
    {
        private int f1;
        protected int f2;
        static private int s1;

        public A()
        {
        }

        public A(int a, int b, int c)
        {
            f1 = a;
            f2 = b;
            // s1 is static, so every A built with this constructor overwrites the single value
            // that all instances print.
            s1 = c;
        }

        public virtual void doit()
        {
            RhinoApp.WriteLine("DOIT:" + f1 + " " + f2 + " " + s1);
        }
    }

    public class B : A
    {
        public int b1;
    }

    public class ComponentAnalyzer
    {
        public static void testCode(MethodInfo minf)
        {
            // Constructing MethodData runs its whole pipeline: disassembly, basic blocks,
            // aggregation, the referenced-method table and the field printout.
            MethodData md = new MethodData(minf);
        }

        public List<ILInstruction> getILCode(GH_Component comp)
        {
            MethodInfo minf = VMRuntimeService.createTestMethod();

            RhinoApp.WriteLine("----------------------");
            var mm = typeof(BaseClass).GetMethod("call", BindingFlags.Instance | BindingFlags.Public);
            testCode(minf);
            RhinoApp.WriteLine("----------------------");

            RhinoApp.WriteLine("analyze:" + comp.Name);

            Type type = comp.GetType();

            // If the component type has no non-public instance SolveInstance, the method returns
            // null after the test output above has already been written.
            var cmeth = type.GetMethod("SolveInstance", BindingFlags.NonPublic | BindingFlags.Instance);
            if (cmeth == null)
            {
                return null;
            }

            // Only the presence of a public CollectData is checked; a missing one also ends the
            // method with null.
            var cmeth2 = type.GetMethod("CollectData", BindingFlags.Public | BindingFlags.Instance);
            if (cmeth2 == null)
            {
                return null;
            }
           
            // a gets f1=10, f2=20 and static s1=30, while b starts with default fields. Both doit
            // calls go through A.doit, so the output shows whatever copyFieldValues left in b
            // beside a's values, with s1 printing 30 for both.
            A a = new A(10, 20, 30);
            B b = new B();
            VMRuntimeService.copyFieldValues(a, b);

            a.doit();
            b.doit();

            Type dummy = VMRuntimeService.BuildAssembly().GetType("DummyComponent");
            // GetType returns null when the built assembly has no DummyComponent, and
            // ReplaceMethod is then skipped.
            if(dummy != null)
            {
                var dummy_meth = dummy.GetMethod("SolveInstance", BindingFlags.NonPublic | BindingFlags.Instance);
                VMRuntimeService.ReplaceMethod(dummy_meth, cmeth);
            }

            // The returned instructions are those of the component's SolveInstance, disassembled
            // after the ReplaceMethod call.
            ILDisassembler il = new ILDisassembler(cmeth);
            return il.instructions;
        }

        public static void methodStuff()
        {
        }

        public void generateCallGraph(List<ILInstruction> instrs)
        {
            // Keyed by MethodInfo.ToString(), which is the signature text without the declaring
            // type, so methods with identical signatures on different types share one entry.
            Dictionary<string, MethodInfo> visited_methods = new Dictionary<string, MethodInfo>();
            genCallGraphRec(instrs, visited_methods);

            foreach (MethodInfo m in visited_methods.Values)
            {
                // isMethodExtern already rejects non-static methods, so the IsStatic test here
                // does not change the result.
                if (m.IsStatic && isMethodExtern(m))
                {
                    RhinoApp.WriteLine(m.ToString());
                }
            }

        }

        /// <summary>
        /// Passing false to GetCustomAttributes skips inherited attributes, and the type comparison
        /// is exact, so only DllImportAttribute applied directly to the method counts.
        /// </summary>
        public static bool isMethodExtern(MethodInfo minf)
        {
            //extern methods are static
            if (!minf.IsStatic)
            {
                return false;
            }

            //extern methods are not abstract
            if (minf.IsAbstract)
            {
                return false;
            }

            //check if there is a dll import attribute
            object[] attrs = minf.GetCustomAttributes(false);
            if (attrs != null)
            {
                for (int i = 0; i < attrs.Length; i++)
                {
                    if (attrs[i].GetType().Equals(typeof(System.Runtime.InteropServices.DllImportAttribute)))
                    {
                        return true;
                    }
                }
            }

            //well, it's not extern
            return false;
        }

        private void genCallGraphRec(List<ILInstruction> instrs, Dictionary<string, MethodInfo> visited_methods)
        {
            List<MethodInfo> method_calls = getMethodCalls(instrs);

            //find methods that:
            //1. are directly called here (we ignore indirect calls)
            //2. have not been visited in total (we neither visit each method multiple times, nor loop)
            List<MethodInfo> methods_to_visit = new List<MethodInfo>();
            for (int i = 0; i < method_calls.Count; i++)
            {
                MethodInfo m = method_calls[i];
                if (m == null)
                {
                    continue;
                }

                string n = m.ToString();
                if (visited_methods.ContainsKey(n))
                {
                    continue;
                }

                //first visit
                visited_methods.Add(n, m);
                methods_to_visit.Add(m);
            }

            //call genCallGraph on all unvisited methods which are reachable from here
            for (int i = 0; i < methods_to_visit.Count; i++)
            {
                // Every callee is marked visited before any recursion starts, so a method called
                // several times here is disassembled once, and cycles in the call graph end the
                // recursion.
                ILDisassembler il = new ILDisassembler(methods_to_visit[i]);
                // A method that yields no instruction list, such as one without a body, is
                // recorded as visited but not descended into.
                if (il.instructions != null)
                {
                    genCallGraphRec(il.instructions, visited_methods);
                }
            }
        }

        public void getFieldReferences(List<ILInstruction> instrs)
        {
            for(int i = 0; i < instrs.Count; i++)
            {
                ILInstruction instr = instrs[i];
                if(instr.Code == OpCodes.Ldfld)
                {
                    FieldInfo x = (FieldInfo)instr.Operand;
                }
            }
        }

        /// <summary>
        /// Collects call and callvirt targets in instruction order, keeping duplicates;
        /// ConstructorInfo and other non-MethodInfo operands are left out.
        /// </summary>
        public List<MethodInfo> getMethodCalls(List<ILInstruction> instrs)
        {
            List<MethodInfo> minfs = new List<MethodInfo>();
            for(int i = 0; i < instrs.Count; i++)
            {
                ILInstruction instr = instrs[i];
                if(instr.Code == OpCodes.Call || instr.Code == OpCodes.Callvirt)
                {
                    if (instr.Operand is MethodInfo)
                    {
                        MethodInfo m = (MethodInfo)instr.Operand;
                        minfs.Add(m);
                    }
                }
            }
            return minfs;
        }

    }
}
