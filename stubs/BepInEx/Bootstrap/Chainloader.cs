// Stand-in for BepInEx 5's BepInEx.Bootstrap.Chainloader (BepInEx can't be had here): the loaded
// plugins by GUID. Each BaseUnityPlugin enters itself when it is created.
using System.Collections.Generic;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}
