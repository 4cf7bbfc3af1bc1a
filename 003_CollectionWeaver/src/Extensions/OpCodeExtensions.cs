/*
 * Classifies Cecil opcodes into groups by what they do: loads of locals, arguments, constants,
 * fields, array elements, indirect values, null or strings, plus local stores and several kinds of
 * branch. Each check is a switch over the opcode's Code, so a code not named in a group is outside
 * it. IsLoadCode combines the load groups and serves as the first filter in MatchCollectionLoad,
 * while IsLdloc and IsStloc let IsComplementaryStOf recognise a store and a load of the same local
 * slot.
 */
using Mono.Cecil.Cil;

namespace CollectionWeaver.Extensions
{
    internal static class OpCodeExtensions
    {
        /// <summary>
        /// True for any opcode in one of the load groups below; those groups are broader than the
        /// loads whose type MatchCollectionLoad can resolve.
        /// </summary>
        internal static bool IsLoadCode(this OpCode opCode) => opCode.IsLdloc() ||
            opCode.IsLdarg() ||
            opCode.IsLdc() ||
            opCode.IsLdelem() ||
            opCode.IsFieldLoad() ||
            opCode.IsLdNullOrStr() ||
            opCode.IsLdind();

        /// <summary>
        /// Covers instance and static field loads; field address loads are not included.
        /// </summary>
        internal static bool IsFieldLoad(this OpCode opCode) => opCode.Code switch
        {
            Code.Ldfld or Code.Ldsfld => true,
            _ => false
        };

        /// <summary>
        /// Both the short forms with a built-in slot index and the forms carrying a variable
        /// operand count, keeping this group aligned with IsStloc.
        /// </summary>
        internal static bool IsLdloc(this OpCode opCode) => opCode.Code switch
        {
            Code.Ldloc_0 or
            Code.Ldloc_1 or
            Code.Ldloc_2 or
            Code.Ldloc_3 or
            Code.Ldloc or Code.Ldloc_S => true,
            _ => false
        };

        /// <summary>
        /// Includes ldarga and ldarga.s, which push an argument's address rather than its value.
        /// </summary>
        internal static bool IsLdarg(this OpCode opCode) => opCode.Code switch
        {
            Code.Ldarg_0 or
            Code.Ldarg_1 or
            Code.Ldarg_2 or
            Code.Ldarg_3 or
            Code.Ldarg or
            Code.Ldarg_S or
            Code.Ldarga or
            Code.Ldarga_S => true,
            _ => false
        };

        /// <summary>
        /// Covers every integer and floating-point constant form, including the built-in 0 to 8 and
        /// -1 shortcuts.
        /// </summary>
        internal static bool IsLdc(this OpCode opCode) => opCode.Code switch
        {
            Code.Ldc_I4_0 or
            Code.Ldc_I4_1 or
            Code.Ldc_I4_2 or
            Code.Ldc_I4_3 or
            Code.Ldc_I4_4 or
            Code.Ldc_I4_5 or
            Code.Ldc_I4_6 or
            Code.Ldc_I4_7 or
            Code.Ldc_I4_8 or
            Code.Ldc_I4_M1 or
            Code.Ldc_I4 or
            Code.Ldc_I4_S or
            Code.Ldc_R4 or
            Code.Ldc_I8 or
            Code.Ldc_R8 => true,
            _ => false
        };

        /// <summary>
        /// Only ldelem.i4, ldelem.ref and ldelem.any are recognised; other typed element loads
        /// return false.
        /// </summary>
        internal static bool IsLdelem(this OpCode opCode) => opCode.Code switch
        {
            Code.Ldelem_I4 or
            Code.Ldelem_Ref or
            Code.Ldelem_Any => true,
            _ => false
        };

        /// <summary>
        /// Indirect loads through a pointer or reference; ldind.i is not in the list.
        /// </summary>
        internal static bool IsLdind(this OpCode opCode) => opCode.Code switch
        {
            Code.Ldind_I1 or
            Code.Ldind_I2 or
            Code.Ldind_I4 or
            Code.Ldind_I8 or
            Code.Ldind_U1 or
            Code.Ldind_U2 or
            Code.Ldind_U4 or
            Code.Ldind_R4 or
            Code.Ldind_R8 or
            Code.Ldind_Ref => true,
            _ => false
        };

        /// <summary>
        /// Groups the two loads that push a reference constant rather than a numeric one.
        /// </summary>
        internal static bool IsLdNullOrStr(this OpCode opCode) => opCode.Code switch
        {
            Code.Ldnull or
            Code.Ldstr => true,
            _ => false
        };

        /// <summary>
        /// Mirrors IsLdloc, so IsComplementaryStOf can pair a store with a load of the same slot.
        /// </summary>
        internal static bool IsStloc(this OpCode opCode) => opCode.Code switch
        {
            Code.Stloc_0 or
            Code.Stloc_1 or
            Code.Stloc_2 or
            Code.Stloc_3 or
            Code.Stloc or Code.Stloc_S => true,
            _ => false
        };

        /// <summary>
        /// Determines if an opcode is neutral (no stack change and no flow control impact)
        /// </summary>
        internal static bool IsNeutral(this OpCode opCode)
            => opCode.Code switch
            {
                Code.Nop => true,
                Code.Unaligned or Code.Volatile or Code.Tail or Code.Constrained or Code.Readonly => true,
                _ => false
            };

        /// <summary>
        /// Determines if an opcode is an unconditional branch
        /// </summary>
        internal static bool IsUnconditionalBranch(this OpCode opCode)
            => opCode.Code switch
            {
                Code.Br_S or Code.Br or Code.Leave or Code.Leave_S => true,
                _ => false
            };

        /// <summary>
        /// Determines if an opcode is a conditional branch
        /// </summary>
        internal static bool IsConditionalBranch(this OpCode opCode)
            => opCode.Code switch
            {
                Code.Brtrue_S or Code.Brfalse_S or Code.Brtrue or Code.Brfalse => true,
                _ => false
            };

        /// <summary>
        /// Determines if an opcode is a comparison branch
        /// </summary>
        internal static bool IsCompareBranch(this OpCode opCode)
            => opCode.Code switch
            {
                Code.Beq_S or Code.Bge_S or Code.Bgt_S or Code.Ble_S or Code.Blt_S => true,
                Code.Beq or Code.Bge or Code.Bgt or Code.Ble or Code.Blt => true,
                Code.Bne_Un_S or Code.Bge_Un_S or Code.Bgt_Un_S or Code.Ble_Un_S or Code.Blt_Un_S => true,
                Code.Bne_Un or Code.Bge_Un or Code.Bgt_Un or Code.Ble_Un or Code.Blt_Un => true,
                _ => false
            };

        /// <summary>
        /// Determines if an opcode is a switch branch
        /// </summary>
        internal static bool IsSwitchBranch(this OpCode opCode) => opCode.Code == Code.Switch;
    }
}
