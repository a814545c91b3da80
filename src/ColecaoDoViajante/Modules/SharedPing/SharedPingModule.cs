// PLACEHOLDER - replaced by the real module
using HarmonyLib;
namespace ColecaoDoViajante.Modules.SharedPing
{
    internal static class SharedPingModule
    {
        internal static void Init(Harmony harmony, bool enabled) { }
        internal static void Tick() { }
        internal static void DrawOverlay() { }
    }
}
