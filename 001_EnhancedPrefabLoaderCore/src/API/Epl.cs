namespace EnhancedPrefabLoader.API;

/// <summary>
/// The entry point other mods reach the loader through. The plugin hands over its API once, in
/// its Awake; a mod that declares a dependency on the loader finds it set in its own Awake.
/// </summary>
public static class Epl
{
    /// <summary>
    /// The loader's API. Null until the plugin has started. Its members always read the current
    /// state, so one reference can be kept for the whole session.
    /// </summary>
    public static IEplApi Api { get; internal set; }
}
