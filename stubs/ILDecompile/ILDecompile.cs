// Replacement for the ILDecompile IL reader (not served): only the members the project calls. Reads the IL bytes
// of a method body into instructions: the op code, the operand (branch targets as absolute int offsets, tokens
// resolved to types, methods, fields and strings), the offset, and the block marks the project's code sets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace ILDecompile
{
  public class ILInstruction
  {
    public OpCode Code;
    public object Operand;
    public int Offset;
    /// <summary>Set by the caller: the instruction starts a basic block, ends one, and the block's index.</summary>
    public bool Leader;
    public bool End;
    public int Block;

    public string GetCode() => Offset.ToString("X4") + ": " + Code.Name + (Operand == null ? "" : " " + Operand);
    public override string ToString() => GetCode();
  }

  public class ILDisassembler
  {
    static readonly Dictionary<short, OpCode> opCodes = typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
      .Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);

    public List<ILInstruction> instructions = new List<ILInstruction>();
    public Dictionary<int, ILInstruction> instruction_map = new Dictionary<int, ILInstruction>();

    public ILDisassembler(MethodBase method)
    {
      byte[] il = method.GetMethodBody()?.GetILAsByteArray() ?? new byte[0];
      var module = method.Module;
      Type[] typeArgs = method.DeclaringType != null && method.DeclaringType.IsGenericType ? method.DeclaringType.GetGenericArguments() : null;
      Type[] methodArgs = method.IsGenericMethod ? method.GetGenericArguments() : null;
      int pos = 0;
      while (pos < il.Length)
      {
        var instr = new ILInstruction { Offset = pos };
        short value = il[pos++];
        if (value == 0xFE) value = (short)(0xFE00 | il[pos++]);
        instr.Code = opCodes[value];
        switch (instr.Code.OperandType)
        {
          case OperandType.InlineNone: break;
          case OperandType.ShortInlineBrTarget: instr.Operand = pos + 1 + (sbyte)il[pos]; pos += 1; break;
          case OperandType.InlineBrTarget: instr.Operand = pos + 4 + BitConverter.ToInt32(il, pos); pos += 4; break;
          case OperandType.ShortInlineI: instr.Operand = instr.Code == OpCodes.Ldc_I4_S ? (object)(sbyte)il[pos] : il[pos]; pos += 1; break;
          case OperandType.ShortInlineVar: instr.Operand = il[pos]; pos += 1; break;
          case OperandType.InlineVar: instr.Operand = (int)BitConverter.ToUInt16(il, pos); pos += 2; break;
          case OperandType.InlineI: instr.Operand = BitConverter.ToInt32(il, pos); pos += 4; break;
          case OperandType.InlineI8: instr.Operand = BitConverter.ToInt64(il, pos); pos += 8; break;
          case OperandType.ShortInlineR: instr.Operand = BitConverter.ToSingle(il, pos); pos += 4; break;
          case OperandType.InlineR: instr.Operand = BitConverter.ToDouble(il, pos); pos += 8; break;
          case OperandType.InlineString: instr.Operand = module.ResolveString(BitConverter.ToInt32(il, pos)); pos += 4; break;
          case OperandType.InlineSwitch:
            int count = BitConverter.ToInt32(il, pos);
            int end = pos + 4 + 4 * count;
            instr.Operand = Enumerable.Range(0, count).Select(i => end + BitConverter.ToInt32(il, pos + 4 + 4 * i)).ToArray();
            pos = end;
            break;
          case OperandType.InlineSig: instr.Operand = module.ResolveSignature(BitConverter.ToInt32(il, pos)); pos += 4; break;
          default: // tokens: types, methods, fields
            int token = BitConverter.ToInt32(il, pos);
            pos += 4;
            try { instr.Operand = module.ResolveMember(token, typeArgs, methodArgs); }
            catch (ArgumentException) { instr.Operand = token; }
            break;
        }
        instructions.Add(instr);
        instruction_map.Add(instr.Offset, instr);
      }
    }
  }
}
