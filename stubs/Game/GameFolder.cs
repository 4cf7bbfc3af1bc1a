// Stand-in for the game executable with the BepInEx loader (neither can be had here): the game folder,
// BepInEx's preloader (patchers run on Managed/Assembly-CSharp.dll with Cecil; only the patched
// assembly is ever loaded) and its chainloader (each plugin added to a GameObject, so its Awake runs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using BepInEx;
using BepInEx.Logging;
using Mono.Cecil;
using UnityEngine;
using Logger = BepInEx.Logging.Logger;

namespace Game;

internal sealed class GameFolder
{
    private const string GameAssembly = "Assembly-CSharp";
    private const string PatcherFile = "EnhancedPrefabLoader.Prepatch.dll";
    private const string PluginFile = "EnhancedPrefabLoader.Core.dll";

    private static readonly ManualLogSource PreloaderLog = Logger.CreateLogSource("Preloader");
    private static readonly ManualLogSource ChainloaderLog = Logger.CreateLogSource("BepInEx");

    /// <summary>Assemblies loaded from the game folder, by simple name.</summary>
    private readonly Dictionary<string, Assembly> loaded = new(StringComparer.OrdinalIgnoreCase);

    internal GameFolder(string root) => Root = Path.GetFullPath(root);

    internal string Root { get; }

    /// <summary>
    /// Lays out &lt;game&gt;/BepInEx/{core,patchers,plugins,config} and &lt;game&gt;/Managed, copies in the built
    /// game, patcher and plugin and each *_prefabloader folder of the content folders (replacing older
    /// copies), and keeps every user-data folder inside the game folder.
    /// </summary>
    internal void LayOut(IEnumerable<string> contentFolders)
    {
        Paths.SetPaths(Root);
        foreach (var dir in new[] { Paths.ManagedPath, Path.Combine(Paths.BepInExRootPath, "core"), Paths.PatcherPluginPath, Paths.PluginPath, Paths.ConfigPath })
            Directory.CreateDirectory(dir);

        var dist = Path.Combine(AppContext.BaseDirectory, "dist");
        File.Copy(Path.Combine(dist, GameAssembly + ".dll"), Path.Combine(Paths.ManagedPath, GameAssembly + ".dll"), true);
        File.Copy(Path.Combine(dist, PatcherFile), Path.Combine(Paths.PatcherPluginPath, PatcherFile), true);
        File.Copy(Path.Combine(dist, PluginFile), Path.Combine(Paths.PluginPath, PluginFile), true);

        foreach (var folder in contentFolders.Select(Path.GetFullPath))
        {
            var bundleFolders = Path.GetFileName(folder).EndsWith("_prefabloader", StringComparison.OrdinalIgnoreCase)
                ? [folder]
                : Directory.GetDirectories(folder, "*_prefabloader", new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive });
            foreach (var source in bundleFolders)
            {
                var target = Path.Combine(Paths.PluginPath, Path.GetFileName(source));
                if (Directory.Exists(target))
                    Directory.Delete(target, true);
                CopyDirectory(source, target);
                PreloaderLog.LogInfo($"Installed {Path.GetFileName(source)} into {Paths.PluginPath}");
            }
        }

        Application.persistentDataPath = Path.Combine(Root, "UserData");
        // On Linux LocalApplicationData is $XDG_DATA_HOME (used only if the folder exists); the
        // patcher keeps its enum values below it.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Root, "AppData")).FullName);
        AssemblyLoadContext.Default.Resolving += Resolve;
    }

    /// <summary>
    /// Runs every preloader patcher in BepInEx/patchers on the Managed assemblies it targets, writes the
    /// patched assemblies to BepInEx/cache and loads them; returns the loaded game assembly.
    /// </summary>
    internal Assembly RunPreloader()
    {
        var resolver = new DefaultAssemblyResolver();
        resolver.AddSearchDirectory(Paths.ManagedPath);
        // The engine stand-in sits beside this program rather than in Managed.
        resolver.AddSearchDirectory(AppContext.BaseDirectory);
        var patched = new Dictionary<string, AssemblyDefinition>(StringComparer.OrdinalIgnoreCase);

        foreach (var file in Directory.GetFiles(Paths.PatcherPluginPath, "*.dll", SearchOption.AllDirectories))
        {
            foreach (var type in LoadTypes(file).Where(t => t.IsPublic))
            {
                var targets = type.GetProperty("TargetDLLs", BindingFlags.Public | BindingFlags.Static);
                var patch = type.GetMethod("Patch", BindingFlags.Public | BindingFlags.Static, [typeof(AssemblyDefinition)]);
                if (targets is null || patch is null)
                    continue;
                PreloaderLog.LogInfo($"Loaded patcher [{type.FullName}] from {Path.GetFileName(file)}");
                try
                {
                    type.GetMethod("Initialize", BindingFlags.Public | BindingFlags.Static, Type.EmptyTypes)?.Invoke(null, null);
                    foreach (var target in (IEnumerable<string>)targets.GetValue(null))
                    {
                        var path = Path.Combine(Paths.ManagedPath, target);
                        if (!File.Exists(path))
                            continue;
                        if (!patched.TryGetValue(target, out var assembly))
                            patched[target] = assembly = AssemblyDefinition.ReadAssembly(path, new ReaderParameters { AssemblyResolver = resolver, InMemory = true });
                        patch.Invoke(null, [assembly]);
                    }
                    type.GetMethod("Finalizer", BindingFlags.Public | BindingFlags.Static, Type.EmptyTypes)?.Invoke(null, null);
                }
                catch (TargetInvocationException e)
                {
                    PreloaderLog.LogError($"Patcher [{type.FullName}] failed: {e.InnerException}");
                }
            }
        }

        var cache = Directory.CreateDirectory(Path.Combine(Paths.BepInExRootPath, "cache")).FullName;
        foreach (var (name, assembly) in patched)
        {
            var path = Path.Combine(cache, name);
            assembly.Write(path);
            Load(path);
            PreloaderLog.LogInfo($"Loaded patched assembly {assembly.Name.Name} from {path}");
        }

        // Without a patcher for it the game runs unpatched, as BepInEx leaves it.
        return loaded.TryGetValue(GameAssembly, out var game) ? game : Load(Path.Combine(Paths.ManagedPath, GameAssembly + ".dll"));
    }

    /// <summary>
    /// Loads every DLL in BepInEx/plugins (subfolders too), orders the [BepInPlugin] classes by their
    /// dependencies and adds each to its own GameObject kept across scenes.
    /// </summary>
    internal void RunChainloader()
    {
        var plugins = Directory.GetFiles(Paths.PluginPath, "*.dll", SearchOption.AllDirectories)
            .Where(DeclaresPlugin)
            .SelectMany(LoadTypes)
            .Where(t => !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() is not null)
            .ToDictionary(t => t.GetCustomAttribute<BepInPlugin>().GUID);
        ChainloaderLog.LogInfo($"{plugins.Count} plugin{(plugins.Count == 1 ? "" : "s")} to load");

        // Dependencies that are present (hard or soft) load first.
        var order = new List<Type>();
        var seen = new HashSet<Type>();
        void Visit(Type type)
        {
            if (!seen.Add(type))
                return;
            foreach (var dependency in type.GetCustomAttributes<BepInDependency>())
                if (plugins.TryGetValue(dependency.DependencyGUID, out var first))
                    Visit(first);
            order.Add(type);
        }
        foreach (var type in plugins.Values)
            Visit(type);

        foreach (var type in order)
        {
            var info = type.GetCustomAttribute<BepInPlugin>();
            var missing = type.GetCustomAttributes<BepInDependency>()
                .Where(d => d.Flags.HasFlag(BepInDependency.DependencyFlags.HardDependency) && !BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(d.DependencyGUID))
                .Select(d => d.DependencyGUID).ToList();
            if (missing.Count > 0)
            {
                ChainloaderLog.LogError($"Could not load [{info.Name} {info.Version}] because it has missing dependencies: {string.Join(", ", missing)}");
                continue;
            }
            ChainloaderLog.LogInfo($"Loading [{info.Name} {info.Version}]");
            var host = new GameObject(info.GUID);
            UnityEngine.Object.DontDestroyOnLoad(host);
            // The plugin's constructor enters it in Chainloader.PluginInfos; Awake runs here.
            host.AddComponent(type);
        }
        ChainloaderLog.LogMessage("Chainloader startup complete");
    }

    private Assembly Load(string path)
    {
        var assembly = AssemblyLoadContext.Default.LoadFromAssemblyPath(path);
        loaded[assembly.GetName().Name] = assembly;
        return assembly;
    }

    /// <summary>
    /// Like BepInEx, the chainloader loads only assemblies declaring a [BepInPlugin] type; others,
    /// such as the helper assemblies beside a bundle, are left to whoever loads them.
    /// </summary>
    private static bool DeclaresPlugin(string path)
    {
        try
        {
            using var module = ModuleDefinition.ReadModule(path);
            return module.Types.Any(t => t.CustomAttributes.Any(a => a.AttributeType.FullName == typeof(BepInPlugin).FullName));
        }
        catch (BadImageFormatException)
        {
            return false;
        }
    }

    private IEnumerable<Type> LoadTypes(string path)
    {
        try
        {
            return Load(path).GetTypes();
        }
        catch (Exception e) when (e is BadImageFormatException or FileLoadException or ReflectionTypeLoadException)
        {
            ChainloaderLog.LogError($"Failed to load {path}: {e.Message}");
            return [];
        }
    }

    /// <summary>
    /// Assembly-CSharp resolves to the patched copy only; other names to a DLL in the plugin or patcher
    /// folders.
    /// </summary>
    private Assembly Resolve(AssemblyLoadContext context, AssemblyName name)
    {
        if (loaded.TryGetValue(name.Name, out var assembly))
            return assembly;
        if (string.Equals(name.Name, GameAssembly, StringComparison.OrdinalIgnoreCase))
            return null;
        var file = new[] { Paths.PluginPath, Paths.PatcherPluginPath }
            .SelectMany(dir => Directory.EnumerateFiles(dir, name.Name + ".dll", SearchOption.AllDirectories))
            .FirstOrDefault();
        return file is null ? null : Load(file);
    }

    private static void CopyDirectory(string source, string target)
    {
        Directory.CreateDirectory(target);
        foreach (var file in Directory.GetFiles(source))
            File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
        foreach (var dir in Directory.GetDirectories(source))
            CopyDirectory(dir, Path.Combine(target, Path.GetFileName(dir)));
    }
}
