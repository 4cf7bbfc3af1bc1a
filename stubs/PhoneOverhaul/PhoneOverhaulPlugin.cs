// Stand-in for the Phone Overhaul mod (outside code that can't be had here), written from the loader's
// bridge: the plugin under its GUID, the app spec whose fields the bridge sets, and the registry it
// registers apps with. The registry keeps the apps, and OpenApp is the player tapping one on the phone.
using System;
using System.Collections.Generic;
using BepInEx;

namespace PhoneOverhaul
{
    [BepInPlugin("munch.PhoneOverhaul", "Phone Overhaul", "1.0.0")]
    public class PhoneOverhaulPlugin : BaseUnityPlugin
    {
    }
}

namespace PhoneOverhaul.API
{
    /// <summary>One phone app: its id, name, images (by name) and what a tap on it does.</summary>
    public class AppSpec
    {
        public string AppId;
        public string DisplayName;
        public string Icon;
        public string InnerBackground;
        public string OuterBackground;
        public Action OnClick;
    }

    /// <summary>The registered phone apps, by id.</summary>
    public class AppRegistry
    {
        private readonly Dictionary<string, AppSpec> apps = new Dictionary<string, AppSpec>();

        public void Register(AppSpec spec)
        {
            apps[spec.AppId] = spec;
            BepInEx.Logging.Logger.CreateLogSource("Phone Overhaul").LogInfo($"Registered app {spec.AppId} ({spec.DisplayName})");
        }

        internal AppSpec Get(string appId) =>
            apps.TryGetValue(appId, out var spec) ? spec : throw new ArgumentException($"No phone app {appId}");
    }

    public static class PhoneOverhaulAPI
    {
        public static AppRegistry Registry { get; } = new AppRegistry();

        /// <summary>The player taps the app on the phone.</summary>
        public static void OpenApp(string appId) => Registry.Get(appId).OnClick?.Invoke();
    }
}
