// PLACEHOLDER - replaced by the real module
using BepInEx.Configuration;
using HarmonyLib;
namespace ColecaoDoViajante.Modules.ExtraQuickSlots
{
    internal static class ExtraQuickSlotsModule
    {
        internal static int ExtraCount;
        internal static int Columns;
        internal static ConfigEntry<bool> Center;
        internal static void Init(ConfigFile config, Harmony harmony, bool enabled) { }
    }
}
