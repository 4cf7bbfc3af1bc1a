using System;
using System.Collections.Generic;
using Mono.Cecil;
using CollectionWeaver.Core.Bindings;

namespace CollectionWeaver.IL
{
    /// <summary>
    /// Selects the fields whose List&lt;T&gt; calls are woven, each named "Type.field".
    /// </summary>
    public class WeaverOptions
    {
        private readonly HashSet<string> includedFields = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// Adds a field by its declaring type's name and its own name, e.g.
        /// "CPlayerData.m_SetItemPriceList", and returns these options for chaining.
        /// </summary>
        public WeaverOptions IncludeField(string qualifiedField)
        {
            includedFields.Add(qualifiedField);
            return this;
        }

        internal bool IsIncluded(FieldReference field) => includedFields.Contains(FieldKey.Of(field));
    }
}
