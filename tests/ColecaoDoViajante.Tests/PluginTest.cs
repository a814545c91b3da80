/*
 * Shared setup for the plugin tests. The constructor resets the simulated engine and the static
 * game state (Photon flags and player list, the sent RPC and event lists, quest events), then adds
 * the game managers to a Game object. Load and Unload go through the BepInEx Chainloader. Dispose
 * unloads, resets again and deletes the per-test config folder. All of this state is static, so
 * the assembly attribute turns off xUnit's parallel runs so that no two tests touch it at once.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using ColecaoDoViajante;
using SideLoader;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ColecaoDoViajante.Tests
{
    /// <summary>
    /// Base of every test: a fresh engine, game managers and Photon state, a config folder of its
    /// own; Load() then loads SideLoader and the plugin through the loader, as the host does.
    /// </summary>
    public abstract class PluginTest : IDisposable
    {
        /// <summary>
        /// A new GUID in "N" format (32 hex digits, no dashes) gives each test instance its own
        /// temporary folder.
        /// </summary>
        protected readonly string ConfigDir = Path.Combine(Path.GetTempPath(), "cdv-" + Guid.NewGuid().ToString("N"));
        protected readonly GameObject Game;

        protected PluginTest()
        {
            EngineHost.Reset();
            LogCapture.Lines.Clear();
            // ConfigPath is pointed at the per-test folder before any Load, so the plugin's cfg
            // goes there. The folder itself is not created, so tests that write a cfg before Load
            // create it first.
            Paths.ConfigPath = ConfigDir;
            // Defaults are offline, master and a single player with ID 1; subclasses change them
            // after this constructor.
            PhotonNetwork.offlineMode = true;
            PhotonNetwork.isMasterClient = true;
            PhotonNetwork.isNonMasterClientInRoom = PhotonNetwork.inRoom = false;
            PhotonNetwork.player = new PhotonPlayer { ID = 1, NickName = "Jogador" };
            PhotonNetwork.playerList = new[] { PhotonNetwork.player };
            PhotonNetwork.room = null;
            PhotonNetwork.SentRpcs.Clear();
            PhotonNetwork.SentEvents.Clear();
            QuestEventManager.m_questEvents.Clear();
            Game = new GameObject("Game");
            Game.AddComponent<AreaManager>();
            Game.AddComponent<CharacterManager>();
            Game.AddComponent<ItemManager>();
            Game.AddComponent<QuestEventManager>();
            Game.AddComponent<RPCManager>();
        }

        protected static string LogText => string.Join("\n", LogCapture.Lines);

        protected Plugin Load()
        {
            // SideLoader's plugin type is passed ahead of the plugin, and one frame is run before
            // Plugin.Instance is returned.
            Chainloader.LoadPlugins(typeof(SLPlugin), typeof(Plugin));
            EngineHost.RunFrame();
            return Plugin.Instance;
        }

        /// <summary>
        /// Used by Dispose and directly by tests that check the state after unloading.
        /// </summary>
        protected void Unload() => Chainloader.UnloadAll();

        /// <summary>Opens the F5 panel and runs the frames its first draw needs.</summary>
        protected static void OpenPanel()
        {
            EngineHost.PressKey(KeyCode.F5);
            EngineHost.RunFrames(2);
        }

        protected Character NewCharacter(string name, PlayerSystem.PlayerTypes type, Vector3 position)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            var character = go.AddComponent<Character>();
            character.Name = name;
            character.PlayerType = type;
            // Registered with CharacterManager so the game and the plugin see the character like
            // any other.
            CharacterManager.Instance.AddCharacter(character);
            return character;
        }

        public virtual void Dispose()
        {
            Unload();
            EngineHost.Reset();
            // Deletion errors are ignored, including a folder that was never created because no
            // cfg was written.
            try { Directory.Delete(ConfigDir, true); } catch { }
        }
    }
}
