// PLACEHOLDER - replaced by the real module
using BepInEx.Configuration;
namespace ColecaoDoViajante.Modules.QuestRecovery
{
    internal static class QuestRecoveryModule
    {
        internal static void Init(ConfigFile config) { }
        internal static string RestoreAllActiveMissionTimers() => "";
        internal static string RestoreRustAndVengeanceAfterExpiry() => "";
        internal static string GetRustAndVengeanceStatus() => "";
    }
}
