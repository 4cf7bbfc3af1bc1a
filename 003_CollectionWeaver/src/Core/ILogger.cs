namespace CollectionWeaver.Core
{
    /// <summary>
    /// Receives the weaver's and the registry's log lines; set one on <see cref="Log.Logger"/>.
    /// </summary>
    public interface ILogger
    {
        void Log(LogLevel logLevel, string message);
    }
}
