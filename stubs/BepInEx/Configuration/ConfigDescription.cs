// Stand-in for BepInEx 5's ConfigDescription (BepInEx can't be had here): the text written above a
// setting in its .cfg file.
namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public ConfigDescription(string description)
        {
            Description = description ?? string.Empty;
        }

        public string Description { get; }
    }
}
