// Stand-in for BepInEx 5's ConfigDefinition (BepInEx can't be had here): a setting's section and key.
namespace BepInEx.Configuration
{
    public sealed record ConfigDefinition(string Section, string Key)
    {
        public override string ToString() => Section + "." + Key;
    }
}
