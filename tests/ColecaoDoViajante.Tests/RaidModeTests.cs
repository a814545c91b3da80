/*
 * Tests the RaidMode module: room size, disconnect timeout, group-wide RPC sync, resting-menu
 * cursors, Cozy Beds proximity, blacksmith repairs and the hidden room name. Set changes a live
 * entry of the loaded plugin's config, so a test compares behaviour before and after an option
 * flips without reloading.
 */
using System.IO;
using System.Linq;
using NodeCanvas.Tasks.Actions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ColecaoDoViajante.Tests
{
    public class RaidModeTests : PluginTest
    {
        /// <summary>
        /// First throws if no entry has that key, so a renamed option fails the test at once.
        /// </summary>
        static void Set(string key, object value) => Plugin.Instance.Config.First(kv => kv.Key.Key == key).Value.BoxedValue = value;

        static RoomCreationPanel NamingWindow()
        {
            var panel = new GameObject("Naming").AddComponent<RoomCreationPanel>();
            panel.m_txtRoomName = panel.gameObject.AddComponent<InputField>();
            return panel;
        }

        [Fact]
        public void EnabledModuleCreatesRoomsForTheWholeGroup()
        {
            Load();
            var pause = new GameObject("Pause").AddComponent<PauseMenu>();
            pause.m_gameNamingWindow = NamingWindow();
            // Toggling the network while offline is expected to open the naming window; its
            // confirm callback then creates the room.
            pause.OnToggleNetwork();
            Assert.True(PhotonNetwork.offlineMode);
            pause.m_gameNamingWindow.m_onConfirm("Sala");
            Assert.Equal(20, PhotonNetwork.room.MaxPlayers);
            Assert.Contains("Modulo Grupo ampliado ativo: ate 20 jogadores.", LogText);

            // A limit of 30 is expected to be held at 20, while 12 is used as given.
            Set("Party Limit", 30);
            pause.OnConfirmRoomCreation("Sala");
            Assert.Equal(20, PhotonNetwork.room.MaxPlayers);
            Set("Party Limit", 12);
            pause.OnConfirmRoomCreation("Sala");
            Assert.Equal(12, PhotonNetwork.room.MaxPlayers);

            Unload();
            pause.OnConfirmRoomCreation("Sala");
            // After unloading, room creation falls back to 4 players.
            Assert.Equal(4, PhotonNetwork.room.MaxPlayers);
        }

        [Fact]
        public void DisabledModulePatchesNothing()
        {
            Directory.CreateDirectory(ConfigDir);
            File.WriteAllText(Path.Combine(ConfigDir, Plugin.PluginGuid + ".cfg"), "[Modulos]\nRaidMode = false\n");
            Load();
            new GameObject("Pause").AddComponent<PauseMenu>().OnConfirmRoomCreation("Sala");
            // With RaidMode off in the cfg, rooms keep 4 players and the timeout stays at 10000,
            // yet the options are still registered under "RaidMode - " sections.
            Assert.Equal(4, PhotonNetwork.room.MaxPlayers);
            Assert.Equal(10000, new ExitGames.Client.Photon.PeerBase().DisconnectTimeout);
            Assert.Contains(Plugin.Instance.Config, kv => kv.Key.Section.StartsWith("RaidMode - ") && kv.Key.Key == "Cozy Beds");
        }

        [Fact]
        public void EnabledModuleSyncsTheWholeGroup()
        {
            Load();
            // Loading with the module on raises the timeout from 10000 to 60000.
            Assert.Equal(60000, new ExitGames.Client.Photon.PeerBase().DisconnectTimeout);

            Global.RPCManager.SendItemSplitSyncToMaster("itens");
            var split = PhotonNetwork.SentRpcs.Single();
            // The split sync must go to all other players, with true as its second argument.
            Assert.Equal(("SendItemSyncRPC", PhotonTargets.Others, true), (split.Method, split.Target, (bool)split.Args[1]));

            QuestEventManager.Instance.AddEvent("evento", 1, false);
            PhotonNetwork.isMasterClient = false;
            PhotonNetwork.isNonMasterClientInRoom = true;
            // As a non-master client in a room, the stack change still applies locally (5) and is
            // sent to the others.
            Assert.True(QuestEventManager.Instance.SetQuestEventStack("evento", 5, true));
            Assert.Equal(5, QuestEventManager.Instance.GetEventCurrentStack("evento"));
            var sync = PhotonNetwork.SentRpcs.Last();
            Assert.Equal(("SendSetQuestEventStack", PhotonTargets.Others, 5), (sync.Method, sync.Target, (int)sync.Args[1]));

            var template = new GameObject("Cursor").AddComponent<Slider>();
            template.transform.SetParent(new GameObject("Cursors").transform);
            var rest = new GameObject("Rest").AddComponent<RestingMenu>();
            rest.m_sldOtherPlayerCursorTemplate = template;
            EngineHost.RunFrame();
            // One frame must leave 19 active cursor clones beside the template, one for each other
            // player in a group of 20; childCount - 1 leaves the template out.
            Assert.Equal(19, rest.m_sldOtherPlayerCursors.Count(c => c && c.gameObject.activeSelf && c.transform.parent == template.transform.parent));
            Assert.Equal(19, template.transform.parent.childCount - 1);
        }

        [Fact]
        public void CozyBedsSetInnCapacityAndTheFortyMetreRule()
        {
            Load();
            var leader = NewCharacter("Lider", PlayerSystem.PlayerTypes.Local, Vector3.zero);
            CharacterManager.Instance.RestLeader = leader;
            // Near stands 30 m from the leader and far 41 m, on either side of the 40 m line in
            // the test's name.
            var near = NewCharacter("Perto", PlayerSystem.PlayerTypes.Remote, new Vector3(30f, 0f, 0f));
            var far = NewCharacter("Longe", PlayerSystem.PlayerTypes.Remote, new Vector3(41f, 0f, 0f));
            var inn = new GameObject("Inn").AddComponent<Sleepable>();
            inn.IsInnsBed = true;
            inn.m_occupants.Add(leader);
            var bedroll = new GameObject("Bedroll").AddComponent<Sleepable>();
            bedroll.m_occupants.Add(leader);

            Assert.Equal(0, inn.CheckProximity(near));
            Assert.Equal(1, inn.CheckProximity(far));
            // Only the inn bed gives 0 for near and 1 for far; the bedroll returns 2 for near.
            Assert.Equal(2, bedroll.CheckProximity(near));
            inn.m_occupants.Add(near);
            Assert.Equal(2, inn.CheckProximity(leader));

            Set("Cozy Beds", false);
            inn.m_occupants.Remove(near);
            // With Cozy Beds off, the inn returns 2 for near and its capacity is 1.
            Assert.Equal(2, inn.CheckProximity(near));
            Assert.Equal(1, inn.Capacity);
        }

        [Fact]
        public void BlacksmithRepairsEveryPlayersEquipment()
        {
            Load();
            var items = new[] { "A", "B" }.Select(n =>
            {
                var item = new GameObject("Espada").AddComponent<Item>();
                item.transform.SetParent(NewCharacter(n, PlayerSystem.PlayerTypes.Remote, Vector3.zero).transform);
                item.Durability = 10f;
                return item;
            }).ToArray();
            // Only the first owner is the node's target; with the option on, both owners' items go
            // back to 100.
            var repair = new RepairEquipmentNodeAction { Target = items[0].GetComponentInParent<Character>() };

            repair.OnExecute();
            Assert.All(items, i => Assert.Equal(100f, i.Durability));

            Set("Blacksmith Repairs", false);
            foreach (var item in items) item.Durability = 10f;
            repair.OnExecute();
            // With the option off, only the target's item is repaired.
            Assert.Equal(new[] { 100f, 10f }, items.Select(i => i.Durability));
        }

        [Fact]
        public void HideRoomNameTypesTheNameAsAPassword()
        {
            Load();
            var panel = NamingWindow();
            // Each Show re-reads the option, so the input type follows the latest value.
            panel.Show("Sala", null);
            Assert.Equal(InputField.InputType.Standard, panel.m_txtRoomName.inputType);
            Set("Hide Room Name", true);
            panel.Show("Sala", null);
            Assert.Equal(InputField.InputType.Password, panel.m_txtRoomName.inputType);
            Set("Hide Room Name", false);
            panel.Show("Sala", null);
            Assert.Equal(InputField.InputType.Standard, panel.m_txtRoomName.inputType);
        }
    }
}
