/*
 * Maps method parameters and argument-load instructions to parameter types and positions, counting
 * only declared parameters and never the implicit this.
 */
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace CollectionWeaver.Extensions
{
    internal static class MethodDefinitionExtensions
    {
        /// <summary>
        /// Out-of-range indexes give null, which is how MatchCollectionLoad treats ldarg.3 in a
        /// method with fewer parameters.
        /// </summary>
        internal static TypeReference GetParameterType(this MethodDefinition method, int index)
        {
            if (index < 0 || index >= method.Parameters.Count)
                return null;
            return method.Parameters[index].ParameterType;
        }

        /// <summary>
        /// In an instance method ldarg.0 loads this, has no parameter position and falls through to
        /// null; ldarg and ldarg.s take the index held by their operand.
        /// </summary>
        internal static int? GetParameterIndex(this MethodDefinition method, Instruction instr) => instr.OpCode.Code switch
        {
            Code.Ldarg_0 when !method.HasThis => 0,
            Code.Ldarg_1 when !method.HasThis => 1,
            Code.Ldarg_1 when method.HasThis => 0,
            Code.Ldarg_2 when method.HasThis => 1,
            Code.Ldarg_2 when !method.HasThis => 2,
            Code.Ldarg_3 when method.HasThis => 2,
            Code.Ldarg_3 when !method.HasThis => 3,
            Code.Ldarg or Code.Ldarg_S => (instr.Operand as ParameterReference)?.Index,
            _ => null
        };
    }
}
