using System;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace ColecaoDoViajante.Modules.HostStash
{
    /// <summary>
    /// A key opens the game's stash panel on the host's stash, so every player of the group can
    /// use it. The panel puts stored items into the stash it shows.
    /// </summary>
    internal static class HostStashModule
    {
        private static ConfigEntry<KeyboardShortcut> _key;
        private static GameObject _watcher;
        private static StashPanel _panel;

        internal static void Init(ConfigFile config, Harmony harmony, bool enabled)
        {
            // Bound even when the module is disabled, so the entry still appears in the panel.
            _key = config.Bind("Bau do Anfitriao", "Tecla para abrir", new KeyboardShortcut(KeyCode.F7), "Tecla que abre o bau do anfitriao do grupo.");
            if (!enabled) return;
            _watcher = new GameObject("ColecaoDoViajante_HostStash");
            UnityEngine.Object.DontDestroyOnLoad(_watcher);
            _watcher.AddComponent<KeyWatcher>();
            Plugin.Log.LogInfo("Modulo Bau do anfitriao ativo.");
        }

        internal static void Shutdown()
        {
            if (_watcher != null) UnityEngine.Object.Destroy(_watcher);
            if (_panel != null && _panel.IsDisplayed && _panel.m_stash == HostStash()) _panel.Hide();
            _watcher = null;
            _panel = null;
        }

        private static Character Find(Predicate<Character> match) =>
            CharacterManager.Instance == null ? null : CharacterManager.Instance.Characters.Values.Find(c => c != null && match(c));

        /// <summary>
        /// Offline or as the host, this is the player's own stash; a guest gets the stash of the
        /// player character (not an NPC or creature) that the master client owns.
        /// </summary>
        private static ItemContainer HostStash()
        {
            var host = PhotonNetwork.offlineMode || PhotonNetwork.isMasterClient ? CharacterManager.Instance.GetFirstLocalCharacter()
                : PhotonNetwork.masterClient == null ? null
                : Find(c => c.PlayerType != PlayerSystem.PlayerTypes.NPC && c.GetComponent<PhotonView>()?.ownerId == PhotonNetwork.masterClient.ID);
            return host == null ? null : host.Inventory.Stash;
        }

        private static void Open()
        {
            var local = CharacterManager.Instance == null ? null : CharacterManager.Instance.GetFirstLocalCharacter();
            if (local == null || local.CharacterUI == null || local.CharacterUI.StashPanel == null) return;
            var stash = HostStash();
            if (stash == null)
            {
                local.CharacterUI.ShowInfoNotification("Bau do anfitriao indisponivel.");
                return;
            }
            _panel = local.CharacterUI.StashPanel;
            _panel.Show(stash);
        }

        private sealed class KeyWatcher : MonoBehaviour
        {
            private void Update()
            {
                // A key meant for the F5 panel is not a game action.
                if (!Plugin.ConfigPanelVisible && _key.Value.IsDown()) Open();
            }
        }
    }
}
