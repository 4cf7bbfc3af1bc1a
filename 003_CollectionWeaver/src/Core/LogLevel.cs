namespace CollectionWeaver.Core
{
    /// <summary>
    /// Ordered by rising severity, so <see cref="Log.LogLevel"/> works as a minimum.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error
    }
}
