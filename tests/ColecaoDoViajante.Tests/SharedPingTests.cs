/*
 * Tests shared marks. The constructor sets up a camera, a local Player character at the origin,
 * and a Bandits NPC with a 1 m collider 10 m ahead on z. It then puts the session in an online
 * room with a second player, ID 2. A middle click marks what is clicked and sends it to the
 * others. Received marks show the sender's nickname and expire. Clicks that open the F5 panel are
 * ignored, and a disabled module neither draws nor sends.
 */
using System.IO;
using ColecaoDoViajante.Modules.SharedPing;
using UnityEngine;
using Xunit;

namespace ColecaoDoViajante.Tests
{
    public class SharedPingTests : PluginTest
    {
        readonly Character _enemy;

        public SharedPingTests()
        {
            new GameObject("Camera").AddComponent<Camera>();
            NewCharacter("Eu", PlayerSystem.PlayerTypes.Local, Vector3.zero).Faction = Character.Factions.Player;
            _enemy = NewCharacter("Bandido", PlayerSystem.PlayerTypes.NPC, new Vector3(0, 0, 10));
            _enemy.Faction = Character.Factions.Bandits;
            _enemy.gameObject.AddComponent<SphereCollider>().radius = 1f;
            PhotonNetwork.offlineMode = false;
            PhotonNetwork.inRoom = true;
            PhotonNetwork.playerList = new[] { PhotonNetwork.player, new PhotonPlayer { ID = 2, NickName = "Ana" } };
        }

        static void MiddleClick()
        {
            // Mouse button 2 at the centre of the screen, then one frame to process it.
            EngineHost.ClickMouse(2, new Vector2(Screen.width / 2, Screen.height / 2));
            EngineHost.RunFrame();
        }

        [Fact]
        public void ClickOnEnemyShowsItsNameAndDistanceAndTellsTheOthers()
        {
            Load();
            MiddleClick();
            // The label is the sender's nickname, the target's name and its distance from the
            // local character.
            Assert.Contains("Jogador: Bandido (10 m)", EngineHost.ScreenText);
            var sent = Assert.Single(PhotonNetwork.SentEvents);
            Assert.Equal(ReceiverGroup.Others, sent.Options.Receivers);
            // The first item of the event content is the target's UID string.
            Assert.Equal(_enemy.UID.ToString(), ((object[])sent.Content)[0]);

            _enemy.transform.position = new Vector3(0, 0, 20);
            EngineHost.RunFrame();
            // The distance in the label follows the enemy after it moves to 20 m.
            Assert.Contains("Jogador: Bandido (20 m)", EngineHost.ScreenText);
        }

        [Fact]
        public void ReceivedMarkShowsWithSenderNameReplacesHisOldOneAndExpires()
        {
            Load();
            PhotonNetwork.DeliverEvent(SharedPingModule.EventCode, new object[] { _enemy.UID.ToString(), Vector3.zero }, 2);
            // A second mark from the same sender replaces the first; with an empty UID it marks a
            // place at (0, 0, 30), labelled "Local".
            PhotonNetwork.DeliverEvent(SharedPingModule.EventCode, new object[] { "", new Vector3(0, 0, 30) }, 2);
            EngineHost.RunFrame();
            Assert.Contains("Ana: Local (30 m)", EngineHost.ScreenText);
            Assert.DoesNotContain(EngineHost.ScreenText, s => s.StartsWith("Ana: Bandido"));

            // 361 frames must be enough for the received mark to expire.
            EngineHost.RunFrames(60 * 6 + 1);
            Assert.DoesNotContain("Ana: Local (30 m)", EngineHost.ScreenText);
        }

        [Fact]
        public void NonHostileHitMarksThePlaceAndClicksForTheF5PanelAreIgnored()
        {
            // In the Player faction the NPC is not hostile, so the click marks a point instead of
            // the character.
            _enemy.Faction = Character.Factions.Player;
            Load();
            OpenPanel();
            MiddleClick();
            // The click that comes with opening the panel sends nothing.
            Assert.Empty(PhotonNetwork.SentEvents);

            OpenPanel();
            MiddleClick();
            // The panel toggles closed on the second OpenPanel. The ray then stops at the sphere's
            // surface, 10 − 1 = 9 m away.
            Assert.Contains("Jogador: Local (9 m)", EngineHost.ScreenText);
        }

        [Fact]
        public void DisabledNothingIsDrawnOrSent()
        {
            Directory.CreateDirectory(ConfigDir);
            File.WriteAllText(Path.Combine(ConfigDir, Plugin.PluginGuid + ".cfg"), "[Modulos]\nMarcadorCompartilhado = false\n");
            Load();
            MiddleClick();
            PhotonNetwork.DeliverEvent(SharedPingModule.EventCode, new object[] { "", Vector3.zero }, 2);
            EngineHost.RunFrame();
            Assert.Empty(PhotonNetwork.SentEvents);
            Assert.DoesNotContain(EngineHost.ScreenText, s => s.Contains("Local"));
        }
    }
}
