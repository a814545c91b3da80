// PLACEHOLDER - replaced by the real module
namespace RaidMode
{
    internal static partial class RaidModeConfig
    {
        internal static bool LocalPersonalPvpEnabled => false;
        internal static bool HasPersonalPvpEnabled(Character character) => false;
        internal static void TogglePersonalPvp() { }
    }
}
