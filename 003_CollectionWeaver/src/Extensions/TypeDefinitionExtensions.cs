/*
 * Tests whether a Cecil type definition is a reference-type class rather than an interface or
 * value type.
 */
using Mono.Cecil;

namespace CollectionWeaver.Extensions
{
    internal static class TypeDefinitionExtensions
    {
        internal static bool IsClassType(this TypeDefinition typeDef)
            => typeDef.IsClass && !typeDef.IsInterface && !typeDef.IsValueType;
    }
}
