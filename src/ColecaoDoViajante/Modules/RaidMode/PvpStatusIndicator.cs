using UnityEngine;

namespace ColecaoDoViajante.Modules.RaidMode
{
    internal static class PvpStatusIndicator
    {
        /// <summary>
        /// Drawn at the top right while the local player's PvP is on, panel open or not.
        /// </summary>
        internal static void Draw()
        {
            if (!global::RaidMode.RaidModeConfig.LocalPersonalPvpEnabled) return;
            GUI.Label(new Rect(Screen.width - 190f, 10f, 180f, 24f), "PvP pessoal: LIGADO");
        }
    }
}
