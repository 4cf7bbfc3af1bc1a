namespace CollectionWeaver.Core
{
    /// <summary>
    /// Logging entry point for the weaver and the registry. Lines below <see cref="LogLevel"/> are
    /// dropped, and a null <see cref="Logger"/> drops everything.
    /// </summary>
    public static class Log
    {
        #region Properties

        public static ILogger Logger { get; set; } = new ConsoleLogger();

        public static LogLevel LogLevel { get; set; } = LogLevel.Info;

        #endregion

        #region Public Methods

        public static void Debug(string message) => Write(LogLevel.Debug, message);

        public static void Info(string message) => Write(LogLevel.Info, message);

        public static void Warning(string message) => Write(LogLevel.Warning, message);

        public static void Error(string message) => Write(LogLevel.Error, message);

        #endregion

        #region Private Methods

        private static void Write(LogLevel level, string message)
        {
            if (level >= LogLevel)
                Logger?.Log(level, message);
        }

        #endregion
    }
}
