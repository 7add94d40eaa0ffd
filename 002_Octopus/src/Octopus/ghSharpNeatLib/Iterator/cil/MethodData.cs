/*
 * Gathers analysis data for one method. The constructor disassembles it and builds its basic
 * blocks from the disassembler's instruction list and offset map. It then runs an Aggregator over
 * this object, records the distinct call and callvirt targets, and writes every ldfld operand to
 * the Rhino console. The Aggregator receives this object after basic_blocks is assigned but before
 * referenced_methods exists, so ReferencedMethods is still null during that call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ILDecompile;
using System.Reflection.Emit;
using Rhino;

namespace Octopus.ghSharpNeatLib.Iterator.cil
{
    public class MethodData
    {
        protected MethodBase method;
        protected ILDisassembler disassembler;
        protected Dictionary<string, MethodBase> referenced_methods;

        protected List<BasicBlock> basic_blocks;

        public MethodData(MethodBase method)
        {
            this.method = method;
            this.disassembler = new ILDisassembler(method);

            // buildBasicBlocks returns null when a branch target is missing, and that null is
            // stored as is.
            this.basic_blocks = BasicBlock.buildBasicBlocks(this.disassembler.instructions, this.disassembler.instruction_map);

            Aggregator aggr = new Aggregator();
            aggr.doit(this);

            this.createReferencedMethods();
            this.createFieldData();
        }

        public System.Type ReturnType
        {
            get
            {
                // Constructors are MethodBase but not MethodInfo, so they report void.
                MethodInfo minf = method as MethodInfo;
                if(minf != null)
                {
                    return minf.ReturnType;
                }
                return typeof(void);
            }
        }

        /// <summary>
        /// Same test as ComponentAnalyzer.isMethodExtern, but it accepts any MethodBase, including
        /// constructors.
        /// </summary>
        public static bool isExternal(MethodBase m)
        {
            //extern methods are static
            if (!m.IsStatic)
            {
                return false;
            }

            //extern methods are not abstract
            if (m.IsAbstract)
            {
                return false;
            }

            //check if there is a dll import attribute
            object[] attrs = m.GetCustomAttributes(false);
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

        private void buildCallGraph()
        {
            foreach(KeyValuePair<string, MethodBase> kvp in this.referenced_methods)
            {

            }

        }

        private void createReferencedMethods()
        {
            this.referenced_methods = new Dictionary<string, MethodBase>();
            for (int i = 0; i < this.disassembler.instructions.Count; i++)
            {
                ILInstruction instr = this.disassembler.instructions[i];
                if (instr.Code == OpCodes.Call || instr.Code == OpCodes.Callvirt)
                {
                    // The operand is cast to MethodBase, so constructor targets of call, as in
                    // base-constructor calls, are recorded too, unlike in
                    // ComponentAnalyzer.getMethodCalls.
                    MethodBase m = (MethodBase)instr.Operand;
                    string n = m.ToString();
                    // Keyed by signature text; repeated calls to the same signature keep the first
                    // MethodBase seen.
                    if(!this.referenced_methods.ContainsKey(n))
                    {
                        this.referenced_methods.Add(n, m);
                    }
                }
            }
        }

        private void createFieldData()
        {
            RhinoApp.WriteLine("Field data: " + this.method.Name);
            for (int i = 0; i < this.disassembler.instructions.Count; i++)
            {
                ILInstruction instr = this.disassembler.instructions[i];
                if(instr.Code == OpCodes.Ldfld)
                {
                    // The operand prints through its ToString, e.g. "Read field:Int32 f1".
                    RhinoApp.WriteLine("Read field:"+instr.Operand);
                }
            }
        }

        public List<BasicBlock> BasicBlocks { get { return this.basic_blocks; } }
        public Dictionary<string, MethodBase> ReferencedMethods { get { return this.referenced_methods; } }

        public MethodBase Method { get { return this.method; } }
        /// <summary>
        /// These are the disassembler's own objects, the same ones the basic-block pass marked with
        /// Leader, End and Block.
        /// </summary>
        public List<ILInstruction> Instructions { get { return this.disassembler.instructions; } }
        public Dictionary<int, ILInstruction> InstructionMap { get { return this.disassembler.instruction_map; } }
    }
}
