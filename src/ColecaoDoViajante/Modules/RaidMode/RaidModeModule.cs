// PLACEHOLDER - replaced by the real module
using BepInEx.Configuration;
namespace ColecaoDoViajante.Modules.RaidMode
{
    internal static class RaidModeModule
    {
        internal static void Init(ConfigFile config, bool enabled) { }
        internal static void Shutdown() { }
    }
}
