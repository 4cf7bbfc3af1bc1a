/*
 * Extension helpers for Mono.Cecil instructions that work out what an IL instruction loads, stores
 * or does to the evaluation stack. MatchCollectionLoad resolves the static type pushed by a local,
 * argument or field load and accepts it only when it is a supported list type with exactly the
 * given generic arguments. The local-slot helpers pair a store with a later load of the same
 * variable. The stack-count helpers turn an opcode's declared stack behaviour into numbers,
 * working out variable counts for calls from the called method's signature.
 */
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace CollectionWeaver.Extensions
{
    internal static class InstructionExtensions
    {
        internal static bool MatchCollectionLoad(this Instruction instruction, MethodDefinition method, TypeReference[] targetGenericArguments)
        {
            // IsLoadCode is a quick filter; it also admits constants, element, indirect and
            // address loads, which the switch below maps to null, so they never match.
            if (!instruction.OpCode.IsLoadCode())
                return false;

            // For an instance method ldarg.0 is the this pointer, so argument n maps to parameter
            // n-1; for a static method ldarg.n maps to parameter n directly.
            TypeReference collectionType = instruction.OpCode.Code switch
            {
                Code.Ldloc_0 => method.Body.GetVariableType(0),
                Code.Ldloc_1 => method.Body.GetVariableType(1),
                Code.Ldloc_2 => method.Body.GetVariableType(2),
                Code.Ldloc_3 => method.Body.GetVariableType(3),
                Code.Ldloc or Code.Ldloc_S => (instruction.Operand as VariableReference)?.VariableType,

                Code.Ldarg_0 => method.HasThis ? method.DeclaringType : method.GetParameterType(0),
                Code.Ldarg_1 => method.HasThis ? method.GetParameterType(0) : method.GetParameterType(1),
                Code.Ldarg_2 => method.HasThis ? method.GetParameterType(1) : method.GetParameterType(2),
                Code.Ldarg_3 => method.HasThis ? method.GetParameterType(2) : method.GetParameterType(3),
                Code.Ldarg or Code.Ldarg_S => (instruction.Operand as ParameterReference)?.ParameterType,

                Code.Ldfld or Code.Ldsfld => (instruction.Operand as FieldReference)?.FieldType,

                _ => null,
            };

            // A derived class such as one extending List<int> passes here, because
            // IsSupportedCollectionType walks the base types.
            if (collectionType is null || collectionType.IsSupportedCollectionType() is false)
                return false;

            // Arguments are compared by full name, in order: List<int> against targets
            // [System.Int32] matches, while List<string> or a different argument count does not.
            if (collectionType.GetGenericInstanceType() is GenericInstanceType generic)
                return targetGenericArguments.Select(x => x.FullName).SequenceEqual(generic.GenericArguments.Select(x => x.FullName));

            return false;
        }

        internal static bool IsComplementaryStOf(this Instruction stInstruction, Instruction ldInstruction)
        {
            // Only plain local stores and loads can pair; argument or field accesses give false.
            if (!stInstruction.OpCode.IsStloc() || !ldInstruction.OpCode.IsLdloc())
                return false;

            var stloc = stInstruction.GetLocalCodeIndex();
            var ldloc = ldInstruction.GetLocalCodeIndex();
            // The null check matters because two null int? values compare equal in C#; without it,
            // two instructions whose operands are not variables would pair. Example: stloc.1 and
            // ldloc.s with variable index 1 both give 1 and match.
            if (stloc != null && stloc == ldloc)
                return true;

            return false;
        }

        internal static int? GetLocalCodeIndex(this Instruction instr) => instr.OpCode.Code switch
        {
            Code.Stloc_0 or Code.Ldloc_0 => 0,
            Code.Stloc_1 or Code.Ldloc_1 => 1,
            Code.Stloc_2 or Code.Ldloc_2 => 2,
            Code.Stloc_3 or Code.Ldloc_3 => 3,
            Code.Stloc or Code.Ldloc or Code.Stloc_S or Code.Ldloc_S => (instr.Operand as VariableReference)?.Index,
            _ => null
        };

        /// <summary>
        /// Behaviours not listed, including any with no fixed count, are counted as popping
        /// nothing.
        /// </summary>
        internal static int GetStackPopCount(this Instruction inst) => inst.OpCode.StackBehaviourPop switch
        {
            StackBehaviour.Pop0 => 0,
            StackBehaviour.Pop1 => 1,
            StackBehaviour.Pop1_pop1 => 2,
            StackBehaviour.Popi => 1,
            StackBehaviour.Popi_pop1 => 2,
            StackBehaviour.Popi_popi => 2,
            StackBehaviour.Popi_popi8 => 2,
            StackBehaviour.Popi_popi_popi => 3,
            StackBehaviour.Popi_popr4 => 2,
            StackBehaviour.Popi_popr8 => 2,
            StackBehaviour.Popref => 1,
            StackBehaviour.Popref_pop1 => 2,
            StackBehaviour.Popref_popi => 2,
            StackBehaviour.Popref_popi_popi => 3,
            StackBehaviour.Popref_popi_popi8 => 3,
            StackBehaviour.Popref_popi_popr4 => 3,
            StackBehaviour.Popref_popi_popr8 => 3,
            StackBehaviour.Popref_popi_popref => 3,
            StackBehaviour.Varpop => GetVarPop(inst),
            _ => 0
        };

        internal static int GetStackPushCount(this Instruction inst) => inst.OpCode.StackBehaviourPush switch
        {
            StackBehaviour.Push0 => 0,
            StackBehaviour.Push1 => 1,
            StackBehaviour.Push1_push1 => 2,
            StackBehaviour.Pushi => 1,
            StackBehaviour.Pushi8 => 1,
            StackBehaviour.Pushr4 => 1,
            StackBehaviour.Pushr8 => 1,
            StackBehaviour.Pushref => 1,
            StackBehaviour.Varpush => GetVarPush(inst),
            _ => 0
        };

        /// <summary>
        /// For calls the count is the parameter count plus one for the instance; newobj creates its
        /// instance instead of popping it, so a two-parameter instance method called with callvirt
        /// pops 3, while newobj on a two-parameter constructor pops 2.
        /// </summary>
        internal static int GetVarPop(this Instruction inst)
        {
            if (inst.OpCode.FlowControl == FlowControl.Call && inst.Operand is MethodReference methodRef)
            {
                bool isExplicitThis = methodRef.HasThis && inst.OpCode.Code != Code.Newobj;
                return methodRef.Parameters.Count + (isExplicitThis ? 1 : 0);
            }
            // Any other variable-pop opcode, including a call whose operand is not a
            // MethodReference, counts as 0.
            return inst.OpCode.Code == Code.Switch ? 1 : 0;
        }

        /// <summary>
        /// A call pushes one value unless the called method returns void; non-call variable-push
        /// opcodes count as 0.
        /// </summary>
        internal static int GetVarPush(this Instruction inst) => inst.OpCode.FlowControl == FlowControl.Call && inst.Operand is MethodReference methodRef
            ? (methodRef.ReturnType.MetadataType != MetadataType.Void ? 1 : 0)
            : 0;
    }
}
