using Mono.Cecil;

namespace CollectionWeaver.Core.Bindings
{
    /// <summary>
    /// Builds the "Type.field" key that <see cref="IL.WeaverOptions"/> selects fields by and that
    /// woven code passes to ListInterceptor&lt;T&gt; as the field name.
    /// </summary>
    internal static class FieldKey
    {
        /// <summary>
        /// Uses the declaring type's name without its namespace, e.g. "CPlayerData.m_SetItemPriceList".
        /// </summary>
        internal static string Of(FieldReference field) => $"{field.DeclaringType.Name}.{field.Name}";
    }
}
