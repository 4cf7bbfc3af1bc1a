/*
 * Base for list handlers: subclasses register field names in AcceptedFieldNames, and
 * ShouldHandleCall accepts only calls whose name is registered.
 */
using System.Collections.Generic;
using CollectionWeaver.Core;

namespace EnhancedPrefabLoader.Core.InterceptorHandlers;

public abstract class BaseListHandler<T> : ListInterceptorHandler<T>
{
    protected HashSet<string> AcceptedFieldNames { get; } = new();

    public override bool ShouldHandleCall(string fieldName)
    {
        return AcceptedFieldNames.Contains(fieldName);
    }
}
