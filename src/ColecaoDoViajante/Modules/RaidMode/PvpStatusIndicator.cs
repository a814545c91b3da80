// PLACEHOLDER - replaced by the real module
namespace ColecaoDoViajante.Modules.RaidMode
{
    internal static class PvpStatusIndicator
    {
        internal static void Draw() { }
    }
}
