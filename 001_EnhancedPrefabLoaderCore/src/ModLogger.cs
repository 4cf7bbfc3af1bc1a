using BepInEx.Logging;

/// <summary>
/// Writes the plugin's log lines through one BepInEx log source, created on first use so that
/// logging works from the very start. An optional source names the method the line comes from.
/// </summary>
internal static class ModLogger
{
    private const string LogSourceName = "EnhancedPrefabLoader";

    private static ManualLogSource? logSource;

    private static ManualLogSource LogSource => logSource ??= BepInEx.Logging.Logger.CreateLogSource(LogSourceName);

    internal static void Debug(string message, string? source = null) => LogSource.LogDebug(Format(message, source));

    internal static void Info(string message, string? source = null) => LogSource.LogInfo(Format(message, source));

    internal static void Warning(string message, string? source = null) => LogSource.LogWarning(Format(message, source));

    internal static void Error(string message, string? source = null) => LogSource.LogError(Format(message, source));

    // For example, ("Saved", "SaveToFile") gives "[SaveToFile] Saved".
    private static string Format(string message, string? source)
        => string.IsNullOrEmpty(source) ? message : $"[{source}] {message}";
}
