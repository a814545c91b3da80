// PLACEHOLDER - replaced by the real module
using BepInEx.Configuration;
using HarmonyLib;
namespace ColecaoDoViajante.Modules.HostStash
{
    internal static class HostStashModule
    {
        internal static void Init(ConfigFile config, Harmony harmony, bool enabled) { }
        internal static void Shutdown() { }
    }
}
