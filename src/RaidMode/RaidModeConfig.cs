// PLACEHOLDER - replaced by the real module
namespace RaidMode
{
    internal static partial class RaidModeConfig
    {
        internal static class LiveSettings
        {
            internal static bool ShareBlacksmithRepairs => false;
            internal static bool HideRoomName => false;
            internal static bool CozyBeds => false;
        }
    }
}
