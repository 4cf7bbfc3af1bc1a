/*
 * Gives the type of a local slot, or null when the index lies outside the method's variables.
 */
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace CollectionWeaver.Extensions
{
    internal static class MethodBodyExtensions
    {
        internal static TypeReference GetVariableType(this MethodBody body, int index)
        {
            if (index < 0 || index >= body.Variables.Count)
                return null;
            return body.Variables[index].VariableType;
        }
    }
}
