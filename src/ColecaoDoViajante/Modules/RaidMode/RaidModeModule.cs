/*
 * Always binds the RaidMode live settings. When the module is enabled, it also uses its own
 * Harmony instance to patch every HarmonyPatch class in the RaidMode namespace, plus
 * CreateRoomPatch. Shutdown then removes exactly those patches.
 */
using System;
using BepInEx.Configuration;
using HarmonyLib;

namespace ColecaoDoViajante.Modules.RaidMode
{
    internal static class RaidModeModule
    {
        private static Harmony _harmony;

        internal static void Init(ConfigFile config, bool enabled)
        {
            // Bound before the enabled check, so the live settings exist even while the module is
            // off.
            global::RaidMode.RaidModeConfig.BindLiveSettings(config);
            if (!enabled) return;
            // An instance of its own, so Shutdown removes only the grand group patches.
            _harmony = new Harmony(Plugin.PluginGuid + ".raidmode");
            foreach (var type in typeof(RaidModeModule).Assembly.GetTypes())
                if (type.Namespace == "RaidMode" && type.IsDefined(typeof(HarmonyPatch), false)) _harmony.PatchAll(type);
            // CreateRoomPatch sits in this module's namespace, not in RaidMode, so the loop above
            // skips it and it is patched here.
            _harmony.PatchAll(typeof(CreateRoomPatch));
            Plugin.Log.LogInfo("Modulo Grupo ampliado ativo: ate " + global::RaidMode.RaidModeConfig.LiveSettings.PartyLimit + " jogadores.");
        }

        internal static void Shutdown()
        {
            // Because of the null check, calling Shutdown before Init, or with the module
            // disabled, does nothing.
            _harmony?.UnpatchSelf();
            _harmony = null;
        }

        // Every room the player creates admits the party limit. __1 is the room options argument.
        [HarmonyPatch(typeof(PhotonNetwork), "CreateRoom", new Type[] { typeof(string), typeof(RoomOptions), typeof(TypedLobby) })]
        private static class CreateRoomPatch
        {
            private static void Prefix(RoomOptions __1)
            {
                // Null options are left as they are. The byte cast keeps only the low eight bits,
                // so a PartyLimit of 300 gives 44.
                if (__1 != null) __1.MaxPlayers = (byte)global::RaidMode.RaidModeConfig.LiveSettings.PartyLimit;
            }
        }
    }
}
