using System.Diagnostics;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace EnhancedPrefabLoader.Tests.EndToEnd;

/// <summary>
/// Runs the game stand-in (stubs/Game) as a user starts the game: one process a start, on one game
/// folder, with the commands written to its stdin. Content is the README example, or a copy of it
/// that a test changes.
/// </summary>
public sealed class GameRun : IDisposable
{
    private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(2);

    /// <summary>The game folder; starts on one instance share it, as launches of one install do.</summary>
    public string Game { get; } = Directory.CreateTempSubdirectory("epl-game-").FullName;

    /// <summary>The content folders handed to the game; the README example unless a test changes it.</summary>
    public List<string> Content { get; } = [Metadata("Examples")];

    public void Dispose() => Directory.Delete(Game, true);

    public static string Metadata(string key) =>
        typeof(GameRun).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value!;

    /// <summary>
    /// Replaces the content with a copy of the example whose descriptor <paramref name="change"/>
    /// edits; returns the copy's folder, for changes to its other files.
    /// </summary>
    public string UseExampleCopy(Action<JObject> change)
    {
        var copy = Path.Combine(Game, "content", "Example_prefabloader");
        Directory.CreateDirectory(copy);
        foreach (var file in Directory.GetFiles(Path.Combine(Metadata("Examples"), "Example_prefabloader")))
            File.Copy(file, Path.Combine(copy, Path.GetFileName(file)), true);
        var descriptorPath = Path.Combine(copy, "example.json");
        var descriptor = JObject.Parse(File.ReadAllText(descriptorPath));
        change(descriptor);
        File.WriteAllText(descriptorPath, descriptor.ToString());
        Content.Clear();
        Content.Add(copy);
        return copy;
    }

    /// <summary>
    /// Adds a second bundle beside the content: a copy of the example with each "Example" name made
    /// "Second" (its own bundle id, expansion, items, furniture and shop).
    /// </summary>
    public void AddSecondBundle()
    {
        var copy = Directory.CreateDirectory(Path.Combine(Game, "content", "Second_prefabloader")).FullName;
        foreach (var file in Directory.GetFiles(Path.Combine(Metadata("Examples"), "Example_prefabloader")))
            File.WriteAllText(Path.Combine(copy, Path.GetFileName(file).Replace("example", "second")),
                File.ReadAllText(file).Replace("Example", "Second").Replace("example", "second"));
        Content.Add(copy);
    }

    /// <summary>
    /// Installs another mod, by the metadata key naming its built plugin, into the game folder
    /// before the next start, as a player drops it into BepInEx/plugins.
    /// </summary>
    public GameRun Install(string mod)
    {
        var plugins = Directory.CreateDirectory(Path.Combine(Game, "BepInEx", "plugins")).FullName;
        File.Copy(Metadata(mod), Path.Combine(plugins, mod + ".dll"), true);
        return this;
    }

    /// <summary>One start; returns its exit code and everything it printed.</summary>
    public (int ExitCode, string Log) Start(params string[] commands)
    {
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        foreach (var arg in new[] { Metadata("GameStandIn"), Game }.Concat(Content))
            start.ArgumentList.Add(arg);

        using var process = Process.Start(start)!;
        var stdout = process.StandardOutput.ReadToEndAsync();
        var stderr = process.StandardError.ReadToEndAsync();
        foreach (var command in commands)
            process.StandardInput.WriteLine(command);
        process.StandardInput.Close();
        if (!process.WaitForExit(Timeout))
        {
            process.Kill(true);
            Assert.Fail($"The game did not quit within {Timeout}:\n{stdout.Result}");
        }
        return (process.ExitCode, stdout.Result + stderr.Result);
    }

    /// <summary>One start that must end with exit code 0; returns what it printed.</summary>
    public string Play(params string[] commands)
    {
        var (exitCode, log) = Start(commands);
        Assert.True(exitCode == 0, log);
        return log;
    }
}
