using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Octopus.ghSharpNeatLib.Iterator.cil;
using System.CodeDom.Compiler;

namespace Octopus.ghSharpNeatLib.Iterator.cil
{
    /// <summary>
    /// Runtime experiments: running raw machine code through a delegate, emitting IL into a saved
    /// assembly, compiling C# source in memory, and redirecting one method's entry to another's.
    /// </summary>
    public class VMRuntimeService
    {
        // multiply(a,b) = a*b
        private delegate uint BinaryOp(uint a, uint b);
        /// <summary>
        /// Picks the byte sequence by pointer size, so a 32-bit process gets the x86 variant and a
        /// 64-bit process the x64 variant.
        /// </summary>
        private static readonly byte[] multiply = IntPtr.Size == 4 ?
            // x86 machine code
            new byte[] { 
              0x8b, 0x44, 0x24, 0x04,   //mov eax, [esp+4]  
              0x0f, 0xaf, 0x44, 0x24, 0x08, // imul eax, [esp+8]
              0xc3  // ret 
            } :
            // x64 machine code
            new byte[] { 
              0x0f, 0xaf, 0xca,  // imul ecx, edx
              0x8b, 0xc1,        // mov eax, ecx 
              0xc3               // ret
            };
        /// <summary>
        /// Win32 call that changes page protection on a memory range; it is used to make the pinned
        /// byte array executable before calling it.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool VirtualProtect(IntPtr address, IntPtr size, uint protect, out uint oldProtect);
        public static void duplicateType(Object obj)
        {

            Type t = obj.GetType();


        }

        /// <summary>
        /// Collects every instance and static field, public or not, declared anywhere in the chain
        /// from t up to, but not including, Object.
        /// </summary>
        public static Dictionary<String, FieldInfo> getAllFields(Type t)
        {
            Dictionary<String, FieldInfo> res = new Dictionary<String, FieldInfo>();

            // Stops at Object, so a t that is Object itself yields an empty dictionary.
            while (!t.Equals(typeof(Object)))
            {
                FieldInfo[] fields = t.GetFields(BindingFlags.Instance |
                  BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);


                for (int i = 0; i < fields.Length; i++)
                {
                    // GetFields also returns inherited members; keeping only fields declared on t
                    // means each level adds just its own fields.
                    if (fields[i].DeclaringType.Equals(t))
                    {
                        // Add throws on a duplicate key, so a base-class field with the same name
                        // as a derived field makes the whole call throw.
                        res.Add(fields[i].Name, fields[i]);
                    }
                }

                t = t.BaseType;
            }
            return res;
        }

        /// <summary>
        /// Copies the value of every field of source's type chain (getAllFields) into target, which
        /// must be of that type or derived from it. Constants are left out.
        /// </summary>
        public static void copyFieldValues(Object source, Object target)
        {
            foreach (FieldInfo field in getAllFields(source.GetType()).Values)
            {
                if (!field.IsLiteral)
                {
                    field.SetValue(target, field.GetValue(source));
                }
            }
        }

        const long COUNT = 1024 * 4096;

        /// <summary>
        /// Emits a static method "call" into a save-only dynamic assembly, writes it to disk and
        /// returns it looked up by name.
        /// </summary>
        public static MethodInfo createTestMethod()
        {
            AssemblyName assemblyName = new AssemblyName();
            assemblyName.Name = "HelloReflectionEmit";
            AssemblyBuilder assemblyBuilder =
              AppDomain.CurrentDomain.DefineDynamicAssembly(
              assemblyName, AssemblyBuilderAccess.Save);

            ModuleBuilder moduleBuilder =
              assemblyBuilder.DefineDynamicModule(
              assemblyName.Name, "MyAss.dll");

            TypeBuilder typeBuilder = moduleBuilder.DefineType("TestType", TypeAttributes.Public);

            MethodBuilder methodBuilder = typeBuilder.DefineMethod(
                    "call",
                    MethodAttributes.Family | MethodAttributes.Static |
                    MethodAttributes.FamANDAssem,
                    typeof(void),
                    null);
            // Get a code generator for the method
            ILGenerator il = methodBuilder.GetILGenerator();



            // Add the machine code for the specific method
            GCHandle pinnedArray = GCHandle.Alloc(multiply, GCHandleType.Pinned);
            // Receives the protection flags that were in force before VirtualProtect changed them.
            uint ret;
            VirtualProtect(pinnedArray.AddrOfPinnedObject(), (IntPtr)multiply.Length,
              // PAGE_EXECUTE_READWRITE
              0x40,
              out ret);

            // Create a C# delegate
            BinaryOp op = (BinaryOp)Marshal.GetDelegateForFunctionPointer(
                    pinnedArray.AddrOfPinnedObject(),
                    typeof(BinaryOp));

            Label l0 = il.DefineLabel();
            Label l1 = il.DefineLabel();

            // Four constants go on the stack; Bge compares the top two (100 >= 200), which is
            // false, so execution falls through.
            il.Emit(OpCodes.Ldc_I4, 11);
            il.Emit(OpCodes.Ldc_I4, 22);
            il.Emit(OpCodes.Ldc_I4, 100);
            il.Emit(OpCodes.Ldc_I4, 200);

            il.Emit(OpCodes.Bge, l0);


            // On the fall-through path 11 + 22 = 33 is printed; the other path would print 11 -
            // 22.
            il.Emit(OpCodes.Add);
            il.Emit(OpCodes.Call, typeof(Console).GetMethod("WriteLine", new Type[] { typeof(int) }));
            il.Emit(OpCodes.Br, l1);
            il.MarkLabel(l0);

            il.Emit(OpCodes.Sub);
            il.Emit(OpCodes.Call, typeof(Console).GetMethod("WriteLine", new Type[] { typeof(int) }));
            il.MarkLabel(l1);

            il.Emit(OpCodes.Ldstr, "My First OpCodes that worked");
            il.Emit(OpCodes.Call, typeof(Console).GetMethod("WriteLine", new Type[] { typeof(String) }));

            il.Emit(OpCodes.Ret);

            // CreateType must run before Save, or the type is not written into the saved module.
            Type type = typeBuilder.CreateType();

            Rhino.RhinoApp.WriteLine(type.ToString());
            assemblyBuilder.Save("MyAss.dll");

            // The lookup asks for Public members, while the method was defined with family access
            // flags.
            return type.GetMethod("call", BindingFlags.Static | BindingFlags.Public);



        }

        /// <summary>
        /// Compiles a small Grasshopper component subclass from source and returns the in-memory
        /// assembly.
        /// </summary>
        public static System.Reflection.Assembly BuildAssembly()
        {
            string source = "using System;"
              + "using Grasshopper.Kernel;"
              + "using MathComponents.FunctionComponents;"
                + "public class DummyComponent : Component_Series"
              + "{"
              + "protected override void SolveInstance(IGH_DataAccess DA){}"
              + "};";

            // Create the compiler and its parameter object
            ICodeCompiler compiler = new Microsoft.CSharp.CSharpCodeProvider().CreateCompiler();
            System.CodeDom.Compiler.CompilerParameters parameters =
              new System.CodeDom.Compiler.CompilerParameters();

            // Fixed absolute reference paths; compilation fails when these files are not at these
            // locations.
            parameters.ReferencedAssemblies.Add
            ("C:\\Documents and Settings\\Administrator\\Application Data\\McNeel\\Rhinoceros\\5.0\\Plug-ins\\Grasshopper {B45A29B1-4343-4035-989E-044E8580D9CF}\\0.9.56.0\\Grasshopper.dll");
            parameters.ReferencedAssemblies.Add
            ("C:\\Documents and Settings\\Administrator\\Application Data\\McNeel\\Rhinoceros\\5.0\\Plug-ins\\Grasshopper {B45A29B1-4343-4035-989E-044E8580D9CF}\\0.9.56.0\\GH_IO.dll");
            parameters.ReferencedAssemblies.Add
            ("C:\\Documents and Settings\\Administrator\\Application Data\\McNeel\\Rhinoceros\\5.0\\Plug-ins\\Grasshopper {B45A29B1-4343-4035-989E-044E8580D9CF}\\0.9.56.0\\Components\\Mathematics.gha");

            parameters.GenerateExecutable = false;
            parameters.GenerateInMemory = true; // So we can run it           

            // Compile the source into an assembly
            System.CodeDom.Compiler.CompilerResults results =
              compiler.CompileAssemblyFromSource(parameters, source);

            // Check for errors
            if (results.Errors.HasErrors)
            {
                // All compiler errors are gathered into a single message, so the thrown exception
                // lists every line and column at once.
                StringBuilder sb = new StringBuilder("Compiler Errors :\r\n");
                foreach (System.CodeDom.Compiler.CompilerError error in results.Errors)
                {
                    sb.AppendFormat("Line {0},{1}\t: {2}\n",
                           error.Line, error.Column, error.ErrorText);
                }
                throw new Exception(sb.ToString());
            }

            return results.CompiledAssembly;
        }



        /// <summary>
        /// Returns a pointer to the slot that holds the method's code address, which ReplaceMethod
        /// then overwrites.
        /// </summary>
        public static unsafe System.IntPtr GetMethodAddress(MethodBase method)
        {


            // A dynamic method has no declaring-type slot table, so its slot is reached through
            // its internal handle instead.
            if (method is DynamicMethod)
            {
                IntPtr RuntimeMethodHandle = GetDynamicMethodRuntimeHandle(method);
                byte* asm = (byte*)RuntimeMethodHandle.ToPointer();

                // The slot lies six pointer-sized words past the handle, so its byte offset is 48
                // on 64-bit and 24 on 32-bit.
                if (IntPtr.Size == 8)
                {
                    UInt64* asmP = (UInt64*)asm;
                    asmP += 6;
                    return new IntPtr(asmP);
                }
                UInt32* asmP2 = (UInt32*)asm;
                asmP2 += 6;
                return new IntPtr(asmP2);
            }


            // PrepareMethod forces JIT compilation, so the slot already holds compiled code before
            // it is read or overwritten.
            RuntimeHelpers.PrepareMethod(method.MethodHandle);
            int mhandleOffset = 10;


            IntPtr mhandle = method.MethodHandle.Value;
            UInt64* mhandlePtr = (UInt64*)mhandle.ToPointer();
            // Takes bits 32-39 of the first 64-bit word of the method handle as an index into the
            // type's slot table.
            int MInd = (int)((*mhandlePtr >> 32) & 0xFF);
            if (IntPtr.Size == 8)
            {
                mhandle = (method.DeclaringType).TypeHandle.Value;
                UInt64* hndlPtr64 = (UInt64*)mhandle.ToPointer();

                // The slot sits (index + 10) pointer-sized words past the type handle, e.g. index
                // 3 lands 104 bytes in on 64-bit.
                return new IntPtr(hndlPtr64 + MInd + mhandleOffset);

            }
            mhandle = (method.DeclaringType).TypeHandle.Value;
            UInt32* hndlPtr32 = (UInt32*)mhandle.ToPointer();

            return new IntPtr(hndlPtr32 + MInd + mhandleOffset);
        }





        private static IntPtr GetDynamicMethodRuntimeHandle(MethodBase method)
        {
            if (method is DynamicMethod)
            {

                // Reads the non-public field m_method through reflection, because
                // DynamicMethod.MethodHandle cannot be used for this.
                RuntimeMethodHandle dynamicHandle = (RuntimeMethodHandle)typeof(DynamicMethod).GetField("m_method", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(method);
                return dynamicHandle.Value;
            }
            return method.MethodHandle.Value;
        }


        /// <summary>
        /// Copies one pointer-sized word from srcAdr into dest's slot, so calls to dest run the
        /// code srcAdr points to.
        /// </summary>
        public static unsafe void ReplaceMethod(System.IntPtr srcAdr, MethodBase dest)
        {

            IntPtr ptrDest = GetMethodAddress(dest);

            if (IntPtr.Size == 8)
            {
                UInt64* addrDestI64 = (UInt64*)ptrDest.ToPointer();
                UInt64* srcInd = (UInt64*)srcAdr.ToPointer();

                *addrDestI64 = *srcInd;
            }
            else
            {

                UInt32* addrDestI32 = (UInt32*)ptrDest.ToPointer();
                UInt32* srcInd2 = (UInt32*)srcAdr.ToPointer();

                *addrDestI32 = *srcInd2;

            }



        }

        /// <summary>
        /// Points dest at source's code; both methods need compatible signatures for callers of
        /// dest to behave correctly.
        /// </summary>
        public static void ReplaceMethod(MethodBase source, MethodBase dest)
        {
            IntPtr srcAdr = GetMethodAddress(source);

            ReplaceMethod(srcAdr, dest);
        }



    }

}
