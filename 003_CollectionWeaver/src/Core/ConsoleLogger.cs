/*
 * Writes each log line to the console as a timestamp, the level name and the message, tinted with
 * a color chosen per level. A lock around each write keeps one call's color change and text from
 * interleaving with another thread's. The console color in place before the call is restored
 * afterwards, even if the write throws.
 */
using System;

namespace CollectionWeaver.Core
{
    /// <summary>
    /// Default console logger for debugging purpose only
    /// </summary>
    public class ConsoleLogger : ILogger
    {
        #region Fields

        private readonly object logLock = new object();

        #endregion

        #region Public Methods

        public void Log(LogLevel logLevel, string message)
        {
            // The foreground color is process-wide console state, so setting it, writing and
            // restoring it must happen as one unit; without the lock two threads could swap colors
            // mid-line.
            lock (logLock)
            {
                ConsoleColor previousColor = Console.ForegroundColor;
                try
                {
                    Console.ForegroundColor = GetLevelColor(logLevel);
                    Console.WriteLine($"[{DateTime.Now:HH:mm:ss.fff}] [{logLevel}] {message}");
                }
                finally
                {
                    // Restoring inside finally leaves the console in its prior color even when
                    // WriteLine fails.
                    Console.ForegroundColor = previousColor;
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Levels without an entry here, such as any value added to LogLevel later, fall back to
        /// gray rather than throwing.
        /// </summary>
        private ConsoleColor GetLevelColor(LogLevel level) => level switch
        {
            LogLevel.Debug => ConsoleColor.DarkGray,
            LogLevel.Info => ConsoleColor.White,
            LogLevel.Warning => ConsoleColor.Yellow,
            LogLevel.Error => ConsoleColor.Red,
            _ => ConsoleColor.Gray
        };

        #endregion
    }
}
