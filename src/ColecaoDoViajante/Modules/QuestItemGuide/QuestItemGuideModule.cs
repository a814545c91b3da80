// PLACEHOLDER - replaced by the real module
using BepInEx.Configuration;
using HarmonyLib;
namespace ColecaoDoViajante.Modules.QuestItemGuide
{
    internal static class QuestItemGuideModule
    {
        internal static void Init(ConfigFile config, Harmony harmony, bool enabled) { }
        internal static void Tick() { }
    }
}
