// Stand-in for BepInEx 5's Paths (BepInEx can't be had here): the folders of a game install,
// set by the host before the preloader patchers and plugins run.
using System.IO;

namespace BepInEx
{
    public static class Paths
    {
        public static string GameRootPath { get; private set; }

        public static string BepInExRootPath { get; private set; }

        public static string PluginPath { get; private set; }

        public static string PatcherPluginPath { get; private set; }

        public static string ConfigPath { get; private set; }

        public static string ManagedPath { get; private set; }

        /// <summary>
        /// Lays the paths out as BepInEx 5 does: &lt;game&gt;/BepInEx/{plugins,patchers,config} and
        /// &lt;game&gt;/Managed.
        /// </summary>
        public static void SetPaths(string gameRoot)
        {
            GameRootPath = Path.GetFullPath(gameRoot);
            BepInExRootPath = Path.Combine(GameRootPath, "BepInEx");
            PluginPath = Path.Combine(BepInExRootPath, "plugins");
            PatcherPluginPath = Path.Combine(BepInExRootPath, "patchers");
            ConfigPath = Path.Combine(BepInExRootPath, "config");
            ManagedPath = Path.Combine(GameRootPath, "Managed");
        }
    }
}
