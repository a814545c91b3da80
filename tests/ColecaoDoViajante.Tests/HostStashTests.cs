/*
 * Tests the host stash module, which opens on a key read from the Bau do Anfitriao config section.
 * A guest sees and fills the stash of the character owned by the master client, while an offline
 * player gets his own stash. Nothing opens while the F5 panel is open, and with no host character
 * a notification is shown instead. A config file that turns the module off keeps the key but
 * ignores it.
 */
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;

namespace ColecaoDoViajante.Tests
{
    public class HostStashTests : PluginTest
    {
        /// <summary>
        /// Tags the character with a PhotonView owner id and gives it a UI with a stash panel; the
        /// owner id is what ties a character to a PhotonPlayer ID.
        /// </summary>
        Character Player(string name, PlayerSystem.PlayerTypes type, int owner)
        {
            var c = NewCharacter(name, type, Vector3.zero);
            c.gameObject.AddComponent<PhotonView>().ownerId = owner;
            c.CharacterUI = new GameObject("UI").AddComponent<CharacterUI>();
            c.CharacterUI.StashPanel = new GameObject("StashPanel").AddComponent<StashPanel>();
            return c;
        }

        static Item NewItem(string name)
        {
            var item = new GameObject(name).AddComponent<Item>();
            item.Name = name;
            return item;
        }

        static void PressStashKey()
        {
            // Single throws unless the section holds exactly one entry, so the disabled-module
            // test also proves the key is still registered.
            var key = (KeyboardShortcut)Plugin.Instance.Config.Single(e => e.Key.Section == "Bau do Anfitriao").Value.BoxedValue;
            EngineHost.PressKey(key.MainKey);
            EngineHost.RunFrame();
        }

        [Fact]
        public void GuestOpensHostStashAndStoresItemThere()
        {
            var hostPlayer = new PhotonPlayer { ID = 2, NickName = "Anfitriao" };
            PhotonNetwork.offlineMode = PhotonNetwork.isMasterClient = false;
            PhotonNetwork.inRoom = PhotonNetwork.isNonMasterClientInRoom = true;
            PhotonNetwork.playerList = new[] { hostPlayer, PhotonNetwork.player };
            PhotonNetwork.masterClient = hostPlayer;
            // A creature the host conjured is his too, but its stash is not the host's.
            NewCharacter("Fantasma", PlayerSystem.PlayerTypes.NPC, Vector3.zero).gameObject.AddComponent<PhotonView>().ownerId = 2;
            var host = Player("Host", PlayerSystem.PlayerTypes.Remote, 2);
            var guest = Player("Guest", PlayerSystem.PlayerTypes.Local, 1);
            var gem = NewItem("Gema");
            host.Inventory.Stash.AddItem(gem);
            Load();

            PressStashKey();
            var panel = guest.CharacterUI.StashPanel;
            Assert.True(panel.IsDisplayed);
            Assert.Equal(new[] { gem }, panel.m_stash.GetContainedItems());

            var sword = NewItem("Espada");
            panel.PutItem(sword);
            // The sword lands in the host's stash after the gem, and nothing goes into the guest's
            // own stash.
            Assert.Equal(new[] { gem, sword }, host.Inventory.Stash.GetContainedItems());
            Assert.Empty(guest.Inventory.Stash.GetContainedItems());

            Unload();
            // Unload also hides the stash panel it opened.
            Assert.False(panel.IsDisplayed);
        }

        [Fact]
        public void OfflineOpensOwnStashNotWhileF5PanelIsOpenAndMissingHostIsReported()
        {
            var me = Player("Eu", PlayerSystem.PlayerTypes.Local, 1);
            Player("Outro", PlayerSystem.PlayerTypes.Remote, 2);
            var panel = me.CharacterUI.StashPanel;
            Load();
            Assert.Contains("Modulo Bau do anfitriao ativo.", LogText);

            OpenPanel();
            PressStashKey();
            // The first press comes while the F5 panel is open and shows nothing.
            Assert.False(panel.IsDisplayed);

            OpenPanel();
            PressStashKey();
            Assert.True(panel.IsDisplayed);
            Assert.Same(me.Inventory.Stash, panel.m_stash);

            panel.Hide();
            PhotonNetwork.offlineMode = PhotonNetwork.isMasterClient = false;
            PhotonNetwork.masterClient = new PhotonPlayer { ID = 3 };
            PressStashKey();
            // As a guest whose master client has ID 3, which no character's PhotonView owns, the
            // key opens nothing and gives a notification.
            Assert.False(panel.IsDisplayed);
            Assert.Equal("Bau do anfitriao indisponivel.", me.CharacterUI.LastNotification);

            // Not in a room: no master client at all.
            me.CharacterUI.LastNotification = null;
            PhotonNetwork.masterClient = null;
            PressStashKey();
            Assert.False(panel.IsDisplayed);
            Assert.Equal("Bau do anfitriao indisponivel.", me.CharacterUI.LastNotification);
        }

        [Fact]
        public void DisabledModuleKeepsTheKeyButDoesNothing()
        {
            Directory.CreateDirectory(ConfigDir);
            File.WriteAllText(Path.Combine(ConfigDir, Plugin.PluginGuid + ".cfg"), "[Modulos]\nBauDoAnfitriao = false\n");
            var me = Player("Eu", PlayerSystem.PlayerTypes.Local, 1);
            Load();
            PressStashKey();
            Assert.False(me.CharacterUI.StashPanel.IsDisplayed);
            // The module's activation line is not logged when it is off.
            Assert.DoesNotContain("Bau do anfitriao ativo", LogText);
        }
    }
}
