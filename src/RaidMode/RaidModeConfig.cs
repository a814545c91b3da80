using BepInEx.Configuration;

namespace RaidMode
{
    internal static partial class RaidModeConfig
    {
        private static ConfigEntry<int> _partyLimit;
        private static ConfigEntry<bool> _hideRoomName;
        private static ConfigEntry<bool> _cozyBeds;
        private static ConfigEntry<bool> _blacksmithRepairs;

        // Bound whether or not the module is on, so the entries stay in the file and the panel.
        internal static void BindLiveSettings(ConfigFile config)
        {
            _partyLimit = config.Bind("RaidMode - Multiplayer", "Party Limit", 20,
                new ConfigDescription("Quantos jogadores uma sala criada por voce aceita.", new AcceptableValueRange<int>(1, 20)));
            _hideRoomName = config.Bind("RaidMode - Multiplayer", "Hide Room Name", false, "Digita o nome da sala como senha ao cria-la.");
            _cozyBeds = config.Bind("RaidMode - Party", "Cozy Beds", true, "Camas de estalagem aceitam dois jogadores.");
            _blacksmithRepairs = config.Bind("RaidMode - Party", "Blacksmith Repairs", true, "O ferreiro repara o equipamento de todos os jogadores.");
        }

        /// <summary>
        /// Read on every use, so a change in the panel applies at once.
        /// </summary>
        internal static class LiveSettings
        {
            internal static int PartyLimit => _partyLimit.Value;
            internal static bool ShareBlacksmithRepairs => _blacksmithRepairs.Value;
            internal static bool HideRoomName => _hideRoomName.Value;
            internal static bool CozyBeds => _cozyBeds.Value;
        }
    }
}
