namespace CollectionWeaver.Core.Models.Core
{
    /// <summary>
    /// A namespace exists in an assembly only through a type declared in it. This one keeps
    /// CollectionWeaver.Core.Models.Core importable; it has no members.
    /// </summary>
    internal static class NamespaceAnchor
    {
    }
}
