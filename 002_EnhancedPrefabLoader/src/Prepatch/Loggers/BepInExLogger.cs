/*
 * Adapts CollectionWeaver's ILogger interface to BepInEx logging: the constructor creates one
 * named log source, and each Log call sends the message to that source's method for the matching
 * level.
 */
using CollectionWeaver.Core;
using ILogger = CollectionWeaver.Core.ILogger;
using LogLevel = CollectionWeaver.Core.LogLevel;
using BepInEx.Logging;

namespace EnhancedPrefabLoader.Prepatch.Loggers
{
    public class BepInExLogger : ILogger
    {
        private readonly ManualLogSource logSource;
        public BepInExLogger(string sourceName)
        {
            logSource = BepInEx.Logging.Logger.CreateLogSource(sourceName);
        }
        public void Log(LogLevel logLevel, string message)
        {
            // Any other LogLevel value matches no case, so nothing is written.
            switch (logLevel)
            {
                case LogLevel.Debug:
                    logSource.LogDebug(message);
                    break;
                case LogLevel.Info:
                    logSource.LogInfo(message);
                    break;
                case LogLevel.Warning:
                    logSource.LogWarning(message);
                    break;
                case LogLevel.Error:
                    logSource.LogError(message);
                    break;
            }
        }
    }
}
