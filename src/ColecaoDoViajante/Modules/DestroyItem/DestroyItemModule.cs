// PLACEHOLDER - replaced by the real module
using HarmonyLib;
namespace ColecaoDoViajante.Modules.DestroyItem
{
    internal static class DestroyItemModule
    {
        internal static void Init(Harmony harmony) { }
    }
}
