// Stand-in for BepInEx 5's BepInEx.Logging.Logger (BepInEx can't be had here): hands out log
// sources that write to stdout.
namespace BepInEx.Logging
{
    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }
}
