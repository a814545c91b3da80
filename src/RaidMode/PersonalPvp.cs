using ExitGames.Client.Photon;

namespace RaidMode
{
    /// <summary>
    /// Each player's choice is a custom property of his Photon player, so players who join later
    /// see it too. An event tells the others to refresh factions once the property has changed.
    /// </summary>
    internal static partial class RaidModeConfig
    {
        private const string PvpProperty = "ColecaoDoViajante.PvP";
        private const byte PvpChangedEvent = 171;

        static RaidModeConfig()
        {
            PhotonNetwork.OnEventCall += OnPhotonEvent;
        }

        internal static bool LocalPersonalPvpEnabled => IsOptedIn(PhotonNetwork.player);

        /// <summary>
        /// Local characters follow the local switch; remote ones the property of the Photon player
        /// that owns them. NPCs, summons included, are never opted in.
        /// </summary>
        internal static bool HasPersonalPvpEnabled(Character character)
        {
            if (character == null || character.PlayerType == PlayerSystem.PlayerTypes.NPC) return false;
            if (character.IsLocalPlayer) return LocalPersonalPvpEnabled;
            var view = character.GetComponent<PhotonView>();
            return view != null && IsOptedIn(view.owner);
        }

        internal static void TogglePersonalPvp()
        {
            var enabled = !LocalPersonalPvpEnabled;
            PhotonNetwork.player.SetCustomProperties(new Hashtable { { PvpProperty, enabled } });
            PhotonNetwork.RaiseEvent(PvpChangedEvent, enabled, true, new RaiseEventOptions { Receivers = ReceiverGroup.Others });
            PvPMode.RefreshAllTargetingFactions();
            ColecaoDoViajante.Plugin.Log?.LogInfo("PvP pessoal " + (enabled ? "ligado." : "desligado."));
        }

        private static void OnPhotonEvent(byte eventCode, object content, int senderId)
        {
            if (eventCode == PvpChangedEvent) PvPMode.RefreshAllTargetingFactions();
        }

        private static bool IsOptedIn(PhotonPlayer player)
        {
            return player != null && player.CustomProperties[PvpProperty] is bool enabled && enabled;
        }
    }
}
