using System;
using System.Collections.Generic;

using Mono.Cecil;
using CollectionWeaver.Core;

namespace CollectionWeaver.Extensions
{
    internal static class TypeReferenceExtensions
    {
        /// <summary>
        /// Both caches are static, keyed by full name and kept for the life of the process. A name
        /// seen once keeps its first answer, including a cached null.
        /// </summary>
        private static readonly Dictionary<string, bool> collectionTypeCache = new Dictionary<string, bool>();
        private static readonly Dictionary<string, GenericInstanceType> genericInstanceCache = new Dictionary<string, GenericInstanceType>();

        internal static bool IsSupportedCollectionType(this TypeReference typeRef) => typeRef.IsListType();

        internal static bool IsListType(this TypeReference typeRef)
        {
            if (!collectionTypeCache.TryGetValue(typeRef.FullName, out bool result))
            {
                // True for a constructed List<T> or IList<T>, or for any type whose resolved base
                // chain reaches one. Open definitions are not GenericInstanceType and so give
                // false, as does a type that cannot be resolved.
                result = (typeRef.Namespace == "System.Collections.Generic" && (typeRef.Name == "List`1" || typeRef.Name == "IList`1"))
                    && typeRef is GenericInstanceType
                    || typeRef.Resolve()?.BaseType?.IsListType() == true;

                collectionTypeCache[typeRef.FullName] = result;
            }
            return result;
        }

        internal static GenericInstanceType GetGenericInstanceType(this TypeReference typeRef)
        {
            if (!genericInstanceCache.TryGetValue(typeRef.FullName, out GenericInstanceType result))
            {
                try
                {
                    // Walks base types to the nearest constructed generic, e.g. a class deriving
                    // from List<string> gives List<string>.
                    result = typeRef is GenericInstanceType git ? git : typeRef.Resolve().BaseType?.GetGenericInstanceType();
                    genericInstanceCache[typeRef.FullName] = result;
                }
                catch (Exception ex)
                {
                    Log.Debug($"Failed to resolve generic instance type for {typeRef.FullName}: {ex.Message}");
                    // A failed resolution is cached as null so it is not retried.
                    genericInstanceCache[typeRef.FullName] = null;
                }
            }
            return result;
        }

        internal static bool IsEquivalentTo(
            this TypeReference source,
            TypeReference target,
            GenericInstanceType genericContext = null)
        {
            if (source == null || target == null) return false;

            // Equal full names settle the match before generic parameters are considered. Generic
            // instances and arrays only compare with their own kind, and any other mismatch gives
            // false.
            if (source.FullName == target.FullName)
                return true;

            if (source is GenericParameter gps)
                return gps.TryResolveAndMatch(target, genericContext);

            if (target is GenericParameter gpt)
                return gpt.TryResolveAndMatch(source, genericContext);

            if (source is GenericInstanceType gsrc && target is GenericInstanceType gtgt)
                return gsrc.IsEquivalentTo(gtgt, genericContext);

            if (source is ArrayType arr && target is ArrayType arrT)
                return arr.IsEquivalentTo(arrT, genericContext);

            return false;
        }

        /// <summary>
        /// Generic instances match when they close the same generic type over equivalent
        /// arguments, e.g. Predicate&lt;!0&gt; in a List&lt;int&gt; call and Predicate&lt;T&gt; in
        /// ListInterceptor&lt;T&gt;.
        /// </summary>
        internal static bool IsEquivalentTo(
            this GenericInstanceType source,
            GenericInstanceType target,
            GenericInstanceType genericContext = null)
        {
            if (source.ElementType.FullName != target.ElementType.FullName
                || source.GenericArguments.Count != target.GenericArguments.Count)
                return false;

            for (int i = 0; i < source.GenericArguments.Count; i++)
            {
                if (!source.GenericArguments[i].IsEquivalentTo(target.GenericArguments[i], genericContext))
                    return false;
            }
            return true;
        }

        internal static bool IsEquivalentTo(
            this ArrayType source,
            ArrayType target,
            GenericInstanceType genericContext = null)
            => source.Rank == target.Rank && source.ElementType.IsEquivalentTo(target.ElementType, genericContext);

        /// <summary>
        /// Two type parameters match by position, e.g. List's !0 and ListInterceptor's T. Otherwise a
        /// type parameter stands for the context's argument at its position, which must be
        /// equivalent to the other type. A method parameter, a missing context or an out-of-range
        /// position gives false.
        /// </summary>
        internal static bool TryResolveAndMatch(
            this GenericParameter genericParameter,
            TypeReference other,
            GenericInstanceType genericContext)
        {
            if (other is GenericParameter otherParameter)
                return genericParameter.Type == otherParameter.Type && genericParameter.Position == otherParameter.Position;

            if (genericContext is null
                || genericParameter.Type != GenericParameterType.Type
                || genericParameter.Position >= genericContext.GenericArguments.Count)
                return false;

            var resolved = genericContext.GenericArguments[genericParameter.Position];

            // An argument that is itself a type parameter cannot be resolved further here, and
            // other is not one, so they differ. Stopping also keeps this from recursing forever.
            if (resolved is GenericParameter)
                return false;

            return resolved.IsEquivalentTo(other, genericContext);
        }
    }
}
